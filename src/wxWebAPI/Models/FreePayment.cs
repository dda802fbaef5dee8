using Common;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Parameters for a signed mini-program call. secret sits beside signature, so this object must
    /// not be logged or echoed back as a whole.
    /// </summary>
    public class FreePayment
    {
        /// <summary>
        /// 商户
        /// </summary>
        public string appId { get; set; }
        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonceStr { get; set; }
        /// <summary>
        /// 当前时间
        /// </summary>
        public string timestamp { get; set; }

        /// <summary>
        /// 密钥
        /// </summary>
        public string secret { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string signature { get; set; }
    }
}
