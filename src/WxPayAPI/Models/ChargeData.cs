/*
 * Holds one snapshot of a device's live charging state: station, electrical readings, times, fees,
 * and gun and order state. GetRealDataByDeviceCode fills it from the device info record.
 */
using System;
using Common;
using wxWebAPI.Models;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 充电实时数据
    /// </summary>
    public class ChargeData
    {
        public string StationID { get; set; }
        public string StationName { get; set; }
        public int DeviceType { get; set; }

        /// <summary>
        /// Current, voltage, power and energy are kept as text. Current and voltage each have a
        /// total value plus per-phase A, B and C values.
        /// </summary>
        public string Current { get; set; }
        public string CurrentA { get; set; }
        public string CurrentB { get; set; }
        public string CurrentC { get; set; }
        public string Voltage { get; set; }
        public string VoltageA { get; set; }
        public string VoltageB { get; set; }
        public string VoltageC { get; set; }
        public string Power { get; set; }
        public string PowerConsumption { get; set; }
        public double SOC { get; set; }

        public string StartTime { get; set; }
        public string Duration { get; set; }
        public string RemainingTime { get; set; }
        public string LastUpdateTime { get; set; }

        //已用金额（元）
        public double FeeOfUse { get; set; }
        //支付金额（元）
        public double Total_fee { get; set; }
        public string ServiceFee { get; set; }
        public string CurrentElectricityFee { get; set; }

        /// <summary>
        /// GunStatus holds the enum value, and GunStatusName is a separate text field.
        /// </summary>
        public EnumGunStatus GunStatus { get; set; }
        public string GunStatusName { get; set; }
        public EnumWXOrderState OrderState { get; set; }
        //充电过程数据
        public Gunsignal gunsignal { get; set; }
    }
}
