/*
 * Holds a finished order's summary: IDs, station, start and end times, energy and costs. The times
 * and two costs are nullable, so a record can lack them.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 结束的订单（Redis "HisOrder"）
    /// </summary>
    public class EndOrderInfo
    {
        public string OrderID { get; set; }
        public string Guid { get; set; }
        public string UserID { get; set; }
        public string StationId { get; set; }
        public string StationName { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public decimal Power { get; set; }
        public decimal? ChargeCost { get; set; }
        public decimal? ServiceCost { get; set; }
    }
}
