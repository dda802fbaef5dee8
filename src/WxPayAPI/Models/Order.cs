/*
 * Holds one charging order read from the order history table or the Redis "ActiveOrder" hash.
 * Energy and fees are decimals. endtime, startsoc and endsoc are nullable, so an unfinished order
 * can leave them empty.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 充电订单（histroy_order_cost，及Redis "ActiveOrder"）
    /// </summary>
    public class Order
    {
        public string orderid { get; set; }
        public string userid { get; set; }
        public string userName { get; set; }
        public string stationid { get; set; }
        public string stationname { get; set; }
        public DateTime starttime { get; set; }
        //未结束的订单为空
        public DateTime? endtime { get; set; }
        //充电电量
        public decimal power { get; set; }
        //电费 chargecost
        public decimal ElectricityFee { get; set; }
        //服务费 servicecost
        public decimal ServiceFee { get; set; }
        //预付金额（元）
        public decimal PrepaidAmount { get; set; }
        public string OriginalOrderID { get; set; }
        public int? startsoc { get; set; }
        public int? endsoc { get; set; }
        /// <summary>
        /// Charge power is kept as text, unlike the decimal energy field.
        /// </summary>
        public string chargepower { get; set; }
        public string endReasondesc { get; set; }
    }
}
