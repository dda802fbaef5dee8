using System;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Daily charging totals. duration is a numeric string of hours.
    /// </summary>
    public class sumDuration
    {
        /// <summary>
        /// 充电度数
        /// </summary>
        public string power { get; set; }
        /// <summary>
        /// 充电时间
        /// </summary>
        public string day { get; set; }
        /// <summary>
        /// 充电费用
        /// </summary>
        public string chargecost { get; set; }
        /// <summary>
        /// 充电时长
        /// </summary>
        public string duration { get; set; }

        public string totalTime
        {           
            get {
                return TimeSpan.FromHours(Convert.ToDouble(this.duration)).ToString();
            }
        }
        /// <summary>
        /// 充电次数
        /// </summary>
        public int TimesByDay { get; set; }
    }
}
