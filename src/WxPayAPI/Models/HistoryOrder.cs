/*
 * Extends the active order record with an order type plus discharge energy and charge, discharge
 * and service costs. Every added field except the type is nullable.
 */
using System;
using wxWebAPI.Models;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 历史订单（手动结束订单，存储过程ManualCloseOrder的参数）：活动订单加上订单类型和费用
    /// </summary>
    public class HistoryOrder : active_order
    {
        //订单类型，手动结束为3
        public int ordertype { get; set; }
        public double? dispower { get; set; }
        public decimal? chargecost { get; set; }
        public decimal? dischargecost { get; set; }
        public decimal? servicecost { get; set; }
    }
}
