/*
 * Describes one charging station as stored in the Redis hash "Station": location, operator,
 * opening hours, gun counts, and fee and strategy data. The keyword search reads StationName,
 * CompanyID, Longitude and Latitude from it.
 */
using System;
using System.Collections.Generic;
using Common;
using wxWebAPI.Models;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 充电站（Redis "Station"）
    /// </summary>
    public class LCO_Station
    {
        public string StationId { get; set; }
        public string StationName { get; set; }
        public string CompanyID { get; set; }
        //运营商电话
        public string Phone { get; set; }
        /// <summary>
        /// Values are in degrees; the distance sort in the keyword search converts them to radians.
        /// </summary>
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        //站点类型（位掩码）
        public int Stationtype { get; set; }
        //充电枪类型（位掩码）
        public int ChargeGunType { get; set; }
        public EnumChargeStandardType ChargeStandardType { get; set; }
        public EnumAuxiliaryPowerType AuxiliaryPowerType { get; set; }
        //停车费，空表示免费
        public string ParkingFee { get; set; }
        //营业开始时间
        public string StartTime { get; set; }
        //营业结束时间
        public string EndTime { get; set; }
        public List<string> Images { get; set; }
        //评分
        public double Score { get; set; }
        //是否收藏，1已收藏
        public int IsCollect { get; set; }
        //最后一次成功充电时间
        public string LastSuccessTime { get; set; }
        public EnumAppName app { get; set; }
        public EnumPayChannel payChannel { get; set; }

        //直流枪个数
        public int DCCount { get; set; }
        /// <summary>
        /// Each idle count sits beside its total count, and nothing here checks that the idle count
        /// stays at or below the total.
        /// </summary>
        public int DCIdleCount { get; set; }
        //单相交流枪个数
        public int ACSlowCount { get; set; }
        public int ACSlowIdleCount { get; set; }
        //三相交流枪个数
        public int ACQuickCount { get; set; }
        public int ACQuickIdleCount { get; set; }

        //电费和服务费策略
        public List<ElectricityServiceFee> ElectricityServiceFee { get; set; }
        /// <summary>
        /// A list of price lists, kept beside the single-day lists for today's electricity and
        /// service fees.
        /// </summary>
        public List<List<Price>> ElectricFeeList { get; set; }
        public List<Price> TodayElectricFeeList { get; set; }
        public List<Price> TodayServiceFeeList { get; set; }
        /// <summary>
        /// Single current prices, kept separate from the time-slot lists.
        /// </summary>
        public double CurrentElectricFee { get; set; }
        public double CurrentServiceFee { get; set; }
        public double ServiceFee { get; set; }
        public List<StrategyInfo> ChargeStrategy { get; set; }
    }
}
