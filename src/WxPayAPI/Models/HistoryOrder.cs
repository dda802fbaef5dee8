using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 历史订单（手动结束订单，存储过程ManualCloseOrder的参数）
    /// </summary>
    public class HistoryOrder
    {
        public string devicecode { get; set; }
        //订单类型，手动结束为3
        public int ordertype { get; set; }
        public string orderid { get; set; }
        public string userid { get; set; }
        public DateTime? connecttime { get; set; }
        public DateTime? commandtime { get; set; }
        public DateTime? starttime { get; set; }
        public DateTime? endtime { get; set; }
        public int? startsoc { get; set; }
        public int? endsoc { get; set; }
        public double? forwardpower { get; set; }
        public double? reversepower { get; set; }
        public string stationcode { get; set; }
        public int canid { get; set; }
        public string cardid { get; set; }
        public string vin { get; set; }
        public int chargetype { get; set; }
        public double? limitpower { get; set; }
        public int chargeway { get; set; }
        public int endreason { get; set; }
        public double power { get; set; }
        public string chargestrategy { get; set; }
        public string chargepower { get; set; }
        public string dischargestrategy { get; set; }
        public string dischargepower { get; set; }
        public double? dispower { get; set; }
        public decimal? chargecost { get; set; }
        public decimal? dischargecost { get; set; }
        public decimal? servicecost { get; set; }
    }
}
