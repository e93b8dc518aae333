/*
 * NotNull throws ArgumentNullException naming the parameter when value is null; otherwise it
 * returns value, so it can be used inline.
 */
using System;

namespace Zero
{
    /// <summary>
    ///     参数检查
    /// </summary>
    public static class ZeroCheck
    {
        public static T NotNull<T>(T value, string parameterName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            return value;
        }
    }
}
