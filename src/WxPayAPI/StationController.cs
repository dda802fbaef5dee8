/*
 * Serves HTTP endpoints for charging stations, handing each request to a ChargeLogic or
 * StationLogic call and wrapping the answer in a JObject. Most query endpoints share one pattern:
 * "code" 1 with "data" when the logic returns a value, "code" 0 with a null "data" when it returns
 * null, and "code" 0 with "error" after a logged exception. GetDeviceInfo joins three sources to
 * turn a gun status into a caller-specific answer: the device record held in Redis, the status
 * from StationLogic, and the openids linked to the caller's phone. CheckVIN feeds it by testing
 * whether the caller's phone is on a list stored per station. rate reads its inputs straight from
 * the request, stores the rating and then recomputes the station score.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using Common;
using Dapper;
using Newtonsoft.Json.Linq;
using RedisHelp;
using StackExchange.Redis;
using static TeldaTo.Xian.LogManager.LogEvent;
using WxPayAPI;
using WxPayAPI.Models;
using wxWebAPI.business;
using wxWebAPI.Common;
using wxWebAPI.Models;

namespace WxPayAPI
{
    /// <summary>
    /// 充电桩API
    /// </summary>
    public class StationController:ApiController
    {
        /// <summary>
        /// 查询充电站
        /// </summary>
        /// <param name="userToken">用户token，无用户信息需要传空字符串</param>
        /// <param name="longitude">当前用户位置的经度</param>
        /// <param name="latitude">当前用户位置的纬度</param>
        /// <returns></returns>
        [HttpGet,HttpOptions]
        public JObject GetStation(string userToken, double longitude, double latitude)
        {
            // Response envelope for this endpoint; the same shape is built by every query endpoint
            // below, so clients can branch on "code" first and then read either "data" or "error".
            JObject result=new JObject();
            try
            {
                ChargeLogic chargeLogic=new ChargeLogic();
                // userToken is passed through unchanged; the logic layer decides what an empty
                // token means.
                var data = chargeLogic.GetStation(userToken,longitude,latitude);
                // A null result is not treated as an error: it yields code 0 with a null "data"
                // entry, whereas an exception yields code 0 with an "error" entry and no "data".
                if (data != null)
                {
                    result.Add("code", 1);
                    // JToken.FromObject serializes the result with Json.NET defaults; if that
                    // throws, "code" 1 is already in the object, which is why the catch block
                    // clears it first.
                    result.Add("data", JToken.FromObject(data));
                }
                else
                {
                    result.Add("code", 0);
                    result.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error($"GetStation Error,userToken={userToken},longitude={longitude},latitude={latitude}", ex);
                // JObject.Add throws on a property name that already exists, so clearing the
                // partly built object is required before "code" is added again for the error
                // shape.
                result.RemoveAll();
                result.Add("code",0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 查看充电站详情
        /// </summary>
        /// <param name="stationCode">充电站编号</param>
        /// <param name="usertoken">用户token，无用户信息需要传空字符串</param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject GetStationDetail(string stationCode,string usertoken=null)
        {
            JObject result = new JObject();
            try
            {
                ChargeLogic chargeLogic = new ChargeLogic();
                // usertoken is null when the query string omits it, and is passed to the logic
                // layer as is.
                var data = chargeLogic.GetStationDetail(stationCode,usertoken);
                if (data != null)
                {
                    result.Add("code", 1);
                    result.Add("data", JToken.FromObject(data));
                }
                else
                {
                    result.Add("code", 0);
                    result.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error($"GetStationDetail Error,stationCode={stationCode}", ex);
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 获取附近充电站摘要列表
        /// </summary>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject GetNearStationSummary(double longitude, double latitude, double radius)
        {
            JObject result = new JObject();
            try
            {
                ChargeLogic chargeLogic = new ChargeLogic();
                var data = chargeLogic.GetNearStationSummary(longitude, latitude, radius);
                if (data != null)
                {
                    result.Add("code", 1);
                    // ToList materializes the sequence inside the try, so any deferred work in the
                    // logic layer runs here and its exceptions become a SYSTEM_ERROR response;
                    // JArray.FromObject then turns the list into a JSON array.
                    result.Add("data", JArray.FromObject(data.ToList()));
                }
                else
                {
                    result.Add("code", 0);
                    result.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error($"GetNearStationSummary Error,longitude={longitude},latitude={latitude},radius={radius}", ex);
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 查询附近充电站
        /// </summary>
        /// <param name="longitude">经度</param>
        /// <param name="latitude">纬度</param>
        /// <param name="radius">查询半径</param>
        /// <param name="stationType">站点类型：-1全部的充电站和换电站,0充电桩,1换电站</param>
        /// <param name="chargeGunType">是否匹配充电枪类型：-1全部的充电站和换电站,0交流，1直流，2交直流都有</param>
        /// <param name="isParkingFree">停车是否免费：-1全部的充电站和换电站,0不免费（计费），1免费</param>
        /// <param name="isWorking">是否营业：-1全部的充电站和换电站,0营业，1未营业</param>
        /// <param name="companyID">充电站运营商ID</param>
        /// <param name="appname">调用接口所在的应用名称</param>
        /// <param name="usertoken">用户token，无用户信息需要传空字符串</param>
        /// <param name="chargeStandardType">服务费标准类型</param>
        /// <param name="auxiliaryPowerType">辅助电源类型</param>
        /// <param name="orderby">排序方式</param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject GetNearStation(double longitude, double latitude, double radius, int stationType,
                                      int chargeGunType, bool? isParkingFree, bool? isWorking, string companyID = null,
                                      string appname = null, string usertoken = null,
                                      EnumChargeStandardType chargeStandardType= EnumChargeStandardType.两者都有,
                                      EnumAuxiliaryPowerType auxiliaryPowerType= EnumAuxiliaryPowerType.两者都有 ,
                                      EnumStationOrderBy orderby= EnumStationOrderBy.距离最近)
        {
            JObject result = new JObject();
            try
            {
                ChargeLogic chargeLogic = new ChargeLogic();
                // Arguments reach the logic layer in a different order than this method declares
                // them, with appname and usertoken first. When omitted, the three enum filters
                // default to both kinds, both kinds and nearest distance.
                var data = chargeLogic.GetNearStation(appname, usertoken, longitude, latitude, radius, stationType, chargeGunType, isParkingFree,
                                                      isWorking, companyID, chargeStandardType, auxiliaryPowerType, orderby);
                if (data != null)
                {
                    result.Add("code", 1);
                    result.Add("data", JToken.FromObject(data));
                }
                else
                {
                    result.Add("code", 0);
                    result.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                // The log message lists the numeric and boolean filters so the failing query can
                // be reproduced; companyID, appname, usertoken and orderby are not part of it.
                StringBuilder message = new StringBuilder();
                message.Append($"GetNearStation Error,longitude={longitude},latitude={latitude},radius={radius},");
                message.Append($"stationType={stationType},chargeGunType={chargeGunType},isParkingFree={isParkingFree},");
                message.Append($"isWorking={isWorking},chargeStandardType={chargeStandardType},auxiliaryPowerType={auxiliaryPowerType}");
                WebAPILoger.Error(message.ToString(), ex);
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 关键字查找附近充电桩
        /// </summary>
        /// <param name="longitude">经度</param>
        /// <param name="latitude">纬度</param>
        /// <param name="keyword"></param>
        /// <param name="appname">调用接口所在的应用名称</param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject GetStationByKeyword(double longitude, double latitude, string keyword,string appname=null)
        {
            JObject result = new JObject();
            try
            {
                ChargeLogic chargeLogic = new ChargeLogic();
                // keyword and appname are passed through unchanged, and the final argument of the
                // logic call is fixed to null for this endpoint.
                var data = chargeLogic.GetStationByKeyword(longitude, latitude, keyword,appname, null);
                if (data != null)
                {
                    result.Add("code", 1);
                    result.Add("data", JArray.FromObject(data.ToList()));
                }
                else
                {
                    result.Add("code", 0);
                    result.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                // The log prefix here reads GetNearStationSummary even though this is the keyword
                // search.
                WebAPILoger.Error($"GetNearStationSummary Error,longitude={longitude},latitude={latitude},keyword={keyword}", ex);
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 查看充电站当前电价
        /// </summary>
        /// <param name="stationCode">站编号</param>
        /// <returns></returns>
        [HttpGet,HttpOptions]
        public JObject GetCurrentElectricity(string stationCode)
        {
            JObject result = new JObject();
            try
            {
                ChargeLogic chargeLogic=new ChargeLogic();
                var data = chargeLogic.GetStationCurrentElectricity(stationCode);
                if (data!=null)
                {
                    result.Add("code", 1);
                    // This is the only query endpoint that adds the value without
                    // JToken.FromObject, so it compiles only because the logic method's return
                    // type converts to JToken implicitly.
                    result.Add("data", data);
                }
                else
                {
                    result.Add("code", 0);
                    result.Add("data", null);
                }

            }
            catch (Exception ex)
            {
                WebAPILoger.Error($"GetCurrentElectricity Error,stationCode={stationCode}", ex);
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 查看充电站今日电价
        /// </summary>
        /// <param name="stationCode">站编号</param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject GetTodayElectricity(string stationCode)
        {
            JObject result = new JObject();
            try
            {
                ChargeLogic chargeLogic = new ChargeLogic();
                var data = chargeLogic.GetStationTodayElectricity(stationCode);
                if (data != null)
                {
                    result.Add("code", 1);
                    // JArray.FromObject requires a value that serializes to a JSON array; anything
                    // else throws and is reported through the catch as SYSTEM_ERROR.
                    result.Add("data", JArray.FromObject(data));
                }
                else
                {
                    result.Add("code", 0);
                    result.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error($"GetCurrentElectricity Error,stationCode={stationCode}", ex);
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 查看充电站今日服务费
        /// </summary>
        /// <param name="stationCode">站编号</param>
        /// <returns></returns>
        [HttpGet,HttpOptions]
        public JObject GetTodayServiceFee(string stationCode)
        {
            JObject result = new JObject();
            try
            {
                ChargeLogic chargeLogic = new ChargeLogic();
                // Same envelope as the electricity endpoints, but serialized with
                // JToken.FromObject, so the service fee result may be an object rather than an
                // array.
                var data = chargeLogic.GetStationTodayServiceFee(stationCode);
                if (data != null)
                {
                    result.Add("code", 1);
                    result.Add("data", JToken.FromObject(data));
                }
                else
                {
                    result.Add("code", 0);
                    result.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error($"GetCurrentElectricity Error,stationCode={stationCode}", ex);
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 获取充电站今日充电策略
        /// </summary>
        /// <param name="stationCode"></param>
        /// <returns></returns>
        [HttpGet,HttpOptions]
        public JObject GetTodayChargeStrategy(string stationCode)
        {
            JObject result = new JObject();
            try
            {
                ChargeLogic chargeLogic = new ChargeLogic();
                // The charge strategy result is converted with JArray.FromObject, so it must be a
                // collection.
                var data = chargeLogic.GetStationTodayChargeStrategy(stationCode);
                if (data != null)
                {
                    result.Add("code", 1);
                    result.Add("data", JArray.FromObject(data));
                }
                else
                {
                    result.Add("code", 0);
                    result.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error($"GetCurrentElectricity Error,stationCode={stationCode}", ex);
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 获取短信提示内容，支付提示，充电平台介绍，充电过程说明
        /// </summary>
        /// <param name="companyID">运营商ID</param>
        /// <returns></returns>
        [HttpGet,HttpOptions]
        public JObject GetOtherInfo(string companyID= "")
        {
            JObject result = new JObject();
            try
            {
                ChargeLogic chargeLogic = new ChargeLogic();
                // companyID defaults to an empty string rather than null, and is passed to
                // GetOtherInfo as is.
                var data = chargeLogic.GetOtherInfo(companyID);
                if (data != null)
                {
                    result.Add("code", 1);
                    result.Add("data", JToken.FromObject(data));
                }
                else
                {
                    result.Add("code", 0);
                    result.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error("GetOtherInfo Error", ex);
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// Rating endpoint: HttpContext.Current.Request[...] searches the query string, form,
        /// cookies and server variables in turn, so both fields can come from a POST body or a URL.
        /// A missing or non-integer rating returns code 0 with PARAM_ERROR under "data" before
        /// anything is stored.
        /// </summary>
        [HttpPost, HttpOptions]
        public JObject rate()
        {
            JObject result = new JObject();
            int rating;
            if (!int.TryParse(HttpContext.Current.Request["rating"], out rating))
            {
                result.Add("code", 0);
                result.Add("data", ErrorDesc.PARAM_ERROR);
                return result;
            }
            // stationId is read without any check, so it is null when the request does not carry
            // it.
            string stationId = HttpContext.Current.Request["stationId"];
            StationLogic stationLogic = new StationLogic();
            // updateRate sits outside the try, so an exception from storing the rating propagates
            // out of the action instead of becoming a code-0 response.
            stationLogic.updateRate(stationId, rating);

            try
            {
                // The score is recomputed after the rating is stored, so the new rating is
                // included; any exception from this call is reported as "station does not exist",
                // whatever its cause.
                stationLogic.CulculateStationScore(stationId);
                result.Add("code", 1);
            }
            catch (Exception e)
            {

                WebAPILoger.Error($"{stationId}不存在！", e);
                result.Add("code", 0);
                result.Add("data", "此站点不存在！");
            }
            return result;
        }

        /// <summary>
        /// 获取设备数据
        /// </summary>
        /// <param name="stationId"></param>
        /// <param name="usertoken">用户token，无用户信息需要传空字符串</param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject GetMonitorData(string stationId, string usertoken=null)
        {
            JObject result = new JObject();
            // GetMonitorDataByStation is static and called without a try block, so its exceptions
            // are not turned into an envelope. A null result gives code 0 with a text message
            // under "result", the key this endpoint uses instead of "data".
            var data = StationLogic.GetMonitorDataByStation(usertoken, stationId);
            if (data != null)
            {
                result.Add("code", 1);
                result.Add("result", JArray.FromObject(data));
            }
            else
            {
                result.Add("code", 0);
                result.Add("result", "查无数据！");
            }
            return result;

        }

        /// <summary>
        /// 计算电站的平均分
        /// </summary>
        /// <param name="ratings"></param>
        /// <returns></returns>
        private double CalculateAverage(List<string> ratings)
        {
            // Each string is parsed with double.Parse under the current culture, and a non-numeric
            // entry throws. Example: ["4","5","5"] sums to 14, divided by 3 gives 4.666…, which
            // rounds to 4.7. Math.Round uses banker's rounding by default, so 4.25 becomes 4.2. An
            // empty list gives 0/0, which is NaN, and stays NaN.
            var ratingValues = ratings.Select(x => double.Parse(x));
            return Math.Round(ratingValues.Sum() / ratingValues.Count(), 1);
        }

        /// <summary>
        /// 获取订单设备状态等信息
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="usertoken">用户token，无用户信息需要传空字符串</param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject GetDeviceInfo(string deviceCode, string usertoken)
        {
            JObject result = new JObject();
            try
            {
                // Openid stored with the device's record in the WeiXin Redis database; it stays
                // empty when "DeviceInfo" has no entry for deviceCode, and it is compared below
                // against the caller's openids.
                string OtherOpenID = "";
                RedisHelper redis = new RedisHelper((int)EnumUserRedisNum.WeiXin);
                RedisHelper UserInfo = new RedisHelper((int)EnumUserRedisNum.Struct);
                WXDeviceInfo wXDeviceInfo = redis.HashGet<WXDeviceInfo>("DeviceInfo", deviceCode);
                if (wXDeviceInfo != null)
                {
                    OtherOpenID = wXDeviceInfo.Openid;
                }
                // Computed up front, though the result only matters for the reserved status (2).
                bool VIN = CheckVIN(deviceCode, usertoken);
                StationLogic stationLogic = new StationLogic();
                //调用充电系统接口，返回通用GunStatusInfo结构体
                GunStatusInfo gunStatus = stationLogic.GetDeviceDetailsInfo(deviceCode, usertoken);
                string OpenID = WechatUtility.GetOpenIDByUserToken(usertoken);
                List<string> OpenIDes = new List<string>();
                List<string> phonenumbers = new List<string>();
                string phone = string.Empty;
                // The phone comes from the "UserAndPhone" hash keyed by openid. An openid exactly
                // 11 characters long is itself taken as the phone number and replaces that lookup.
                if (!string.IsNullOrEmpty(OpenID))
                {
                    phone = redis.HashGetString("UserAndPhone", OpenID);
                    if (OpenID.Length == 11)
                    {
                        phone = OpenID;
                    }
                }
                if (!string.IsNullOrEmpty(phone))
                {
                    // Loads every openid registered with the same phone, so a device record
                    // started from another account bound to that phone still counts as the
                    // caller's.
                    using (var DB = WechatUtility.CreateDBConnection())
                    {
                        string sql = "SELECT openid FROM lco_wxcustomer WHERE phone = @phone";
                        OpenIDes = DB.Query<string>(sql, new { phone }).ToList();
                    }
                }
                // The caller's own openid is added whether or not a phone was found, so the
                // ownership checks below always consider at least that value.
                OpenIDes.Add(OpenID);
                OpenIDes.Distinct();
                // Maps the raw gun status to a client-facing code: -2 means a start is in progress
                // for the caller, 99 means the caller still has an unfinished order, 5 and 1 mean
                // reserved or finished and usable, and 0 covers occupied, offline and all other
                // states.
                switch (gunStatus.status_type)
                {
                    case -2: //充电中
                        // Ownership test: the gun counts as the caller's when the openid stored
                        // with the device record is among the openids tied to the caller.
                        if (OpenIDes.Contains(OtherOpenID))
                        {
                            result.Add("code", -2);
                            result.Add("GunState", "启动中");
                        }
                        else
                        {
                            result.Add("code", 0);
                            result.Add("GunState", "被占用");
                        }

                        break;
                    case 1: //空闲中
                        // For status 1 the branches are reversed compared with -2: a device record
                        // belonging to someone else reports occupied, and one of the caller's own
                        // reports an unfinished order (99).
                        if (!OpenIDes.Contains(OtherOpenID))
                        {
                            result.Add("code", 0);
                            result.Add("GunState", "被占用");
                        }
                        else
                        {
                            result.Add("code", 99);
                            result.Add("GunState", "当前用户有未结束订单");
                        }
                        break;
                    case 2: //预约中
                        // VIN is true only when the caller's phone is on the station's list (see
                        // CheckVIN). Both branches report the same enum name and differ only in
                        // the code, 5 or 1.
                        if (VIN)
                        {
                            result.Add("code", 5);
                            result.Add("GunState", Enum.GetName(typeof(EnumGunStatus), gunStatus.status_type));
                        }
                        else
                        {
                            result.Add("code", 1);
                            result.Add("GunState", Enum.GetName(typeof(EnumGunStatus), gunStatus.status_type));

                        }
                        break;
                    // A finished charge returns code 1 regardless of who owned it, with no
                    // ownership test.
                    case 7: //充电完成
                        result.Add("code", 1);
                        result.Add("GunState", Enum.GetName(typeof(EnumGunStatus), gunStatus.status_type));
                        break;
                    // Status 11 is handled like -2 with the branches reversed: the caller's own
                    // record gives -2 (starting) and anyone else's gives 0 (occupied).
                    case 11: //开始充电
                        if (!OpenIDes.Contains(OtherOpenID))
                        {
                            result.Add("code", 0);
                            result.Add("GunState", "被占用");
                        }
                        else
                        {
                            result.Add("code", -2);
                            result.Add("GunState", "启动中");
                        }
                        break;
                    // Both -99999 and 99999 are treated as a fault and reported as offline with
                    // code 0.
                    case -99999:
                    case 99999: //故障状态
                        result.Add("code", 0);
                        result.Add("GunState", "离线");
                        break;
                    // Any other status reports its EnumGunStatus name with code 0; Enum.GetName
                    // returns null for a value the enum does not define.
                    default:
                        result.Add("code", 0);
                        result.Add("GunState", Enum.GetName(typeof(EnumGunStatus), gunStatus.status_type));
                        break;
                }

                // The full gun status object is always returned under "data" after the switch,
                // whichever branch set the code.
                result.Add("data", JToken.FromObject(gunStatus));
            }
            catch (Exception ex)
            {
                // Unlike the query endpoints, the error text goes under "data" rather than
                // "error", and the log entry carries no request parameters.
                result.Add("code", 0);
                result.Add("data", ErrorDesc.SYSTEM_ERROR);
                WebAPILoger.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the token resolves to an openid, that openid maps to a phone, and
        /// the phone is in the list stored under the device's station id in the "VINInfo" hash. A
        /// missing token, a missing openid or a missing station list all give false.
        /// </summary>
        public bool CheckVIN(string deviceCode,string userToken)
        {
            bool VIN = false;
            RedisHelper redisHelper = new RedisHelper((int)EnumUserRedisNum.WeiXin);
            // The station id is derived from the device code, so a device is checked against the
            // list of the station it belongs to.
            string stationId = WechatUtility.GetStationId(deviceCode);
            List<string> phonelist = redisHelper.HashGet<List<string>>("VINInfo", stationId);
            string openId = WechatUtility.GetOpenIDByUserToken(userToken);
            if (!string.IsNullOrEmpty(openId))
            {
                // A missing "UserAndPhone" entry becomes an empty string, so the Contains check
                // below runs on a non-null value; the hash is read a second time when the first
                // read is not null.
                string phone = redisHelper.HashGetString("UserAndPhone", openId) == null ? string.Empty : redisHelper.HashGetString("UserAndPhone", openId);
                if (phonelist != null && phonelist.Contains(phone))
                {
                    VIN = true;
                }
            }
            return VIN;
        }
    }
}
