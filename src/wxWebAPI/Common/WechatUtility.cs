/*
 * Static helpers for the web API. Redis lookups map a user token to an open ID and a session key,
 * and a device code to a station ID and a station record. Other helpers create a database
 * connection from app settings, parse JSON without throwing, format Chinese relative times, build
 * sign strings and compute MD5. Device codes pass through ShenSiFilter and then SyroVanFilter
 * before GetStationIDByDeviceCode looks up the station. Each Redis call opens a RedisHelper on a
 * fixed database number: 15 for tokens, nicknames and stations, 5 and 12 for device-to-station
 * maps, and 1 for WLwdss remapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Quartz.Impl;
using Quartz;
using System.Configuration;
using RedisHelp;
using System.Data;
using System.Data.SqlClient;
using TeldaTo.Xian.LogManager;
using Dapper;
using WxPayAPI;
using WxPayAPI.Models;
using Newtonsoft.Json;

namespace wxWebAPI.Common
{
    public class WechatUtility
    {
        readonly static PayLogic paylogic = new PayLogic();

        public static string GetSessionKey(string userToken)
        {
            // Two-step lookup: the Token hash maps the user token to an ID, then the SessionKey
            // hash maps that ID to the session key; an empty token returns "" without touching
            // Redis.
            if (string.IsNullOrEmpty(userToken))
            {
                return "";
            }
            else
            {
                RedisHelper db = new RedisHelper(15);
                string sn = db.HashGetString("Token", userToken);
                return db.HashGetString("SessionKey", sn);
            }
        }

        public static IDbConnection CreateDBConnection()
        {
            IDbConnection conn = null;
            // A missing ConnectionStrings or SqlType setting makes this method throw
            // NullReferenceException.
            string strcon = ConfigurationManager.AppSettings["ConnectionStrings"].ToString();
            // SqlType is trimmed and uppercased, so " sqlserver " also matches; any other value
            // leaves conn null. The connection is returned unopened.
            switch (ConfigurationManager.AppSettings["SqlType"].Trim().ToUpper())
            {
                case "SQLSERVER": conn = new SqlConnection(strcon); break;
                default: break;
            }
            return conn;
        }

        public static T FromJSON<T>(string input)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(input);
            }
            catch (Exception)
            {
                // Any parse failure returns default(T), which is null for reference types, so
                // callers cannot tell bad input from a JSON null.
                return default(T);
            }
        }

        public static string GetOpenIDByUserToken(string userToken)
        {
            // Does the same first step as GetSessionKey, but an empty token gives null here
            // instead of "".
            if (string.IsNullOrEmpty(userToken))
            {
                return null;
            }
            else
            {
                RedisHelper db = new RedisHelper(15);
                string sn = db.HashGetString("Token", userToken);
                return sn;
            }
        }

        /** * 1分钟 */
        static long ONE_MINUTE = 60000L;
        /** * 1小时 */
        static long ONE_HOUR = 3600000L;
        /** * 1天 */
        static long ONE_DAY = 86400000L;
        /** * 1周 */
        static long ONE_WEEK = 604800000L;

        /// <summary>
        /// Suffixes for seconds, minutes, hours, days, months and years ago; format puts a count of
        /// at least 1 in front of each.
        /// </summary>
        static string ONE_SECOND_AGO = "秒前";
        static string ONE_MINUTE_AGO = "分钟前";
        static string ONE_HOUR_AGO = "小时前";
        static string ONE_DAY_AGO = "天前";
        static string ONE_MONTH_AGO = "月前";
        static string ONE_YEAR_AGO = "年前";


        public static string format(DateTime date)
        {
            // delta is the number of milliseconds from date until now; a future date gives a
            // negative delta, which falls into the seconds branch and is shown as 1 second ago.
            long delta = ConvertDataTimeToLong(date);
            // DateTime.MinValue marks a missing date and returns fixed placeholder text instead of
            // an age of thousands of years.
            if(date == DateTime.MinValue)
            {
                return "暂无";
            }else if (delta < 1L * ONE_MINUTE)
            {
                long seconds = toSeconds(delta);
                return (seconds <= 0 ? 1 : seconds) + ONE_SECOND_AGO;
            }
            if (delta < 45L * ONE_MINUTE)
            {
                long minutes = toMinutes(delta);
                return (minutes <= 0 ? 1 : minutes) + ONE_MINUTE_AGO;
            }
            // Counts are truncated and then raised to at least 1: for example, 50 minutes is
            // 3,000,000 ms, which is past the 45-minute band, and toHours gives 0, so the text
            // shows 1 hour.
            if (delta < 24L * ONE_HOUR)
            {
                long hours = toHours(delta);
                return (hours <= 0 ? 1 : hours) + ONE_HOUR_AGO;
            }
            // This band counts elapsed hours, not calendar days, so a time late yesterday that was
            // only 3 hours ago falls into the hours band above instead.
            if (delta < 48L * ONE_HOUR)
            {
                return "昨天";
            }
            if (delta < 30L * ONE_DAY)
            {
                long days = toDays(delta);
                return (days <= 0 ? 1 : days) + ONE_DAY_AGO;
            }
            // Months are 30-day blocks up to 48 weeks (336 days); for example, 40 days gives 40 /
            // 30 = 1 month.
            if (delta < 48L * ONE_WEEK)
            {
                long months = toMonths(delta);
                return (months <= 0 ? 1 : months) + ONE_MONTH_AGO;
            }
            else
            {
                // Years are 365-day blocks, so 336 to 364 days gives 0, which is raised to 1 year.
                long years = toYears(delta);
                return (years <= 0 ? 1 : years) + ONE_YEAR_AGO;
            }
        }

        /// <summary>
        /// The unit helpers divide the millisecond delta step by step with integer division, so any
        /// partial unit is dropped.
        /// </summary>
        static long toSeconds(long date)
        {
            return date / 1000L;
        }



        static long toMinutes(long date)
        {
            return toSeconds(date) / 60L;
        }



        static long toHours(long date)
        {
            return toMinutes(date) / 60L;
        }

        static long toDays(long date)
        {
            return toHours(date) / 24L;
        }

        static long toMonths(long date)
        {
            return toDays(date) / 30L;
        }

        static long toYears(long date)
        {
            return toDays(date) / 365L;
        }


        /// <summary>
        /// 格式转换 datetime 转 long
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long ConvertDataTimeToLong(DateTime dt)
        {
            // Uses the local DateTime.Now and ignores dt.Kind, so dt must be a local time for the
            // result to be a real age.
            TimeSpan ts = DateTime.Now.Subtract(dt);
            long st = ts.Ticks;

            // Ticks divided by 10,000 give milliseconds; e.g. 1,234,560,000 ticks becomes 123,456 ms.
            st = st / 10000;
            return st;
        }

        /// <summary>
        /// 根据deviceCode 获取station
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        public static LCO_Station GetStation(string deviceCode)
        {
            string stationId = string.Empty;
            LCO_Station station = new LCO_Station();
            try
            {
                RedisHelper redisHelper = new RedisHelper(15);

                // An unknown device gives an empty stationId, which is still used as the key into
                // the Station hash.
                stationId = GetStationId(deviceCode);
                station = redisHelper.HashGet<LCO_Station>("Station", stationId);

                // A missing station is logged and then thrown into the catch below, which logs it
                // again. Callers always get a non-null LCO_Station, which is empty when the lookup
                // fails.
                if(station == null)
                {
                    LogEvent.WebAPILoger.Error(String.Format("GetStation deviceCode={0},场站信息不存在", deviceCode));
                    throw new Exception(String.Format("GetStation deviceCode={0},场站信息不存在。", deviceCode));
                }
            }
            catch (Exception ex)
            {
                LogEvent.WebAPILoger.Error(String.Format("根据deviceCode获取station信息异常，{0}", ex));
                station = station ?? new LCO_Station();
            }
            return station;
        }

        /// <summary>
        /// 根据deviceCode 获取 stationId
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        public static string GetStationId(string deviceCode)
        {
            string stationId = string.Empty;

            try
            {
                RedisHelper redisHelper = new RedisHelper(5);
                RedisHelper redisHelper12 = new RedisHelper(12);
                // Membership in ReverseGunMap in database 12 decides how the station prefix is cut
                // from the device code.
                bool existDic = redisHelper12.HashExists("ReverseGunMap", deviceCode);
                if (existDic)
                {
                    // Example: for a listed code "AB|CD|01", the pipes are removed to give
                    // "ABCD01" and the last two characters are dropped, giving "ABCD"; an unlisted
                    // code uses the part before the first pipe, "AB".
                    deviceCode = deviceCode.Replace("|", "");
                    stationId = redisHelper.HashGetString("JKStationMap", deviceCode.Substring(0, deviceCode.Length - 2));
                }
                else
                {
                    stationId = redisHelper.HashGetString("JKStationMap", deviceCode.Split('|')[0]);
                }
                if (string.IsNullOrEmpty(stationId))
                {
                    LogEvent.WebAPILoger.Error(String.Format("GetStationId 无此deviceCode={0}对应场站", deviceCode));
                }
            }
            catch (Exception ex)
            {
                // A null or malformed code throws inside the try and is only logged here, so the
                // method returns "" and never null.
                LogEvent.WebAPILoger.Error(String.Format("GetStationId 无此deviceCode={0}对应场站。", deviceCode), ex);
            }
            return stationId == null ? string.Empty : stationId;
        }

        /// <summary>
        /// 根据sub_openid 获取 nickName
        /// </summary>
        /// <param name="sub_openid"></param>
        /// <returns></returns>
        public static string GetNickName(string sub_openid)
        {
            // The placeholder "nickName" is returned only when the Redis call throws.
            string nickName = "nickName";
            try
            {
                RedisHelper redisHelper = new RedisHelper(15);

                nickName = redisHelper.HashGetString("IDNickName", sub_openid);
            }
            catch (Exception ex)
            {
                LogEvent.WebAPILoger.Error(String.Format("GetNickName ,sub_openid={0}。", sub_openid), ex);
            }
            return nickName;
        }

        /// <summary>
        /// 生成待签名字符串
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static string getSign(Dictionary<string, Object> dic)
        {
            // Keys in ordinal (ASCII) order, as in JsonUtil.sortdic.
            var ICPayDicSorted = dic.OrderBy(objDic => objDic.Key, StringComparer.Ordinal);
            // Unlike JsonUtil.sortdic, no entry is skipped: "sign" and empty values are included,
            // and a null value adds nothing after "=". For example, {b=2, a=x} gives "a=x&b=2".
            StringBuilder builder = new StringBuilder("");
            foreach (KeyValuePair<string, object> pair in ICPayDicSorted)
            {
                builder.Append(pair.Key)
                        .Append("=")
                        .Append(pair.Value)
                        .Append("&");
            }
            // Removing the trailing "&" needs at least one entry; an empty dictionary passes index
            // -1 to Remove, which throws ArgumentOutOfRangeException.
            string signStr = builder.ToString().Remove(builder.Length - 1, 1);
            return signStr;
        }

        /// <summary>
        /// 字符串MD5加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToMD5(string str)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            StringBuilder builder = new StringBuilder();
            foreach (byte item in data)
            {

                // Produces 32 lowercase hex characters, unlike the uppercase digests from JsonUtil
                // and HMacMD5.
                builder.Append(item.ToString("x2"));
            }
            return builder.ToString().ToLower();
        }


        public static string ShenSiFilter(string deviceCode)
        {
            RedisHelper redisHelper1 = new RedisHelper(1);

            // Only codes that start with WLwdss are rewritten: the pipes are removed, and the code
            // is replaced by its MapDeviceStation entry from database 1 when one exists, so an
            // unmapped code still comes back without pipes.
            if (!string.IsNullOrEmpty(deviceCode) && deviceCode.StartsWith("WLwdss"))
            {
                deviceCode = deviceCode.Replace("|", "");
                string newDevice = redisHelper1.HashGetString("MapDeviceStation", deviceCode);
                if (!string.IsNullOrEmpty(newDevice))
                {
                    deviceCode = newDevice;
                }
            }
            return deviceCode;
        }


        public static string SyroVanFilter(string deviceCode)
        {
            // A 14-character code without pipes is split as 12 + "|" + 2, for example
            // "ABCDEFGHIJKL01" becomes "ABCDEFGHIJKL|01", and the split form is kept only if
            // ReverseGunMap lists it.
            if (!string.IsNullOrEmpty(deviceCode) && deviceCode.Length == 14 && !deviceCode.Contains("|"))
            {
                string newDeviceCode = string.Format("{0}|{1}", deviceCode.Substring(0, 12), deviceCode.Substring(12, 2));
                // This helper is built with ChargeLogic.RedisConnectionString, unlike the database
                // 12 helper in GetStationId.
                RedisHelper redisHelper12 = new RedisHelper(12, ChargeLogic.RedisConnectionString);
                bool existDic = redisHelper12.HashExists("ReverseGunMap", newDeviceCode);
                if (existDic)
                {
                    deviceCode = newDeviceCode;
                }
            }
            return deviceCode;
        }

        public static string GetDeviceCodeByDeviceCode(string deviceCode)
        {
            // The order matters: ShenSiFilter can return a code without pipes, which SyroVanFilter
            // may then split back into its pipe form.
            deviceCode = ShenSiFilter(deviceCode);
            deviceCode = SyroVanFilter(deviceCode);
            return deviceCode;
        }


        public static string GetStationIDByDeviceCode(string deviceCode)
        {
            string ret = "";
            deviceCode = GetDeviceCodeByDeviceCode(deviceCode);
            if (!string.IsNullOrEmpty(deviceCode))
            {
                RedisHelper redisHelper = new RedisHelper(5);
                // Uses the part before the first pipe as the key. Unlike GetStationId, there is no
                // ReverseGunMap branch and no exception handling here, so Redis errors reach the
                // caller.
                ret = redisHelper.HashGetString("JKStationMap", deviceCode.Split('|')[0]);

            }
            return ret;
        }

    }
}
