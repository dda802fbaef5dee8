using System;
using System.Collections.Generic;
using System.Web;
using WxPayAPI.Models;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 单个设备策略
    /// </summary>
    public class PriceStrategy
    {
        /// <summary>
        /// 生效时间
        /// </summary>
        public DateTime UseTime { get; set; }

        /// <summary>
        /// 失效时间
        /// </summary>
        public DateTime EndUseTime { get; set; }

        /// <summary>
        /// 策略列表
        /// </summary>
        public List<Price> Strategy { get; set; }
    }
}
