using System;
using System.Collections.Generic;
using System.Web;
using WxPayAPI.Models;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 充电策略
    /// </summary>
    public class ChargeStrategy
    {
        /// <summary>
        ///   开始时间
        /// </summary>
        public DateTime UseTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndUseTime { get; set; }
        /// <summary>
        /// 时段费用列表
        /// </summary>
        public List<StrategyInfo> Strategy { get; set; }
    }

   

}
