/*
 * A timed charge for one vehicle, stored in Redis hash VinChargeTime: who asked for it (openid,
 * phone, company), which device, when to start, whether the charge command is set and when it was
 * sent.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// VIN码定时充电（Redis "VinChargeTime"）
    /// </summary>
    public class VinChargeTime
    {
        public string openid { get; set; }
        public string phone { get; set; }
        //车辆的vin码
        public string vinID { get; set; }
        public string companyID { get; set; }
        public string deviceCode { get; set; }
        public DateTime StartTime { get; set; }
        public bool chargeCommand { get; set; }
        public string SendedTime { get; set; }
        //vin启动时间
        public TimeSpan VinTermlyStart { get; set; }
    }
}
