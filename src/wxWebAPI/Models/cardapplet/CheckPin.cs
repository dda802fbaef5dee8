using System.Web;

namespace wxWebAPI.Models.cardapplet
{
    /// <summary>
    /// 给会员发送验证码
    /// </summary>
    public class CheckPin
    {
        /// <summary>
        /// 老手机
        /// </summary>
        public string oldPhone { get; set; }
        /// <summary>
        /// 新手机
        /// </summary>
        public string newPhone { get; set; }
        /// <summary>
        /// pin码
        /// </summary>
        public string pin { get; set; }
        /// <summary>
        /// usertoken
        /// </summary>
        public string usertoken { get; set; }
    }
}
