using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 银联商户
    /// </summary>
    public class UnionMCH
    {
        /// <summary>
        /// 银联商户号
        /// </summary>
        public string accSplitMerId { get; set; }

        /// <summary>
        /// 公众平台appid
        /// </summary>
        public string subMerId { get; set; }

        /// <summary>
        /// 银联商户名称
        /// </summary>
        public string subMerName { get; set; }

        /// <summary>
        /// 银联商户简称
        /// </summary>
        public string subMerAbbr { get; set; }
    }
}
