using System.Web;

namespace wxWebAPI.Models.cardapplet
{
    /// <summary>
    /// 会员信息
    /// </summary>
    public class customer
    {
        /// <summary>
        /// 会员id
        /// </summary>
        public string customerid { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string customername { get; set; }
        /// <summary>
        /// 会员电话
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 会员身份证号，默认为会员手机号
        /// </summary>
        public string IDnumber { get; set; }
        /// <summary>
        /// 会员积分
        /// </summary>
        public int credit { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 是否不使用（（0：删除，1：使用））
        /// </summary>
        public int deleteOrUser { get; set; }
        /// <summary>
        /// 会员卡余额
        /// </summary>
        public double money { get; set; }
        /// <summary>
        /// 会员卡的冻结余额
        /// </summary>
        public double frozenMoney { get; set; }
    }
}
