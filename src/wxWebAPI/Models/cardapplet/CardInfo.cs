using System.Collections.Generic;
using System.Web;

namespace wxWebAPI.Models.cardapplet
{
    /// <summary>
    /// 储值卡信息
    /// </summary>
    public class CardInfo
    {
        /// <summary>
        /// 金额，单位分
        /// </summary>
        public double overMoney { get; set; }
        
        /// <summary>
        /// 冻结金额
        /// </summary>
        public double frozenMoney { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string cardid { get; set; }

        /// <summary>
        /// 公司名字
        /// </summary>
        public string companyname { get; set; }

        /// <summary>
        /// 卡背景图
        /// </summary>
        public string image { get; set; }

        /// <summary>
        /// 修改请联系手机
        /// </summary>
        public string usablePhone { get; set; }
    }

    /// <summary>
    /// 储值卡详情
    /// </summary>
    public class CardDetail
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string cardid { get; set; }

        /// <summary>
        /// 金额，单位分
        /// </summary>
        public double overMoney { get; set; }

        /// <summary>
        /// 冻结金额
        /// </summary>
        public double frozenMoney { get; set; }

        /// <summary>
        /// 站点名字
        /// </summary>
        public List<string> stationname { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public int integral { get; set; }

        /// <summary>
        /// 联系方式
        /// </summary>
        public string companyPhone { get; set; }

        /// <summary>
        /// 优惠券数量
        /// </summary>
        public int NumOfQuan { get; set; }

        /// <summary>
        /// 公司名字
        /// </summary>
        public string companyname { get; set; }

        /// <summary>
        /// 卡背景图
        /// </summary>
        public string image { get; set; }
    }
}
