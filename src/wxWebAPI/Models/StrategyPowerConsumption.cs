using System.Web;
using wxWebAPI.Models;
using WxPayAPI.Models;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 策略时间 电费
    /// </summary>
    public class StrategyPowerConsumption
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        public STimeInfo StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public STimeInfo EndTime { get; set; }

        /// <summary>
        /// 消耗
        /// </summary>
        public decimal PowerConsumption { get; set; }
    }
}
