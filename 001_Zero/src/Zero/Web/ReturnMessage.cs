/*
 * Wraps a call's outcome in an object carrying a success flag, an optional payload and error
 * fields, with a generic subclass for a typed payload. Static factories choose the constructor. OK
 * and Success give Status true with optional Data, Fail gives Status false with an optional
 * message, and the Obsolete Failure overloads forward to Fail. Every constructor chains to the
 * bool one, so Status is set first and Data or the error fields after it. No constructor or
 * factory here sets StatusCode.
 */
namespace Zero.Web
{
    /// <summary>
    /// 函数返回的结果
    /// </summary>
    public class ReturnMessage
    {

        /// <summary>
        /// 返回ReturnMessage对象
        /// </summary>
        /// <returns></returns>
        public static ReturnMessage OK()
        {
            return new ReturnMessage();
        }

        /// <summary>
        /// 返回要传递内容的对象
        /// </summary>
        /// <param name="result">传入值</param>
        /// <returns>ReturnMessage对象</returns>
        public static ReturnMessage Success(object result)
        {
            // The parameter is typed object, so even a string argument binds to the object
            // constructor. It becomes Data with Status true, never an error message.
            return new ReturnMessage(result);
        }

        public static ReturnMessage Success()
        {
            return new ReturnMessage();
        }

        /// <summary>
        /// 返回失败的结果
        /// </summary>
        public static ReturnMessage Fail()
        {
            return new ReturnMessage(false);
        }

        /// <summary>
        /// 返回失败的结果
        /// </summary>
        [System.Obsolete("Replace with Fail()")]
        public static ReturnMessage Failure()
        {
            return Fail();
        }

        /// <summary>
        /// 返回失败的结果和错误描述
        /// </summary>
        /// <param name="errorMsg">错误描述</param>
        [System.Obsolete("Replace with Fail(string errorMsg)")]
        public static ReturnMessage Failure(string errorMsg)
        {
            return Fail(errorMsg);
        }

        /// <summary>
        /// 返回失败的结果和错误描述
        /// </summary>
        /// <param name="errorMsg">错误描述</param>
        public static ReturnMessage Fail(string errorMsg)
        {
            // Binds to the string constructor, which gives Status false and sets ErrorMsg.
            return new ReturnMessage(errorMsg);
        }

        /// <summary>
        /// 返回成功的结果和要返回的对象
        /// </summary>
        /// <param name="data">要返回的对象</param>
        public static ReturnMessage OK(object data)
        {
            return new ReturnMessage(data);
        }

        /// <summary>
        /// 返回成功的结果和要返回的泛型对象
        /// </summary>
        /// <typeparam name="TResult">要返回的类型</typeparam>
        /// <param name="data">要返回的对象</param>
        /// <returns>R类型的ReturnMessage</returns>
        public static ReturnMessage<TResult> OKData<TResult>(TResult data)
        {
            return new ReturnMessage<TResult>(data);
        }

        /// <summary>
        /// 返回失败的结果
        /// </summary>
        [System.Obsolete("Replace with Fail<TResult>()")]
        public static ReturnMessage<TResult> Failure<TResult>()
        {
            return Fail<TResult>();
        }

        /// <summary>
        /// 返回失败的结果
        /// </summary>
        public static ReturnMessage<TResult> Fail<TResult>()
        {
            return new ReturnMessage<TResult>(false);
        }

        /// <summary>
        /// 返回失败的结果和错误描述
        /// </summary>
        /// <param name="errorMsg">错误描述</param>
        [System.Obsolete("Replace with Fail<TResult>(string errorMsg)")]
        public static ReturnMessage<TResult> Failure<TResult>(string errorMsg)
        {
            return Fail<TResult>(errorMsg);
        }

        /// <summary>
        /// 返回失败的结果和错误描述
        /// </summary>
        /// <param name="errorMsg">错误描述</param>
        public static ReturnMessage<TResult> Fail<TResult>(string errorMsg)
        {
            // Uses the parameterless constructor, which starts with Status true, so the
            // initializer must set Status to false.
            return new ReturnMessage<TResult>
            {
                Status = false,
                ErrorMsg = errorMsg
            };
        }

        /// <summary>
        /// A call with no arguments binds to this constructor rather than to the optional-parameter
        /// overload. Both give Status true.
        /// </summary>
        public ReturnMessage() : this(true) { }

        public ReturnMessage(bool status = true)
        {
            Status = status;
        }

        public ReturnMessage(object data) : this(true)
        {
            Data = data;
        }

        public ReturnMessage(string errorMsg) : this(false)
        {
            ErrorMsg = errorMsg;
        }

        /// <summary>
        /// Every error constructor sets Status to false, and only this overload also sets
        /// ErrorCode.
        /// </summary>
        public ReturnMessage(string errorCode, string errorMsg) : this(false)
        {
            ErrorCode = errorCode;
            ErrorMsg = errorMsg;
        }

        public bool Status { get; set; }

        public object Data { get; set; }

        public string StatusCode { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMsg { get; set; }
    }

    public class ReturnMessage<TResult> : ReturnMessage
    {
        public ReturnMessage() { }

        public ReturnMessage(bool status = true) : base(status) { }

        /// <summary>
        /// For an unconstrained TResult only the object base constructor applies. The value is
        /// therefore stored twice: in the base Data, with Status true, and in the typed Data that
        /// hides it.
        /// </summary>
        public ReturnMessage(TResult data) : base(data)
        {
            Data = data;
        }

        /// <summary>
        /// Hides the base object Data. Code holding a ReturnMessage reference reads the base
        /// property, while code holding ReturnMessage&lt;TResult&gt; reads this one.
        /// </summary>
        public new TResult Data { get; set; }

        public static ReturnMessage<TResult> OK(TResult data)
        {
            return new ReturnMessage<TResult>(data);
        }
    }
}
