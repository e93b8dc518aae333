namespace Zero.Security
{
    /// <summary>
    /// 检测字符串是否包含非法字符
    /// </summary>
    public enum CheckIllegalCharType
    {
        /// <summary>
        /// 允许包含中文字符
        /// </summary>
        CnChar,

        /// <summary>
        /// 不允许包含中文字符
        /// </summary>
        EnNum,
    }
}
