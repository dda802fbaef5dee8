/*
 * Defines three data carriers with no behaviour. The first is a station's pricing strategy, with
 * electricity and service fees in separate lists. The second holds an order's payment type and
 * card, with a coupon threshold and a charging start time. The third counts a pile type's guns by
 * state.
 */
using System;
using System.Collections.Generic;
using System.Web;
using WxPayAPI.Models;

namespace wxWebAPI.Models
{
    public class Strategy
    {
        public string StrategyId { get; set; }
        public string StrategyName { get; set; }
        public string StationId { get; set; }
        public string StationName { get; set; }
        /// <summary>
        /// Electricity and service fees use the same Price type and are told apart only by which
        /// list holds them.
        /// </summary>
        public List<Price> ElectricFees { get; set; }
        public List<Price> ServiceFees { get; set; }
        public List<StrategyInfo> Strategies { get; set; }
        /// <summary>
        /// This is an int rather than a bool, so nothing here limits the flag to two values.
        /// </summary>
        public int IsDefault { get; set; }
    }

    public class OrderPaymentTypeWithCardID
    {
        public string DeviceCode { get; set; }
        public string OrderID { get; set; }
        /// <summary>
        /// The global:: prefix makes Common resolve from the root namespace, not from any nested
        /// namespace that is also named Common.
        /// </summary>
        public global::Common.EnumPaymentType PaymentType { get; set; }
        public string CardID { get; set; }

        /// <summary>
        /// 充值超过多少金额后才可以用优惠券
        /// </summary>
        public int Overmoney { get; set; }
        public string Openid { get; set; }
        /// <summary>
        /// 充电开始时间，批次化账单时，用来获取红黑名单和正常费率
        /// </summary>
        public DateTime StartTime { get; set; }
    }
    /// <summary>
    /// Each count is an independent int, and nothing here ties the charging, connected, faulted,
    /// idle and offline counts to GunNum.
    /// </summary>
    public class GunState
    {
        /// <summary>
        /// 桩类型-直流、交流
        /// </summary>
        public string GunType { get; set; }
        /// <summary>
        /// 枪个数
        /// </summary>
        public int GunNum { get; set; }
        /// <summary>
        /// 充电中的枪头个数
        /// </summary>
        public int chargeingGun { get; set; }
        /// <summary>
        /// 连接中的枪头个数
        /// </summary>
        public int connetGun { get; set; }
        /// <summary>
        /// 故障中的枪头个数
        /// </summary>
        public int breakdownGun { get; set; }
        /// <summary>
        /// 空闲中的枪头个数
        /// </summary>
        public int idleGun { get; set; }
        /// <summary>
        /// 离线枪头数
        /// </summary>
        public int offlineGun { get; set; }
    }

}
