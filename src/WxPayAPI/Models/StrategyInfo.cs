/*
 * One time slot of a charging strategy: its start and end, its price, and a flag for whether the
 * slot is valid.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 充电策略时段
    /// </summary>
    public class StrategyInfo
    {
        public STimeInfo StartTime { get; set; }
        public STimeInfo EndTime { get; set; }
        //价格（元*1000，电费加服务费）
        public int Price { get; set; }
        public bool Valid { get; set; }
    }
}
