/*
 * The charging order attached to one gun, which StationLogic reads from Redis hash DeviceInfo by
 * device code. It joins the station and the paying user, the WeChat Pay or ChinaUMS payment
 * references with amounts in fen, and the gun and order state. It also carries live electrical
 * readings and per-slot strategy, consumption and fee lists.
 */
using System;
using System.Collections.Generic;
using Common;
using wxWebAPI.Models;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 充电桩订单信息（Redis "DeviceInfo"）
    /// </summary>
    public class WXDeviceInfo
    {
        public string DeviceCode { get; set; }
        public int DeviceType { get; set; }
        public string StationCode { get; set; }
        public string StationID { get; set; }
        public string StationName { get; set; }
        public string CompanyID { get; set; }

        /// <summary>
        /// While the order is 充电中, StationLogic looks this value up in Redis hash UserAndPhone to
        /// show the user's phone; an empty openid shows no phone.
        /// </summary>
        public string Openid { get; set; }
        public string NickName { get; set; }
        public int VIP { get; set; }

        public string OrderID { get; set; }
        public string Transaction_id { get; set; }
        public string Out_trade_no { get; set; }
        //银联商务订单号
        public string merOrderId { get; set; }
        public string targetOrderId { get; set; }
        public string tid { get; set; }
        public string PrepayID { get; set; }
        public string appname { get; set; }
        //支付完成时间 yyyyMMddHHmmss
        public long Time_end { get; set; }
        //支付金额（分）
        public int Total_fee { get; set; }
        public int RefundFee { get; set; }
        //剩余金额，默认是Total_fee的10倍
        public int RemainingFee { get; set; }
        public EnumPaymentType PaymentType { get; set; }

        public EnumGunStatus GunState { get; set; }
        /// <summary>
        /// Only 充电中 makes StationLogic.GetDeviceDetailsInfo show this order's user on the gun; any
        /// other state leaves the gun's name, phone and LastUseTime unset.
        /// </summary>
        public EnumWXOrderState OrderState { get; set; }
        /// <summary>
        /// Kept as text and copied unchanged into the gun's LastUseTime; LastUpdateTime below is a
        /// real DateTime.
        /// </summary>
        public string StartTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public string Duration { get; set; }

        /// <summary>
        /// These electrical readings are strings, unlike PowerConsumption, ForwardPower and SOC,
        /// which are doubles.
        /// </summary>
        public string Current { get; set; }
        public string CurrentA { get; set; }
        public string CurrentB { get; set; }
        public string CurrentC { get; set; }
        public string Voltage { get; set; }
        public string VoltageA { get; set; }
        public string VoltageB { get; set; }
        public string VoltageC { get; set; }
        public string Power { get; set; }
        //充电电量
        public double PowerConsumption { get; set; }
        public double ForwardPower { get; set; }
        public double SOC { get; set; }

        public double ServiceFee { get; set; }
        //充电策略
        public List<StrategyInfo> ChargeStrategy { get; set; }
        //各时段的电量
        public List<StrategyPowerConsumption> ChargePower { get; set; }
        public List<Price> ServiceFeeList { get; set; }
        public List<Price> ElectricityFeeList { get; set; }
    }
}
