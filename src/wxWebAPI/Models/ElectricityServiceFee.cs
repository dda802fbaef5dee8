/*
 * Describes a priced span from UseTime to EndUseTime, with separate electricity and service price
 * lists of WxPayAPI.Models.Price items.
 */
using WxPayAPI.Models;
using System;
using System.Collections.Generic;
using System.Web;

namespace wxWebAPI.Models
{
    public class ElectricityServiceFee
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
        /// Both price lists stay null until they are assigned.
        /// </summary>
        public List<Price> ElectricityPrice { get; set; }
        public List<Price> ServicePrice { get; set; }
    }
}
