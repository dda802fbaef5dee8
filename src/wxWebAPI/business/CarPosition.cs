/*
 * Queries a GPS service for a device's current location and its track history, returning each JSON
 * reply as a JObject. Both query methods first read a cached access token from Redis database 15,
 * hash Access_token, field CarAccessToken. If it is missing or older than two hours,
 * SaveAccessToken fetches a new one, stamps it with the local time and stores it, and the query
 * reads it back. Every HTTP call blocks on its result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RedisHelp;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using WxPayAPI;
using wxWebAPI.Common;
using wxWebAPI.Models;

namespace wxWebAPI.business
{
    public class CarPosition
    {
        /// <summary>
        /// Base address from app settings; each request URL appends a relative path to it, so it
        /// must end with a separator.
        /// </summary>
        static string GPSAPI = System.Configuration.ConfigurationManager.AppSettings["GPSAPI"];
        /// <summary>
        /// 获取车辆实时位置
        /// </summary>
        /// <param name="imei"></param>
        public JObject GetRealPosition(string imei)
        {
            var redis = new RedisHelper(15);
            var access_token = redis.HashGet<CarAccessToken>("Access_token", "CarAccessToken");
            // Age is measured against the local time SaveAccessToken wrote, so a token older than
            // two hours is renewed before the request.
            if (access_token == null || DateTime.Now.Subtract(access_token.time).TotalHours > 2)
            {
                SaveAccessToken();
                access_token = redis.HashGet<CarAccessToken>("Access_token", "CarAccessToken");
            }
    // Removes every double quote from the finished URL, including any inside the token value.
    string Url = string.Format(GPSAPI + "api/device/location?accessToken={0}&imei={1}",access_token.accessToken,HttpUtility.UrlEncode(imei)).Replace("\"","");
            HttpResponseMessage response = new HttpResponseMessage();
            using (HttpClient hc = new HttpClient())
            {
                response = hc.GetAsync(Url).Result;
            }
            var datas = response.Content.ReadAsStringAsync().Result;
            // The body is deserialized, turned back into text, then parsed as a JObject; a reply
            // that is not a JSON object makes Parse throw.
            JObject jobject = JObject.Parse(JsonConvert.DeserializeObject(datas).ToString());
            return jobject;
        }

        /// <summary>
        /// 获取车辆历史位置
        /// </summary>
        /// <param name="imei"></param>
        /// <returns></returns>
        public JObject GetHistoryPosition(string imei,DateTime startTime)
        {
            string coordType = "gcj02";
            var redis = new RedisHelper(15);
            var access_token = redis.HashGet<CarAccessToken>("Access_token", "CarAccessToken");
            if (access_token==null|| DateTime.Now.Subtract(access_token.time).TotalHours > 2)
            {
                SaveAccessToken();
                access_token = redis.HashGet<CarAccessToken>("Access_token", "CarAccessToken");
            }

            // Both bounds are Unix seconds in UTC; a Local startTime is shifted by the machine's
            // offset before conversion.
            string sTime = GenerateTimeStamp(startTime.ToUniversalTime());
            string eTime = GenerateTimeStamp(DateTime.UtcNow);
            string url = string.Format(GPSAPI + "api/device/track/history?accessToken={0}&imei={1}&startTime={2}&endTime={3}&coordType={4} ", access_token.accessToken, HttpUtility.UrlEncode(imei), sTime, eTime,coordType).Replace("\"", "");
            HttpResponseMessage response = new HttpResponseMessage();
            using (HttpClient hc = new HttpClient())
            {
                response = hc.GetAsync(url).Result;
            }

            var datas = response.Content.ReadAsStringAsync().Result;
            JObject jobject = JObject.Parse(JsonConvert.DeserializeObject(datas).ToString());
            return jobject;
        }

        /// <summary>
        /// 保存Access_token
        /// </summary>
        public void SaveAccessToken()
        {

            string Url = GPSAPI + "api/auth";
            RedisHelper redis = new RedisHelper(15);
            string timestamp = new PayLogic().GenerateTimeStamp();
            string key = "YOUR_API_KEY";
            // The signature is the MD5 of the key's MD5 followed by the timestamp; it is posted as
            // JSON with the login name and timestamp.
            string sign = WechatUtility.ToMD5(WechatUtility.ToMD5(key) + timestamp);
            var data = new
            {
                loginName = "YOUR_LOGIN_NAME",
                timestamp,
                sign
            };
            HttpContent content = new StringContent(JsonConvert.SerializeObject(data));
            content.Headers.ContentType=new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = new HttpResponseMessage();

            using (HttpClient hc = new HttpClient())
            {
                response = hc.PostAsync(Url, content).Result;
            }

            var datas = response.Content.ReadAsStringAsync().Result;
            CarAccessToken model = JsonConvert.DeserializeObject<CarAccessToken>(datas);
            // Local receipt time, which the two-hour age check in both query methods compares
            // against.
            model.time = DateTime.Now;
            redis.HashSet<CarAccessToken>("Access_token", "CarAccessToken", model);

        }


        /// <summary>
        /// 日期转时间搓
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public string GenerateTimeStamp(DateTime time)
        {
            // Seconds since the epoch, rounded to the nearest whole second; a time 90.6 seconds
            // after it gives 91. DateTime Kind is ignored here, so callers pass UTC.
            TimeSpan ts = time - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }
    }
}
