/*
 * Holds one time slot's price: the slot's start and end as times of day, and the date the price
 * takes effect.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 时段价格（电费或服务费）
    /// </summary>
    public class Price
    {
        public TimeSpan startTime { get; set; }
        public TimeSpan endTime { get; set; }
        //生效时间
        public DateTime useTime { get; set; }
        //价格（元）
        public double price { get; set; }
    }
}
