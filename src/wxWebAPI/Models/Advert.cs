using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 获得的广告图信息
    /// </summary>
    public class Advert
    {
        /// <summary>
        /// 0-生活缴费 1-充电抽奖
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 图信息地址
        /// </summary>
        public string activityImg { get; set; }
        /// <summary>
        /// 跳转url
        /// </summary>
        public string activityDetailsUrl { get; set; }
    }
}
