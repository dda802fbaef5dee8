using System.Collections.Generic;
using Common;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 微信订单
    /// </summary>
    public class WxOrder
    {
        /// <summary>
        /// 充电桩编码
        /// </summary>
        public string DeviceCode { get; set; }

        /// <summary>
        /// 订单ID
        /// </summary>
        public string OrderID { get; set; }

        /// <summary>
        /// 微信开放ID
        /// </summary>
        public string Openid { get; set; }

        /// <summary>
        /// 微信支付ID
        /// </summary>
        public string mch_id { get; set; }

        /// <summary>
        /// 会员标识
        /// </summary>
        public int VIP { get; set; }

        /// <summary>
        /// 枪编号
        /// </summary>
        public string StationCode { get; set; }

        /// <summary>
        /// 枪ID
        /// </summary>
        public string StationID { get; set; }

        /// <summary>
        /// 枪地址
        /// </summary>
        public string StationName { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        public int Total_fee { get; set; }

        /// <summary>
        /// 第三方支付ID
        /// </summary>
        public string Transaction_id { get; set; }

        /// <summary>
        /// 订单流水号
        /// </summary>
        public string Out_trade_no { get; set; }

        /// <summary>
        /// 支付成功标记
        /// </summary>
        public long Time_end { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public EnumWXOrderState OrderState { get; set; }

        /// <summary>
        /// 枪当前状态
        /// </summary>
        public EnumGunStatus GunState { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// 服务费
        /// </summary>
        public decimal ServiceFee { get; set; }

        /// <summary>
        /// 总计电费
        /// </summary>
        public decimal PowerConsumption { get; set; }

        /// <summary>
        /// 充电时长
        /// </summary>
        public string Duration { get; set; }

        /// <summary>
        /// 剩余金额
        /// </summary>
        public int RemainingFee { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public EnumPaymentType PaymentType { set; get; }

        /// <summary>
        /// 公司ID
        /// </summary>
        public string CompanyID { get; set; }

        /// <summary>
        /// 总计退款
        /// </summary>
        public int RefundFee { get; set; }

        /// <summary>
        /// 充电功率时间明细
        /// </summary>
        public List<StrategyPowerConsumption> ChargePower { set; get; }
    }
}
