/*
 * Serves station pages: it stores ratings, recomputes a station's average score, and builds
 * monitoring rows for every pile and gun of a station. Ratings go into lco_faults and are averaged
 * back into the Station entry of Redis database WeiXin. Monitoring reads piles and devices from
 * Redis database Struct and, for each gun, calls GetDeviceDetailsInfo. That method merges live
 * signals, the charging order in DeviceInfo and the caller's favourite flag. Each gun costs
 * several Redis reads and one SQL query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static TeldaTo.Xian.LogManager.LogEvent;
using wxWebAPI.Common;
using Dapper;
using Common;
using wxWebAPI.Models;
using WxPayAPI;
using WxPayAPI.Models;
using RedisHelp;

namespace wxWebAPI.business
{
    /// <summary>
    /// 充电站：评分、监控数据、终端状态
    /// </summary>
    public class StationLogic
    {
        /// <summary>
        /// 保存用户对电站的评分（表lco_faults，计入评分的记录 Auditing、iscompany、state、isexist 均为0）
        /// </summary>
        public void updateRate(string stationId, int rating)
        {
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                // The four zero flags are exactly what CulculateStationScore filters on, so every
                // rating saved here counts toward the score.
                string sql = "INSERT INTO lco_faults(stationid, rate, Auditing, iscompany, state, isexist) VALUES(@stationId, @rating, 0, 0, 0, 0)";
                conn.Execute(sql, new { stationId, rating });
            }
        }

        /// <summary>
        /// 计算电站的平均分，写回 Redis "Station" 的 Score；电站不存在时抛出异常
        /// </summary>
        public void CulculateStationScore(string stationId)
        {
            RedisHelper redis = new RedisHelper((int)EnumUserRedisNum.WeiXin);
            LCO_Station station = redis.HashGet<LCO_Station>("Station", stationId);
            // Checked before the query so a missing station fails without touching the database.
            if (station == null)
            {
                throw new Exception(string.Format("场站信息不存在 stationId={0}", stationId));
            }
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                // 与 GetStationDetail 的评分一致
                string sql = "SELECT isnull(avg(isnull(rate,5)/1.0),5) FROM lco_faults WHERE stationid = @stationId AND Auditing = 0 and iscompany = 0  AND state = 0 AND isexist = 0";
                // isnull(rate,5) counts a missing rate as 5, and /1.0 avoids integer division;
                // rates 4 and 5 give 4.5, not 4. With no rows the outer isnull gives 5. Math.Round
                // rounds halves to even by default, so 4.25 becomes 4.2.
                station.Score = Math.Round(conn.Query<double>(sql, new { stationId }).FirstOrDefault(), 1);
            }
            // The whole station object is written back with only Score changed.
            redis.HashSet("Station", stationId, station);
        }

        /// <summary>
        /// 电站的监控数据：电站的桩（Redis 5 "DeviceToModel"）及各桩的枪（cfg_devicegroup）状态；无桩时返回null
        /// </summary>
        public static List<MonitorData> GetMonitorDataByStation(string usertoken, string stationId)
        {
            // Piles and device entries live in Redis database Struct; orders, stations and app
            // lists live in WeiXin.
            RedisHelper redis = new RedisHelper((int)EnumUserRedisNum.Struct);
            // Reads every entry of DeviceToModel and filters in memory by stationId; null entries
            // are skipped.
            List<device_model> piles = redis.HashValues<device_model>("DeviceToModel").Where(p => p != null && p.stationId == stationId).ToList();
            if (!piles.Any())
            {
                // Gives null, not an empty list, when the station has no piles, so callers must
                // check for null.
                return null;
            }
            // A station listed under "xiaoma" in StationOfApp is marked 小马; if the list is missing
            // or does not contain the station, it is 领充.
            List<string> xiaomaStations = new RedisHelper((int)EnumUserRedisNum.WeiXin).HashGet<List<string>>("StationOfApp", "xiaoma");
            ChargeLogic charge = new ChargeLogic();
            // An instance is needed because GetDeviceDetailsInfo is not static.
            StationLogic stationLogic = new StationLogic();
            List<MonitorData> result = new List<MonitorData>();
            foreach (device_model pile in piles)
            {
                // A pile missing from DeviceByDeviceCode still gets a row, with JKKeyCode null.
                cfg_device device = redis.HashGet<cfg_device>("DeviceByDeviceCode", pile.JKID);
                result.Add(new MonitorData
                {
                    pileNumber = pile.JKID,
                    pileName = pile.JKName,
                    JKID = pile.JKID,
                    JKKeyCode = device == null ? null : device.deviceid,
                    app = xiaomaStations != null && xiaomaStations.Contains(stationId) ? EnumAppName.小马 : EnumAppName.领充,
                    gunRows = charge.GunOfDevice(pile.JKID).OrderBy(p => p).Select(p => stationLogic.GetDeviceDetailsInfo(p, usertoken)).ToList()
                });
            }
            // Each pile's guns are sorted by code with the default string comparer, then expanded
            // into full details, including the caller's favourite flag.
            return result;
        }

        /// <summary>
        /// 终端（枪）的状态信息
        /// </summary>
        /// <returns>status_type：ChargeLogic.GetGunStatus 的值（-99999 无此设备，99999 无实时数据）</returns>
        public GunStatusInfo GetDeviceDetailsInfo(string deviceCode, string usertoken)
        {
            ChargeLogic charge = new ChargeLogic();
            GunStatusInfo info = new GunStatusInfo();
            info.gun_code = deviceCode;
            // See the returns note above for the special status values.
            info.status_type = charge.GetGunStatus(deviceCode);
            info.stationName = WechatUtility.GetStation(deviceCode).StationName;

            // Without a device entry, gun_id, gun_type and the readings keep their defaults.
            cfg_device device = new RedisHelper((int)EnumUserRedisNum.Struct).HashGet<cfg_device>("DeviceByDeviceCode", deviceCode);
            if (device != null)
            {
                info.gun_id = device.deviceid;
                info.gun_type = device.subdevicetype;
                // A missing signal reads as 0; SOC is cast to int, which drops the fraction, so
                // 57.8 becomes 57.
                info.gun_soc = (int)(ChargeLogic.GetRealDataValue(device.deviceid, EnumSignalID.枪_当前SOC) ?? 0);
                info.current = ChargeLogic.GetRealDataValue(device.deviceid, EnumSignalID.枪_直流侧电流) ?? 0;
                info.voltage = ChargeLogic.GetRealDataValue(device.deviceid, EnumSignalID.枪_直流侧电压) ?? 0;
                info.power = ChargeLogic.GetRealDataValue(device.deviceid, EnumSignalID.枪_直流侧功率) ?? 0;
            }

            // 占用：枪上充电中的订单
            RedisHelper redis = new RedisHelper((int)EnumUserRedisNum.WeiXin);
            // The order is looked up by the gun's device code, the same key the order record is
            // stored under.
            WXDeviceInfo order = redis.HashGet<WXDeviceInfo>("DeviceInfo", deviceCode);
            // Only an order in 充电中 fills in user details; a finished or other order leaves the gun
            // shown without a user.
            if (order != null && order.OrderState == EnumWXOrderState.充电中)
            {
                info.name = order.NickName;
                info.phone = string.IsNullOrEmpty(order.Openid) ? null : redis.HashGetString("UserAndPhone", order.Openid);
                info.LastUseTime = order.StartTime;
            }

            // An unknown or empty token leaves Iscollect at its default.
            string openid = WechatUtility.GetOpenIDByUserToken(usertoken);
            if (!string.IsNullOrEmpty(openid))
            {
                // A database error here is logged and swallowed, so the status details are still
                // returned.
                try
                {
                    using (IDbConnection conn = WechatUtility.CreateDBConnection())
                    {
                        string sql = "SELECT count(1) FROM lco_collect WHERE user_id = @openid AND device_code = @deviceCode";
                        // Matches device_code alone, so a favourite saved with both station and
                        // device also counts.
                        info.Iscollect = conn.Query<int>(sql, new { openid, deviceCode }).FirstOrDefault() > 0 ? 1 : 0;
                    }
                }
                catch (Exception e)
                {
                    WebAPILoger.Error(string.Format("GetDeviceDetailsInfo 查询收藏出错 deviceCode={0}", deviceCode), e);
                }
            }
            return info;
        }
    }
}
