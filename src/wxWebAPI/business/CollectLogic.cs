/*
 * Keeps a user's favourites in table lco_collect, keyed by the openid that the user token resolves
 * to, with a station id and/or a device code per row. Saving inserts only when no row with the
 * same openid, station and device exists. Deleting matches on those same three values, with null
 * and empty string treated alike. Reading device favourites adds each gun's live status and
 * station name. Reading station favourites loads each station from Redis hash Station and skips
 * ids that are missing there.
 */
using System;
using System.Collections.Generic;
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
    /// 用户收藏（表lco_collect：user_id为openid，收藏场站存station_id，收藏终端存device_code）
    /// </summary>
    public class CollectLogic
    {
        /// <summary>
        /// 保存收藏，同一收藏只存一条
        /// </summary>
        public bool PostCollect(string usertoken, string stationid, string devicecode)
        {
            // Every method resolves the token first; the openid is the only user key stored in
            // lco_collect.
            string openid = WechatUtility.GetOpenIDByUserToken(usertoken);
            using (var conn = WechatUtility.CreateDBConnection())
            {
                // isnull(...,'') on both sides makes a null column equal a null or empty
                // parameter, so calls with stationid null and then empty for the same device still
                // leave one row.
                var sql = @"IF NOT EXISTS(SELECT 1 FROM lco_collect WHERE user_id = @openid AND isnull(station_id,'') = isnull(@stationid,'') AND isnull(device_code,'') = isnull(@devicecode,''))
                                INSERT INTO lco_collect(user_id, station_id, device_code) VALUES(@openid, @stationid, @devicecode)";
                conn.Execute(sql, new { openid, stationid, devicecode });
            }
            // Gives true whether or not a row was inserted; a database error throws out of the
            // method instead.
            return true;
        }

        /// <summary>
        /// 收藏的终端及其状态
        /// </summary>
        public List<GunStatusInfo> GetCollectGunInfo(string usertoken)
        {
            string openid = WechatUtility.GetOpenIDByUserToken(usertoken);
            List<string> devicecodes;
            using (var conn = WechatUtility.CreateDBConnection())
            {
                // Rows without a device code (station-only favourites) are left out, and DISTINCT
                // gives each code once even if several rows hold it.
                var sql = "SELECT DISTINCT device_code FROM lco_collect WHERE user_id = @openid AND device_code IS NOT NULL AND device_code != ''";
                devicecodes = conn.Query<string>(sql, new { openid }).ToList();
            }
            ChargeLogic charge = new ChargeLogic();
            // Status and station name are fetched per gun after the connection is closed; per
            // StationLogic, status -99999 means no such device and 99999 means no live data.
            return devicecodes.Select(d => new GunStatusInfo
            {
                gun_code = d,
                status_type = charge.GetGunStatus(d),
                stationName = WechatUtility.GetStation(d).StationName,
                Iscollect = 1
            }).ToList();
        }

        /// <summary>
        /// 收藏的场站（Redis "Station"）
        /// </summary>
        public List<LCO_Station> GetCollectInfo(string usertoken)
        {
            string openid = WechatUtility.GetOpenIDByUserToken(usertoken);
            List<string> stationids;
            using (var conn = WechatUtility.CreateDBConnection())
            {
                // Same filter as the gun query, on station_id, so device-only favourites give no
                // station.
                var sql = "SELECT DISTINCT station_id FROM lco_collect WHERE user_id = @openid AND station_id IS NOT NULL AND station_id != ''";
                stationids = conn.Query<string>(sql, new { openid }).ToList();
            }
            var redis = new RedisHelper((int)EnumUserRedisNum.WeiXin);
            var stations = new List<LCO_Station>();
            foreach (string id in stationids)
            {
                LCO_Station station = redis.HashGet<LCO_Station>("Station", id);
                // A favourite whose station is gone from Redis is logged and skipped, so the list
                // can be shorter than the stored favourites.
                if (station == null)
                {
                    WebAPILoger.Error(string.Format("GetCollectInfo 场站信息不存在 stationid={0}", id));
                    continue;
                }
                // Set only on the object read for this reply; nothing is written back to Redis.
                station.IsCollect = 1;
                stations.Add(station);
            }
            return stations;
        }

        /// <summary>
        /// 删除收藏，与保存时的场站、终端一致
        /// </summary>
        public bool DeleteCollect(string usertoken, string devicecode, string stationid)
        {
            // Parameters come in the order (devicecode, stationid), the reverse of PostCollect,
            // and both must match the saved row, null or empty alike.
            string openid = WechatUtility.GetOpenIDByUserToken(usertoken);
            using (var conn = WechatUtility.CreateDBConnection())
            {
                var sql = "DELETE FROM lco_collect WHERE user_id = @openid AND isnull(station_id,'') = isnull(@stationid,'') AND isnull(device_code,'') = isnull(@devicecode,'')";
                // True when at least one row was removed; deleting a favourite that does not exist
                // gives false.
                return conn.Execute(sql, new { openid, stationid, devicecode }) > 0;
            }
        }
    }
}
