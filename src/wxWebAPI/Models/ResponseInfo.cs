using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 响应返回
    /// </summary>
    public class ResponseInfo
    {
        /// <summary>
        /// 响应值
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// 数据
        /// </summary>
        public object data { get; set; }
        /// <summary>
        /// 响应描述(错误信息)
        /// </summary>
        public string description { get; set; }
    }
}
