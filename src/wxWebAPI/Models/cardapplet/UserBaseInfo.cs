using System.Web;

namespace wxWebAPI.Models.cardapplet
{
    /// <summary>
    /// 根据userToken的值查询用户的基本信息，如卡片数目，积分，优惠券等信息
    /// </summary>
    public class UserBaseInfo
    {
        /// <summary>
        /// 会员卡数目
        /// </summary>
        public int card { get; set; }
        /// <summary>
        /// 积分
        /// </summary>
        public int integral { get; set; }
        /// <summary>
        /// 优惠券
        /// </summary>
        public int coupons { get; set; }
        /// <summary>
        /// 车系
        /// </summary>
        public string carType { get; set; }
        /// <summary>
        /// 续航里程
        /// </summary>
        public int endurance { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public string productionDate { get; set; }
        /// <summary>
        /// 车牌
        /// </summary>
        public string plate { get; set; }
    }
}
