using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Share card content for the app.
    /// </summary>
    public class APP_Share
    {
        /// <summary>
        /// 分享的URL
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// 分享的标题
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 分享的内容
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 分享的图片路径
        /// </summary>
        public string imgUrl { get; set; }
    }
}
