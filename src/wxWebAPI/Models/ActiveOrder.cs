/*
 * Carries one charging order record keyed by device code and order id. It holds timing, SOC,
 * forward and reverse energy, station, card, VIN and charge-mode fields, plus four strategy and
 * metering strings. Unlike active_order, its start time, SOC values and power readings are
 * non-nullable, so unset values read as zero or DateTime.MinValue rather than null.
 */
using System;

namespace wxWebAPI.Models
{
    public class ActiveOrder
    {
        public int id { get; set; }
        public string devicecode { get; set; }
        public string orderid { get; set; }
        public string userid { get; set; }
        /// <summary>
        /// Only connecttime, commandtime and endtime can be null here, so a consumer must check
        /// HasValue before using them.
        /// </summary>
        public DateTime? connecttime { get; set; }
        public DateTime? commandtime { get; set; }
        /// <summary>
        /// Non-nullable, so an object created without a start time holds DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime starttime { get; set; }
        public DateTime? endtime { get; set; }
        public int startsoc { get; set; }
        public int endsoc { get; set; }
        public double forwardpower { get; set; }
        public double reversepower { get; set; }
        public string stationcode { get; set; }
        public int canid { get; set; }
        public string cardid { get; set; }
        public string vin { get; set; }
        public int chargetype { get; set; }
        public double limitpower { get; set; }
        public int chargeway { get;set; }
        public int endreason { get; set; }
        public double power { get; set; }

        /// <summary>
        /// 充电策略
        /// </summary>
        public string chargestrategy { get; set; }

        /// <summary>
        /// 充电计量
        /// </summary>
        public string chargepower { get; set; }

        /// <summary>
        /// 放电策略
        /// </summary>
        public string dischargestrategy { get; set; }

        /// <summary>
        /// 放电计量
        /// </summary>
        public string dischargepower { get; set; }
    }
}
