/*
 * Pairs a service fee price with the time it takes effect.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 服务费
    /// </summary>
    public class ServicePrice
    {
        //生效时间
        public DateTime startTime { get; set; }
        public double price { get; set; }
    }
}
