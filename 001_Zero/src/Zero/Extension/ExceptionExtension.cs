/*
 * Walks an exception's InnerException chain, either to its end or collecting every link.
 */
using System;
using System.Collections.Generic;

namespace Zero.Extension
{
    /// <summary>
    /// Exception Extension
    /// </summary>
    public static class ExceptionExtension
    {
        /// <summary>
        /// 获取最深的异常
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static Exception GetInnerMostException(this Exception ex)
        {
            // Returns ex itself when it has no inner exception. Only InnerException is followed,
            // so an AggregateException contributes just its first inner exception.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            return ex;
        }

        /// <summary>
        /// 获取按异常顺序排序的列表(ASC -> DESC)
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static Exception[] GetInnerExceptions(this Exception ex)
        {
            var exs = new List<Exception> { ex };

            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                exs.Add(ex);
            }

            // Reversing puts the innermost exception first: A wrapping B wrapping C gives [C, B,
            // A].
            exs.Reverse();

            return exs.ToArray();
        }
    }
}
