namespace wxWebAPI.Models
{
    /// <summary>
    /// 微信返回的检查文字的结果
    /// </summary>
    public class CheckResult
    {
        /// <summary>
        /// 传错误码为0说明合法大于是为不合法
        /// </summary>
        public int errcode { get; set; }

        /// <summary>
        /// 返回包
        /// </summary>
        public string errmsg { get; set; }
    }

    /// <summary>
    /// 检查正文
    /// </summary>
    public class CheckText
    {
        /// <summary>
        /// 小程序对应的access_Token
        /// </summary>
        public string access_token { get; set; }

        /// <summary>
        /// 要检查的文字信息
        /// </summary>
        public string content { get; set; }
    }
}
