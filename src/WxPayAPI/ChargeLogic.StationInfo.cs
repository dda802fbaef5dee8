/*
 * Answers station queries from the Redis hash "Station" in database 15. The keyword search loads
 * every station, keeps those whose name contains the keyword and that match the operator filter,
 * and sorts them by great-circle distance from the user. The price, service fee and strategy
 * lookups first check that the station code is in the hash and return null if it is not. Otherwise
 * they ask the shared helpers for today's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RedisHelp;
using WxPayAPI.Models;

namespace WxPayAPI
{
    public partial class ChargeLogic
    {
        /// <summary>
        /// 关键字查找充电站：站名含关键字的充电站（Redis "Station"），由近及远
        /// </summary>
        /// <param name="longitude">用户经度</param>
        /// <param name="latitude">用户纬度</param>
        /// <param name="keyword">关键字</param>
        /// <param name="appname">调用接口所在的应用名称（未用）</param>
        /// <param name="companyID">运营商ID，空表示全部</param>
        /// <returns>关键字为空时返回null</returns>
        internal IEnumerable<LCO_Station> GetStationByKeyword(double longitude, double latitude, string keyword, string appname, string companyID)
        {
            if (string.IsNullOrEmpty(keyword))
            {
                return null;
            }
            RedisHelper helper = new RedisHelper(15, RedisConnectionString);
            // Every station is read into memory on each call, and filtering happens afterwards.
            List<LCO_Station> stationList = helper.HashValues<LCO_Station>("Station");
            // 球面距离（km，半正矢公式）
            Func<LCO_Station, double> distance = p =>
            {
                double rad = Math.PI / 180;
                // a is the haversine term, and with an Earth radius of 6371 km the result is
                // 2·R·asin(√a). E.g. a user at (0, 0) and a station at latitude 1, longitude 0
                // give about 111.2 km.
                double a = Math.Pow(Math.Sin((p.Latitude - latitude) * rad / 2), 2)
                         + Math.Cos(latitude * rad) * Math.Cos(p.Latitude * rad) * Math.Pow(Math.Sin((p.Longitude - longitude) * rad / 2), 2);
                return 2 * 6371 * Math.Asin(Math.Sqrt(a));
            };
            // Contains is an ordinal, case-sensitive match, and stations with a null name are
            // skipped. An empty companyID keeps every operator. ToList builds the list before
            // returning.
            return stationList.Where(p => p.StationName != null && p.StationName.Contains(keyword))
                              .Where(p => string.IsNullOrEmpty(companyID) || p.CompanyID == companyID)
                              .OrderBy(distance).ToList();
        }

        /// <summary>
        /// 充电站当前电价（元），站不存在时返回null
        /// </summary>
        internal double? GetStationCurrentElectricity(string stationCode)
        {
            // Each of the four lookups repeats this guard, so an unknown code never reaches the
            // price and strategy helpers.
            if (!StationExists(stationCode))
            {
                return null;
            }
            return GetCurrentElectricityFee(GetTodayElectricityFee(stationCode, DateTime.Now));
        }

        /// <summary>
        /// 充电站今日电价各时段，站不存在时返回null
        /// </summary>
        internal List<Price> GetStationTodayElectricity(string stationCode)
        {
            if (!StationExists(stationCode))
            {
                return null;
            }
            return GetTodayElectricityFee(stationCode, DateTime.Now);
        }

        /// <summary>
        /// 充电站今日服务费各时段，站不存在时返回null
        /// </summary>
        internal List<Price> GetStationTodayServiceFee(string stationCode)
        {
            if (!StationExists(stationCode))
            {
                return null;
            }
            return GetTodayServiceFeelist(stationCode, DateTime.Now);
        }

        /// <summary>
        /// 充电站今日充电策略，站不存在时返回null
        /// </summary>
        internal List<StrategyInfo> GetStationTodayChargeStrategy(string stationCode)
        {
            if (!StationExists(stationCode))
            {
                return null;
            }
            return GetChargeStrategy(stationCode, DateTime.Now);
        }

        /// <summary>
        /// 充电站在Redis "Station" 中
        /// </summary>
        private bool StationExists(string stationCode)
        {
            // A null or empty code gives false without a Redis call.
            return !string.IsNullOrEmpty(stationCode) && new RedisHelper(15, RedisConnectionString).HashExists("Station", stationCode);
        }

        /// <summary>
        /// 运营商的短信提示内容，支付提示，充电平台介绍，充电过程说明（Redis "AppInfo"，按运营商ID存JSON），无则返回null
        /// </summary>
        internal JObject GetOtherInfo(string companyID)
        {
            RedisHelper helper = new RedisHelper(15, RedisConnectionString);
            return helper.HashGet<JObject>("AppInfo", companyID ?? "");
        }
    }
}
