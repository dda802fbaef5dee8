/*
 * Models charging-gun signal data. A Gunsignal carries order and device identity, one signal's id,
 * name and string value, a time window held as strings, and an optional list of signalValue
 * series. Each series pairs a signal id and name with a list of double readings.
 */
using System.Collections.Generic;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 枪信号
    /// </summary>
    public class Gunsignal
    {
        public int id { get; set; }
        public string deviceid { get; set; }
        public string orderid { get; set; }
        public string devicecode { get; set; }
        public int sequence { get; set; }   // 信号序列
        public int interval { get; set; }   // 数据间隔
        public int signalid { get; set; }   // 信号ID
        public string signalvalue { get; set; } // 信号值
        public string signalname { get; set; } // 信号名称
        public List<signalValue> signalList { get; set; }
        /// <summary>
        /// Start and end times are strings, so nothing here parses or checks them as dates.
        /// </summary>
        public string starttime { get; set; } // 开始时间
        public string endtime { get; set; }  // 结束时间
        public List<string> recordList { get; set; }

        /// <summary>
        /// 枪状态：1-空闲 2-充电中
        /// </summary>
        public int orderstate { get; set; }
    }

    /// <summary>
    /// One named series. Here signalvalue is a list of doubles, unlike the single string of the
    /// same name on Gunsignal.
    /// </summary>
    public class signalValue
    {
        public int signalid { get; set; }
        public string signalname { get; set; }
        public List<double> signalvalue { get; set; }
    }
}
