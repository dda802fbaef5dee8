using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 微信个人用户信息
    /// </summary>
    public class Wxcustomer
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string openid { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string nickname { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 车型号
        /// </summary>
        public string carType { get; set; }

        /// <summary>
        /// 车牌照
        /// </summary>
        public string plate { get; set; }

        /// <summary>
        /// 续航里程
        /// </summary>
        public string endurance { get; set; }

        /// <summary>
        /// 出厂日期
        /// </summary>
        public string productionDate { get; set; }
    }
}
