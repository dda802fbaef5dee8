using System;

namespace wxWebAPI.Models.cardapplet
{
    /// <summary>
    /// 实体卡
    /// </summary>
    public class Card
    {
        /// <summary>
        /// 卡ID
        /// </summary>
        public string cardid { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string customerid { get; set; }

        /// <summary>
        /// 卡余额
        /// </summary>
        public double overmoney { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime createtime { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public int paymodel { get; set; }

        /// <summary>
        /// 卡类型
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string password { get; set; }

        /// <summary>
        /// 折扣
        /// </summary>
        public int discount { get; set; }

        /// <summary>
        /// 绑定卡时输入的车牌号
        /// </summary>
        public string carPlate { get; set; }

        /// <summary>
        /// 定时器跑卡
        /// </summary>
        public int onemore { get; set; }
    }
}
