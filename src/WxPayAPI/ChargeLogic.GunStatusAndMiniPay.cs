/*
 * Handles charge-gun status lookups, VIN-triggered charging records and the WeChat mini-program
 * login, payment, notification and refund flow for charging piles, backed by several Redis
 * databases and one SQL table. Status queries first validate a device code. They then read
 * realtime signals keyed "deviceid|signalid" from the RealDataList hash in Redis database 3 and
 * map the connection and charger states to a gun status. A payment notification passes from
 * WXMINAPayNotify to CreateRedisOrder, which ignores a repeat, starts a charge or refunds.
 * ChargeAndSaveOrderInfo then sends the start request and records the order in Redis database 15.
 * Login writes the Token hash that maps a user token to the openid, which the payment, VIN and
 * order methods look up.
 */
using Common;
using Dapper;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz.Logging;
using RedisHelp;
using RestSharp;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web;
using TeldaTo.Xian.LogManager;
using static TeldaTo.Xian.LogManager.LogEvent;
using WxPayAPI;
using WxPayAPI.Models;
using wxWebAPI.Common;
using wxWebAPI.Models;

namespace WxPayAPI
{
    public partial class ChargeLogic
    {
        /// <summary>
        /// 把wx设备表数据转成客户端需要的数据类型
        /// </summary>
        /// <param name="wxdeviceInfo">wx设备表数据</param>
        /// <returns>客户端需要的数据类型,ChargeState</returns>
        public ChargeState ConvertWXDeviceInfoToChargeState(WXDeviceInfo wxdeviceInfo)
        {
            ChargeState gun = new ChargeState();
            gun.GunState = (int)wxdeviceInfo.GunState;
            gun.DeviceCode = wxdeviceInfo.DeviceCode.ToString();
            gun.SOC = wxdeviceInfo.SOC;

            // Station names come from the Station hash in Redis database 15, keyed by the station
            // id derived from the device code; when that entry is missing, stationname is left
            // unset.
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            LCO_Station station = redis.HashGet<LCO_Station>("Station", WechatUtility.GetStationId(wxdeviceInfo.DeviceCode));
            if (station != null)
            {
                gun.stationname = station.StationName;
            }

            // Remaining time comes from live BMS signals rather than from the stored order. It is
            // an empty string when any of the needed signals is missing or zero.
            gun.remainingTime = calculateRemainTime(wxdeviceInfo.DeviceCode);

            return gun;
        }

        /// <summary>
        /// Estimates the remaining charge time from the ChargeProcessData entry for the device in
        /// Redis database 13. Each of four signals contributes the last value in its series, and
        /// the result is formatted as hours and minutes. Any exception is logged and an empty
        /// string is returned.
        /// </summary>
        public string calculateRemainTime(string deviceCode)
        {
            double socPercent = 0;
            double Performance = 0;
            double capacity = 0;
            double Ah = 0;
            TimeSpan ts = new TimeSpan();
            string remainTime = "";
            RedisHelper redis = new RedisHelper(13, RedisConnectionString); ;
            try
            {
                Gunsignal gunsignal = redis.HashGet<Gunsignal>("ChargeProcessData", deviceCode);
                // A missing entry or an empty signal list leaves all four inputs at zero, which
                // skips the calculation below.
                if (gunsignal != null && gunsignal.signalList.Any())
                {
                    foreach (signalValue value in gunsignal.signalList)
                    {
                        switch (value.signalid)
                        {
                            case 5702://96_枪_电池SOC，信号编码  5702，电池内剩余电量是整个电池电量的百分比，1%1Bit解析系数：:1  填充值：0  范围：[0,100]eg:传商32   传商实际电量为32%
                                socPercent = value.signalvalue.LastOrDefault();
                                break;
                            case 5710://96_枪_充电电压，信号编码  5710，1V1Bit解析系数：0.1  单位：VEg:传商3950       实际电压395.0V
                                Ah = value.signalvalue.LastOrDefault();
                                break;
                            case 5306://电池容量
                                Performance = value.signalvalue.LastOrDefault();
                                break;
                            case 5711://充电电流
                                capacity = value.signalvalue.LastOrDefault();
                                break;
                        }
                    }
                }
                // Requiring all four values to be non-zero keeps the division by the signal-5306
                // value finite and leaves the result empty until every signal has been reported.
                if (socPercent != 0 && Performance != 0 && Ah != 0 && capacity != 0)
                {
                    // Hours = (signal 5710 × signal 5711 / 1000) × remaining SOC fraction / signal
                    // 5306. Example: 400 and 50 give 20, SOC 50 halves that to 10, and dividing by
                    // 10 gives 1 hour, so TimeS is 3600 and the text reads 1时0分.
                    double TimeH = ((Ah * capacity / 1000) * (100 - socPercent) / 100 / Performance);
                    int TimeS = (int)(TimeH * 60 * 60);
                    ts = new TimeSpan(0, 0, TimeS);
                    // Only the Hours and Minutes components are printed, so seconds are dropped.
                    remainTime = ts.Hours + "时" + ts.Minutes + "分";
                }
            }
            catch (Exception ex)
            {
                TeldaTo.Xian.LogManager.LogEvent.WebAPILoger.Error(string.Format("获取bms出错　ｐａｒａｍ＝{0}，{1}", deviceCode, ex.ToString()));
            }
            return remainTime;
        }

        //获取桩状态信息
        internal int NewGetDeviceStatus(string userToken, string deviceCode)
        {
            // The code may arrive URL-encoded or as a full scanned QR URL, so %2F, %3A and %7C are
            // decoded and only the text after the last slash is kept. A null code becomes empty.
            // Example: x%2FABC%7C01 becomes ABC|01.
            deviceCode = (deviceCode ?? "").Replace("%2F", "/").Replace("%3A", ":").Replace("%7C","|").Split('/').Last();
            // Demo and test QR codes are matched on their first 15 characters and answered as
            // charging before any length validation, so they never reach Redis.
            if (deviceCode.Length >= 15 && deviceCode.Substring(0, 15).Equals(DemoQRCode))
            {
                return (int)EnumGunStatus.充电中;
            }
            else if (deviceCode.Length >= 15 && deviceCode.Substring(0, 15).Equals(TestQRCode))
            {
                return (int)EnumGunStatus.充电中;
            }
            else if (string.IsNullOrEmpty(deviceCode) || deviceCode == "undefined")
            {
                return -1; //Out of range
            }
            else if (deviceCode.Length < 17 || deviceCode.Length > 19 || !deviceCode.Contains("|"))
            {
                // A real device code must be 17 to 19 characters long and contain '|'. Anything
                // else is logged and rejected with -1.
                WebAPILoger.Debug(string.Format("GetDeviceStatus Invalid deviceCode = {0}。", deviceCode));
                return -1;  //Out of range
            }
            // A null realtime result becomes a default GunInfo, so the caller gets that type's
            // default GunStatus instead of an exception.
            GunInfo gunInfo = GetRealDataByDeviceAndSignal(deviceCode, null);
            gunInfo = gunInfo == null ? new GunInfo() : gunInfo;

            return gunInfo.GunStatus;
        }

        /// <summary>
        /// Resolves the device record from DeviceByDeviceCode in Redis database 5, then reads the
        /// connection-confirm and charger-working signals. It returns -99999 when the device is
        /// unknown and 99999 when either signal has no realtime value. Otherwise it returns the
        /// status mapped by GetGunStatusValue.
        /// </summary>
        public int GetGunStatus(string devicecode)
        {
            RedisHelper redisDictionary = new RedisHelper(5, RedisConnectionString);
            cfg_device device = redisDictionary.HashGet<cfg_device>("DeviceByDeviceCode", devicecode);
            GunStatusInfo gunInfo = new GunStatusInfo();
            if (device != null)
            {
                double? ConnectStatus = ChargeLogic.GetRealDataValue(device.deviceid, EnumSignalID.枪_连接确认开关状态);
                if (!ConnectStatus.HasValue)
                    return 99999;

                double? ChargeStatus = ChargeLogic.GetRealDataValue(device.deviceid, EnumSignalID.枪_充电机工作状态);
                if (!ChargeStatus.HasValue)
                    return 99999;

                // Both signal values are doubles and are truncated to int before mapping.
                gunInfo.status_type = ChargeLogic.GetGunStatusValue((int)ConnectStatus.Value, (int)ChargeStatus.Value);
            }
            else
            {
                return -99999;
            }

            return gunInfo.status_type;
        }

        /// <summary>
        /// Maps the connection-confirm switch and the charger working state to a gun status. When
        /// the connector is not confirmed (0), only pause and fault carry through, and every other
        /// state reads as initialising. Once connected, each listed charger state has its own
        /// mapping and any unlisted value is reported as charging. Example: connect 1 with charger
        /// offline gives paused.
        /// </summary>
        public static int GetGunStatusValue(int connectStatus, int chargeStatus)
        {
            if (connectStatus == 0)
            {
                if (chargeStatus == (int)EnumChargeStatus.暂停)
                    return (int)EnumGunStatus.暂停;
                else if (chargeStatus == (int)EnumChargeStatus.故障)
                    return (int)EnumGunStatus.故障;
                else
                    return (int)EnumGunStatus.初始化;
            }
            else
            {
                switch ((EnumChargeStatus)chargeStatus)
                {
                    case EnumChargeStatus.充电: return (int)EnumGunStatus.充电中;
                    case EnumChargeStatus.启动中: return (int)EnumGunStatus.启动中;
                    case EnumChargeStatus.放电: return (int)EnumGunStatus.停止中;
                    // An offline charger on a connected gun is reported as paused, not as a fault.
                    case EnumChargeStatus.离线: return (int)EnumGunStatus.暂停;
                    case EnumChargeStatus.故障: return (int)EnumGunStatus.故障;
                    case EnumChargeStatus.暂停: return (int)EnumGunStatus.暂停;
                    default: return (int)EnumGunStatus.充电中;
                }
            }
        }


        /// <summary>
        /// Reads one realtime signal from the RealDataList hash in Redis database 3, keyed
        /// "deviceid|signalid" with the enum converted to its integer. Null means no value is
        /// stored for that pair.
        /// </summary>
        public static double? GetRealDataValue(string deviceID, EnumSignalID signalID)
        {
            RedisHelper redis = new RedisHelper(3, RedisConnectionString);
            string key = string.Format("{0}|{1}", deviceID, (int)signalID);
            ServiceRealDataInfo srvRealData = redis.HashGet<ServiceRealDataInfo>("RealDataList", key);

            if (srvRealData == null)
                return null;
            return srvRealData.Value;
        }

        /// <summary>
        /// 获取桩状态
        /// </summary>
        /// <param name="userToken">用户登录Token</param>
        /// <param name="deviceCode">桩设备码</param>
        /// <returns> 99:没关注，其他:设备状态</returns>
        internal int GetDeviceStatus(string userToken, string deviceCode)
        {
            // Unlike NewGetDeviceStatus, this method uses the code as given, without URL decoding,
            // and validates it first. Demo and test codes must therefore also be 17 to 19
            // characters and contain '|' to be recognised.
            if (string.IsNullOrEmpty(deviceCode) || deviceCode == "undefined")
            {
                return -1; //Out of range
            }
            else if (deviceCode.Length < 17 || deviceCode.Length > 19 || !deviceCode.Contains("|"))
            {
                WebAPILoger.Debug(string.Format("GetDeviceStatus Invalid deviceCode = {0}。", deviceCode));
                return -1;  //Out of range
            }
            else
            {
                // The follow check comes before the demo shortcut, so a user who has not followed
                // gets 99 even for a demo code.
                int status = GetDeviceStatusByUserToken(userToken);
                if (status == 99)//前台提示未关注 公众号
                {
                    return status;
                }
                else if (deviceCode.Length >= 15 && deviceCode.Substring(0, 15).Equals(DemoQRCode))
                {
                    return (int)EnumGunStatus.充电中;
                }
                else if (deviceCode.Length >= 15 && deviceCode.Substring(0, 15).Equals(TestQRCode))
                {
                    return (int)EnumGunStatus.充电中;
                }
                GunInfo gunInfo = GetRealDataByDeviceAndSignal(deviceCode, null);
                gunInfo = gunInfo == null ? new GunInfo() : gunInfo;
                return gunInfo.GunStatus;
            }
        }

        /// <summary>
        /// Expands a device code into the distinct layer-5 key codes in cfg_devicegroup that start
        /// with it, after normalising temporary and 14-character codes.
        /// </summary>
        public List<String> GunOfDevice(String device)
        {
            List<String> result = new List<String>();

            //首先判断上传上来的设备编码是 WLw 开头的临时设备编码，如果是那么转换成正式的设备编码后用正式编码做后面的处理
            if (device.StartsWith("WLwdss"))
            {
                RedisHelper redis = new RedisHelper(1, RedisConnectionString);
                // Temporary codes are looked up in MapDeviceStation in Redis database 1. An
                // unmapped one is returned on its own without querying the database.
                string realCode = redis.HashGetString("MapDeviceStation", device);
                if (realCode != null)
                {
                    device = realCode;
                }
                else
                {
                    result.Add(device);
                    return result;
                }
            }

            if (device.Length == 14 && !device.Contains("|"))
            {
                // A 14-character code without '|' is split into its first 12 and last 2
                // characters, so ABCDEFGHIJKL01 becomes ABCDEFGHIJKL|01. The split form is kept
                // only if ReverseGunMap in Redis database 12 has an entry for it; otherwise the
                // original code is used.
                string tmpDevice = string.Format("{0}|{1}", device.Substring(0, 12), device.Substring(12, 2));
                RedisHelper redis = new RedisHelper(12, RedisConnectionString);
                string realDeviceCode = redis.HashGetString("ReverseGunMap", tmpDevice);
                if (!string.IsNullOrEmpty(realDeviceCode))
                {
                    device = tmpDevice;
                }
            }

            // The using statement covers the do-while(false), whose body runs exactly once; the
            // connection is disposed when it ends.
            using (IDbConnection conn = WechatUtility.CreateDBConnection())

                do
                {
                    // The prefix match passes the code as a parameter with a trailing %, so a
                    // result can include several gun codes under one pile code.
                    string sql = "SELECT DISTINCT keycode FROM cfg_devicegroup WHERE keycode LIKE @keycode AND layer='5'  ";

                    result = conn.Query<string>(sql, new { keycode = device + "%" }).ToList();

                } while (false);

            return result;
        }

        /// <summary>
        /// Checks whether the device code is in the single list stored under field "1" of
        /// VinDeviceList in Redis database 15.
        /// </summary>
        public bool ISVIN(string device)
        {
            bool result = false;
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            //1.车辆绑定桩的vin列表
            List<string> dicVinVeh = redis.HashGet<List<string>>("VinDeviceList", "1");
            // If the "VinDeviceList" entry is missing, the device is not a VIN device.
            if (dicVinVeh != null && dicVinVeh.Contains(device))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Records a VIN-based start time for a device, taking the VIN from the gun's realtime VIN
        /// signal and the owner from the user token. The record goes into the shared list under
        /// field "1" of VinChargeTime and also under its own VIN field. The openid is then linked
        /// to the VIN in VinAndOpenid. Any exception, including an unparsable startTime or a
        /// missing station entry, is logged and returns false.
        /// </summary>
        public bool PostVinTimeInfo(string deviceCode, string startTime, string usertoken)
        {
            bool result = false;
            try
            {
                VinChargeTime vinCharge = new VinChargeTime();
                RedisHelper redis = new RedisHelper(15);
                string openid = GetOpenIDByUserToken(usertoken);
                string phone = redis.HashGet<string>("UserAndPhone", openid);
                ServiceRealDataInfo vin = GetGunRealState(deviceCode, EnumSignalID.枪_汽车VIN码);
                // GetGunRealState can return null or an object without VIN text; both cases are
                // logged and end here with false.
                if (vin == null || string.IsNullOrEmpty(vin.Meanings))
                {
                    WebAPILoger.Error(string.Format("未获取到Vin号，devocecode={0}，openid={1},phone = {2}", deviceCode, openid, phone));
                    return false;
                }

                // Openid and phone are copied only as a pair. If either is empty, both stay unset
                // on the record.
                if (!string.IsNullOrEmpty(openid) && !string.IsNullOrEmpty(phone))
                {
                    vinCharge.openid = openid;
                    vinCharge.phone = phone;
                }

                vinCharge.StartTime = DateTime.Parse(startTime);
                //车辆的vin码
                vinCharge.vinID = vin.Meanings;

                string stationID = WechatUtility.GetStationId(deviceCode);

                // A missing Station entry makes this line throw, and the catch turns that into
                // false.
                vinCharge.companyID = redis.HashGet<LCO_Station>("Station", stationID).CompanyID;
                vinCharge.deviceCode = deviceCode;
                vinCharge.chargeCommand = false;
                List<VinChargeTime> vinChargeTime = redis.HashGet<List<VinChargeTime>>("VinChargeTime", "1");
                if (vinChargeTime == null)
                {
                    vinChargeTime = new List<VinChargeTime>();
                }
                // Removing any earlier entry for the same device keeps at most one record per
                // device in the shared list.
                vinChargeTime.RemoveAll(p => p.deviceCode == deviceCode);
                vinChargeTime.Add(vinCharge);
                redis.HashSet<List<VinChargeTime>>("VinChargeTime", "1", vinChargeTime);
                // SendedTime becomes yesterday's short date string and VinTermlyStart the time of
                // day of startTime. Both are assigned after the shared list is written and before
                // the per-VIN record is stored.
                vinCharge.SendedTime = DateTime.Now.AddDays(-1).ToShortDateString();
                vinCharge.VinTermlyStart = Convert.ToDateTime(startTime).TimeOfDay;//vin启动时间，
                redis.HashSet<VinChargeTime>("VinChargeTime", vinCharge.vinID, vinCharge);
                // VinAndOpenid lets GetVinTimeInfo and DeleteVinTimeInfo go from a user's openid
                // to the VIN field.
                redis.HashSet<string>("VinAndOpenid", openid, vinCharge.vinID);
                result = true;
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("保存Vin启动信息失败！{0}", ex));
            }
            return result;
        }

        /// <summary>
        /// Follows token → openid → VIN → per-VIN VinChargeTime record and returns its
        /// VinTermlyStart time of day boxed as object. Any missing link returns null.
        /// </summary>
        public object GetVinTimeInfo(string usertoken)
        {
            VinChargeTime vinCharge = new VinChargeTime();
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            string openid = WechatUtility.GetOpenIDByUserToken(usertoken);
            if (string.IsNullOrEmpty(openid))
            {
                return null;
            }
            string vin = redis.HashGetString("VinAndOpenid", openid);
            if (string.IsNullOrEmpty(vin))
            {
                return null;
            }
            vinCharge = redis.HashGet<VinChargeTime>("VinChargeTime", vin);
            if (vinCharge == null)
            {
                return null;
            }
            return vinCharge.VinTermlyStart;
        }

        /// <summary>
        /// Reverses PostVinTimeInfo for a user. Entries carrying the user's openid are dropped from
        /// the shared list, the list is written back, and the per-VIN field named in VinAndOpenid
        /// is deleted. If the shared list is missing, the call throws inside the try and returns
        /// false.
        /// </summary>
        public bool DeleteVinTimeInfo(string userToken)
        {
            bool result = false;
            try
            {
                RedisHelper redis = new RedisHelper(15, RedisConnectionString);
                string openid = WechatUtility.GetOpenIDByUserToken(userToken);
                List<VinChargeTime> vinChargeTime = redis.HashGet<List<VinChargeTime>>("VinChargeTime", "1");
                vinChargeTime.RemoveAll(p => p.openid == openid);
                redis.HashSet<List<VinChargeTime>>("VinChargeTime", "1", vinChargeTime);
                string vinID = redis.HashGetString("VinAndOpenid", openid);
                redis.HashDelete("VinChargeTime", vinID);
                result = true;
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Uses the same two-step lookup as GetGunStatus: the device id from Redis database 5, then
        /// the "deviceid|signalid" entry from RealDataList in database 3. An unknown device yields
        /// a new empty object rather than null, so callers check the contents as well as null.
        /// </summary>
        private ServiceRealDataInfo GetGunRealState(string devicecode, EnumSignalID signalID)
        {
            RedisHelper redisDictionary = new RedisHelper(5, RedisConnectionString);
            cfg_device device = redisDictionary.HashGet<cfg_device>("DeviceByDeviceCode", devicecode);
            ServiceRealDataInfo srvRealData = new ServiceRealDataInfo();
            if (device != null)
            {
                String key = String.Format("{0}|{1}", device.deviceid, (int)signalID);
                RedisHelper redis = new RedisHelper(3, RedisConnectionString);
                srvRealData = redis.HashGet<ServiceRealDataInfo>("RealDataList", key);
            }

            return srvRealData;
        }

        #region 小程序微信支付

        /// <summary>
        /// 微信登陆换取用户Token
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string Login(string code)
        {
            string userToken = string.Empty;
            try
            {
                WxPayData data = new WxPayData();
                data.SetValue("appid", "YOUR_MINI_APP_ID");
                data.SetValue("secret", "YOUR_MINI_APP_SECRET");
                data.SetValue("js_code", code);
                data.SetValue("grant_type", "authorization_code");

                // The mini-program login code is exchanged at WeChat's jscode2session endpoint,
                // with appid, secret, code and grant type sent as query parameters built by
                // WxPayData.ToUrl.
                string url = "https://api.weixin.qq.com/sns/jscode2session?" + data.ToUrl();
                string apiResult = HttpService.Get(url);
                JObject jobj = JObject.Parse(apiResult);

                // A token is issued only when the response carries openid. An error response is
                // logged and the method returns an empty string, which it also does on any
                // exception.
                if (jobj.GetValue("openid") != null)
                {
                    // The token is a new GUID in N format, 32 hex digits with no hyphens.
                    userToken = Guid.NewGuid().ToString("N");
                    string openid = jobj.GetValue("openid").ToString();
                    SaveTokenToRedis(userToken, openid);
                }
                else
                {
                    WebAPILoger.Error("ChargeLogic - Login - apiResult:" + apiResult);
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error("ChargeLogic - Login", ex);
            }
            return userToken;
        }

        /// <summary>
        /// Keeps one live token per openid in Redis database 15: any previous token found in
        /// TokenReverse is removed from Token before both directions are written. UserAndPhone is
        /// set to the openid itself, and NewGetDeviceInfoByUserToken later reads that value as the
        /// phone.
        /// </summary>
        private void SaveTokenToRedis(string userToken, string openid)
        {
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            string oldUserToken = redis.HashGetString("TokenReverse", openid);
            if (!string.IsNullOrEmpty(oldUserToken))
            {
                redis.HashDelete("Token", oldUserToken);
            }
            redis.HashSet<string>("TokenReverse", openid, userToken);
            redis.HashSet<string>("Token", userToken, openid);
            redis.HashSet<string>("UserAndPhone", openid, openid);
        }

        /// <summary>
        /// 微信小程序支付
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string WXMINAPay(WXMINAPayParameter param)
        {
            // The openid from the token is used for the unified order and as the WXPrepayID key
            // for prepay_id. CreateRedisOrder reads that key back to fill PrepayID on the order.
            string openId = GetOpenIDByUserToken(param.userToken);
            WxPayData dataRes = GetUnifiedOrderResult(openId, param);

            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            redis.HashSet<object>("WXPrepayID", openId, dataRes.GetValue("prepay_id"));

            return GetJsApiParameters(dataRes);
        }

        /// <summary>
        /// 微信小程序支付通知
        /// </summary>
        /// <returns></returns>
        public string WXMINAPayNotify()
        {
            // ResultNotify reads and processes the notify body. The payment fields are used only
            // when its reply has return_code SUCCESS.
            ResultNotify resultNotify = new ResultNotify();
            WxPayData data = resultNotify.GetNotifyData();
            WxPayData res = resultNotify.ProcessNotify2(data);

            if (res.GetValue("return_code").ToString() == "SUCCESS")
            {
                string openid = data.GetValue("openid").ToString();
                int total_fee = int.Parse(data.GetValue("total_fee").ToString());
                string nickName = data.GetValue("attach").ToString();

                // device_info is expected to hold the full device code. The part before the first
                // '|' is passed on as the station code.
                string deviceCode = data.GetValue("device_info").ToString();
                string deviceCodeKey = deviceCode.Split('|')[0];

                string transaction_id = data.GetValue("transaction_id").ToString();
                string out_trade_no = data.GetValue("out_trade_no").ToString();
                // time_end is parsed as a number so that CreateRedisOrder can compare it with the
                // stored order's value to spot repeated notifications.
                long time_end = long.Parse(data.GetValue("time_end").ToString());
                if (CreateRedisOrder(openid, total_fee, nickName, deviceCode, deviceCodeKey, transaction_id,
                    out_trade_no, time_end, EnumPaymentType.小程序微信))
                {
                    // The processed reply XML is returned only when the order was handled; every
                    // other path returns an empty string.
                    return res.ToXml();
                }
            }
            return "";
        }

        /// <summary>
        /// Dispatches a refund by payment type. Mini-program WeChat payments go through
        /// WxPayAPI.Refund.Run, with the result serialised to JSON. The Alipay path goes to
        /// ALIRefund, and the remaining type returns an empty string.
        /// </summary>
        public string Refund(WXRefund refundParameter)
        {
            string result = "";
            switch (refundParameter.PaymentType)
            {
                case EnumPaymentType.小程序微信:
                    WxPayData data = WxPayAPI.Refund.Run(
                        refundParameter.Transaction_id,
                        refundParameter.Out_trade_no,
                        refundParameter.Total_fee,
                        refundParameter.Refund_fee);
                    result = data.ToJson();
                    break;
                case EnumPaymentType.银商支付宝:
                    result = ALIRefund(refundParameter);
                    break;
                case EnumPaymentType.威富通微信:
                    break;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Decides what a successful payment does, based on the order stored for the device in
        /// DeviceInfo in Redis database 15. With no stored order, a charge is started. A stored
        /// time_end at or after the new one marks a repeat notification, acknowledged without
        /// action. A newer payment starts a charge unless the order is already charging, in which
        /// case the full amount is refunded. Example: stored 100 and new 100 is a repeat. False
        /// comes only from a failed start.
        /// </summary>
        private bool CreateRedisOrder(string openid, int total_fee, string nickName, string deviceCode, string stationCode, string transaction_id,
           string out_trade_no, long time_end, EnumPaymentType paymentType)
        {
            bool bresult = false;

            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            WXDeviceInfo wxDeviceInfo = redis.HashGet<WXDeviceInfo>("DeviceInfo", deviceCode);

            // Where the prepay id comes from depends on the payment type; it is resolved here so
            // it can be stored on the new order.
            string prepayID = GetTemplateMessageUserID(openid, transaction_id, paymentType, redis);
            WXDeviceInfo newDeviceInfo = CreateCurrentDeviceInfo(openid, total_fee, nickName, deviceCode, stationCode, transaction_id, out_trade_no, time_end, paymentType, prepayID);

            if (wxDeviceInfo == null)
                bresult = ChargeAndSaveOrderInfo(newDeviceInfo, redis);
            else
            {
                if (wxDeviceInfo.Time_end >= newDeviceInfo.Time_end)
                {
                    WebAPILoger.Debug(string.Format("WXMINAPayNotify 再次通知 if(wxDeviceInfo.Time_end >= newDeviceInfo.Time_end), " +
                        "wxDeviceInfo.Time_end={0}, newDeviceInfo.Time_end={1}, nickName={2}，total_fee={3}，transaction_id={4}",
                        wxDeviceInfo.Time_end, newDeviceInfo.Time_end, newDeviceInfo.NickName, newDeviceInfo.Total_fee, newDeviceInfo.Transaction_id));
                    bresult = true;
                }
                else if (wxDeviceInfo.Time_end < time_end)
                {
                    if (wxDeviceInfo.OrderState != EnumWXOrderState.充电中)
                    {
                        bresult = ChargeAndSaveOrderInfo(newDeviceInfo, redis);
                    }
                    else
                    {
                        //已经在充电而再次扣费，退钱
                        WebAPILoger.Info("MINAPayNotify:, 已经充电中的桩，再次被付款，退款");
                        WXRefund refundParameter = new WXRefund();
                        refundParameter.Transaction_id = transaction_id;
                        refundParameter.Out_trade_no = out_trade_no;
                        refundParameter.Total_fee = total_fee;
                        // Refund_fee equals Total_fee, so the whole second payment is returned.
                        // True is returned regardless of the refund result, so the notification
                        // counts as handled.
                        refundParameter.Refund_fee = total_fee;
                        refundParameter.PaymentType = paymentType;

                        //小程序退款
                        string strResult = Refund(refundParameter);
                        WebAPILoger.Info(string.Format("MINAPayNotify:Refund Result = {0}", strResult));
                        bresult = true;
                    }
                }
            }
            return bresult;
        }

        /// <summary>
        /// Picks the id stored as PrepayID: the prepay_id saved by WXMINAPay for mini-program
        /// WeChat, the transaction id for the Alipay path, and an empty string otherwise.
        /// </summary>
        private static string GetTemplateMessageUserID(string openid, string transaction_id, EnumPaymentType paymentType, RedisHelper redis)
        {
            string prepayID = string.Empty;
            switch (paymentType)
            {
                case EnumPaymentType.小程序微信:
                    prepayID = redis.HashGetString("WXPrepayID", openid);
                    break;
                case EnumPaymentType.银商支付宝:
                    prepayID = transaction_id;
                    break;
                case EnumPaymentType.威富通微信:
                    break;
            }
            return prepayID;
        }

        /// <summary>
        /// Builds a new, not-yet-started order with the gun marked as starting. The charge strategy
        /// and service price are looked up by the station id derived from the device code. The
        /// device type comes from DeviceByDeviceCode in Redis database 5, so the device must exist
        /// there.
        /// </summary>
        private WXDeviceInfo CreateCurrentDeviceInfo(string openid, int total_fee, string nickName, string deviceCode, string stationCode, string transaction_id,
           string out_trade_no, long time_end, EnumPaymentType paymentType, string prepayID)
        {
            
            WXDeviceInfo newDeviceInfo = new WXDeviceInfo();
            RedisHelper redisTemp = new RedisHelper(5);
            // The order id is a millisecond timestamp followed by a random number from 100 to 998.
            // Each Random is seeded from a new GUID, so calls close together draw apart.
            string orderId = string.Format("{0}{1}", DateTime.Now.ToString("yyMMddHHmmssfff"), new Random(Guid.NewGuid().GetHashCode()).Next(100, 999));
            string stationID = wxWebAPI.Common.WechatUtility.GetStationId(deviceCode);
            List<WxPayAPI.Models.StrategyInfo> strategy = GetChargeStrategy(stationID);
            double servPrice = GetServicePrice(stationID);
            newDeviceInfo.VIP = 0;
            newDeviceInfo.Openid = openid;
            newDeviceInfo.DeviceType = redisTemp.HashGet<cfg_device>("DeviceByDeviceCode", deviceCode).devicetype;
            newDeviceInfo.StationCode = stationCode;
            newDeviceInfo.DeviceCode = deviceCode;
            newDeviceInfo.NickName = nickName;
            newDeviceInfo.OrderState = EnumWXOrderState.未开始;
            newDeviceInfo.GunState = EnumGunStatus.启动中;

            newDeviceInfo.Total_fee = total_fee;
                // The same tenfold amount is sent as CommonBalance in GetStartChargeApply, so a
                // total_fee of 500 gives 5000.
                newDeviceInfo.RemainingFee = total_fee*10;//默认是total_fee的10倍

            newDeviceInfo.Transaction_id = transaction_id;
            newDeviceInfo.Out_trade_no = out_trade_no;
            newDeviceInfo.OrderID = orderId;

            //小程序端充电金额可变
            newDeviceInfo.ChargeStrategy = strategy;
            // StartTime is stored as a yyyy-MM-dd HH:mm:ss string, which
            // NewGetDeviceInfoByUserToken parses back to compute the charging duration.
            newDeviceInfo.StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            newDeviceInfo.ServiceFee = servPrice;
            newDeviceInfo.Time_end = time_end;
            newDeviceInfo.PaymentType = paymentType;

            newDeviceInfo.Voltage = "";
            newDeviceInfo.Current = "";
            newDeviceInfo.Power = "";
            newDeviceInfo.Duration = "";    
            newDeviceInfo.PrepayID = prepayID;
            newDeviceInfo.ForwardPower = -0.001;
            return newDeviceInfo;
        }

        /// <summary>
        /// Starts the charge and records the order, with a shortcut for the demo code. Demo orders
        /// get a fixed strategy and fixed readings and are saved as already charging, without a
        /// start request. For any other code, the start request is sent first. Only on success is
        /// the order saved and a starting status pushed; on failure nothing is stored.
        /// </summary>
        private bool ChargeAndSaveOrderInfo(WXDeviceInfo newDeviceInfo, RedisHelper redis)
        {
            // The device code must have at least 15 characters for this prefix comparison.
            if (newDeviceInfo != null && newDeviceInfo.DeviceCode.Substring(0, 15).Equals(DemoQRCode))
            {

                List<StrategyInfo> strategys = new List<StrategyInfo>();
                // The demo strategy runs from 00:00:00 to 23:59:59 at a single price, so every
                // start time falls in one valid segment.
                strategys.Add(new StrategyInfo()
                {
                    StartTime = new STimeInfo(0, 0, 0, true),
                    EndTime = new STimeInfo(23, 59, 59, true),
                    Price = 2000,
                    Valid = true
                });

                newDeviceInfo.ChargeStrategy = strategys;
                newDeviceInfo.ServiceFee = 1.0;

                bool bResTest = true;
                if (bResTest)
                {
                    redis.HashSet<string>("OpenID", newDeviceInfo.Openid, newDeviceInfo.DeviceCode);

                    //演示时设置
                    newDeviceInfo.DeviceType = (int)EnumSubDeviceType.直流充电枪;
                    newDeviceInfo.OrderState = EnumWXOrderState.充电中;
                    newDeviceInfo.GunState = EnumGunStatus.充电中;

                    newDeviceInfo.Voltage = "888";
                    newDeviceInfo.Current = "88";
                    newDeviceInfo.Power = "8888";
                    newDeviceInfo.Duration = "0小时8分钟";
                    newDeviceInfo.SOC = 88;
                    newDeviceInfo.PowerConsumption = 8.0;

                    SaveOrderInfo(newDeviceInfo, redis);
                    return true;
                }
            }

            bool bresult = Charge(newDeviceInfo);

            if (bresult)
            {
                WebAPILoger.Debug(string.Format("PayNotify startChargeResult=真,deviceCode={0},nickName={1},total_fee={2},transaction_id={3},out_trade_no={4},OrderID={5}",
                    newDeviceInfo.DeviceCode, newDeviceInfo.NickName, newDeviceInfo.Total_fee, newDeviceInfo.Transaction_id,
                    newDeviceInfo.Out_trade_no, newDeviceInfo.OrderID));

                SaveOrderInfo(newDeviceInfo, redis);
                SendGunStatusMessage(newDeviceInfo.DeviceCode, EnumGunStatus.启动中);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 推送枪状态
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="gunStatus"></param>
        private void SendGunStatusMessage(string deviceCode, EnumGunStatus gunStatus)
        {
            // The part after the first '|' must be an integer. Above 180 the gun counts as DC,
            // otherwise as AC, so ...|181 is DC and ...|180 is AC. The message
            // "deviceCode|status|type" is appended to the right of the GunStatus list in Redis
            // database 3.
            EnumSubDeviceType enumSubDeviceType = int.Parse(deviceCode.Split('|')[1]) > 180 ? EnumSubDeviceType.直流充电枪 : EnumSubDeviceType.交流充电枪;

            RedisHelper redis = new RedisHelper(3, RedisConnectionString);
            string msg = string.Format("{0}|{1}|{2}", deviceCode, (int)gunStatus, (int)enumSubDeviceType);
            redis.ListRightPush<string>("GunStatus", msg);
        }

        /// <summary>
        /// 保存充电桩订单
        /// </summary>
        /// <param name="newDeviceInfo">订单信息</param>
        /// <param name="redis">redis操作</param>
        /// <returns>是否成功</returns>
        private bool SaveOrderInfo(WXDeviceInfo newDeviceInfo, RedisHelper redis)
        {
            // Makes three writes in Redis database 15. OpenID maps the user to this device,
            // DeviceInfo replaces any earlier order for the device, and ChargingDevice appends the
            // device to the user's list. The append does not check for an existing entry, so
            // readers de-duplicate the list.
            redis.HashSet<string>("OpenID", newDeviceInfo.Openid, newDeviceInfo.DeviceCode);

            List<string> chargingDevice = redis.HashGet<List<string>>("ChargingDevice", newDeviceInfo.Openid);
            if (chargingDevice == null)
            {
                chargingDevice = new List<string>();
            }
            chargingDevice.Add(newDeviceInfo.DeviceCode);
            redis.HashSet<WXDeviceInfo>("DeviceInfo", newDeviceInfo.DeviceCode, newDeviceInfo);
            redis.HashSet<List<string>>("ChargingDevice", newDeviceInfo.Openid, chargingDevice);

            return true;
        }

        /// <summary>
        /// 充电桩开始充电
        /// </summary>
        /// <param name="newDeviceInfo">订单信息</param>
        /// <returns>是否成功</returns>
        private bool Charge(WXDeviceInfo newDeviceInfo)
        {
            // The charge counts as started exactly when StartCharge accepts the application built
            // from the order.
            ChargeApplyInfo chargeApplyInfo = GetStartChargeApply(newDeviceInfo);
            return StartCharge(chargeApplyInfo);
        }

        /// <summary>
        /// 开始充电申请
        /// </summary>
        /// <param name="newDeviceInfo">订单信息</param>
        /// <returns>充电申请</returns>
        private ChargeApplyInfo GetStartChargeApply(WXDeviceInfo newDeviceInfo)
        {
            // The order id serves as both MarkID and OrderID.
            ChargeApplyInfo data = new ChargeApplyInfo();
            data.MarkID = newDeviceInfo.OrderID;
            data.StationCode = newDeviceInfo.StationCode;
            data.DeviceCode = newDeviceInfo.DeviceCode;
            data.ControlID = (int)EnumControlID.启动;
            data.UserID = newDeviceInfo.Openid;
            data.UserName = newDeviceInfo.NickName;
            data.OrderID = newDeviceInfo.OrderID;
            data.ChargeType = 1; //充电金额
            data.Value = 0;
            data.ValueDes = "";
            data.Arrearage = 0;
            // CommonBalance is ten times the paid fee, matching RemainingFee on the order.
            data.CommonBalance = newDeviceInfo.Total_fee * 10;

            data.ChargeList = newDeviceInfo.ChargeStrategy;
            // ChargeStrategy must be set because its count is read here. Discharge is always sent
            // as an empty list with count 0.
            data.ChargeCount = newDeviceInfo.ChargeStrategy.Count;
            data.DischargeList = new List<StrategyInfo>();
            data.DischargeCount = data.DischargeList.Count;

            return data;
        }

        /// <summary>
        /// 根据用户Token登录信息获取openid
        /// </summary>
        /// <param name="userToken"></param>
        /// <returns></returns>
        public string GetOpenIDByUserToken(string userToken)
        {
            // A null or empty token returns an empty string without a Redis call. Otherwise the
            // openid comes from the Token hash written by SaveTokenToRedis.
            if (string.IsNullOrEmpty(userToken))
            {
                return "";
            }
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            string openid = redis.HashGetString("Token", userToken);
            return openid;
        }

        /// <summary>  
        /// 根据Token获取订单信息
        /// </summary>
        /// <param name="userToken"></param>
        /// <returns></returns>      
        private List<WXDeviceInfo> NewGetDeviceInfoByUserToken(string userToken)
        {
            if (string.IsNullOrEmpty(userToken))
            {
                return new List<WXDeviceInfo>();
            }
            List<WXDeviceInfo> res = new List<WXDeviceInfo>();
            List<string> openids = new List<string>();
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            List<string> deviceCodeList = new List<string>();
            string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(userToken);
            // The phone comes from UserAndPhone for this openid, and an 11-character openid is
            // itself treated as the phone.
            string phone = redis.HashGetString("UserAndPhone", openid);
            if (openid.Length == 11)
            {
                phone = openid;
            }
            if (!string.IsNullOrEmpty(phone))
            {
                // All openids registered under that phone in lco_wxcustomer are gathered, so
                // orders from any of the user's accounts are found.
                using (IDbConnection conn = wxWebAPI.Common.WechatUtility.CreateDBConnection())
                {
                    string sql = "SELECT openid FROM lco_wxcustomer WHERE phone = @phone";
                    openids = conn.Query<string>(sql, new { phone = phone }).ToList();
                }
            }
            openids.Add(openid);
            openids.Distinct();
            // Each gathered openid's ChargingDevice list is merged. The merged list is
            // de-duplicated below, because SaveOrderInfo can append the same device more than
            // once.
            foreach (var item in openids)
            {
                List<string> deviceCode = redis.HashGet<List<string>>("ChargingDevice", item);
                if (deviceCode != null)
                {
                    deviceCodeList.AddRange(deviceCode);
                }
            }
            if (deviceCodeList.Count < 0)
            {
                return null;
            }
            deviceCodeList = deviceCodeList.Distinct().ToList();
            foreach (var item in deviceCodeList)
            {
                WXDeviceInfo wxdeviceInfo = redis.HashGet<WXDeviceInfo>("DeviceInfo", item);
                // An order is kept when its Openid is in the gathered set. It is also kept when
                // that Openid has at least 28 characters, contains '|', and its second
                // '|'-separated part is in the set; all other orders are skipped.
                if (!openids.Contains(wxdeviceInfo.Openid))
                {
                    if (!string.IsNullOrEmpty(wxdeviceInfo.Openid) && wxdeviceInfo.Openid.Length >= 28 && wxdeviceInfo.Openid.Split('|').Length > 1 && openids.Contains(wxdeviceInfo.Openid.Split('|')[1]))
                    {
                    }
                    else
                    {
                        continue;
                    }
                }
                // Dashes in StartTime are replaced by slashes before parsing. Whole days are
                // counted as hours in the duration, so 1 day 2 hours 5 minutes gives 26时5分.
                TimeSpan chargeTime = DateTime.Now - DateTime.Parse(wxdeviceInfo.StartTime.Replace('-', '/'));
                DateTime startTime = DateTime.Parse(wxdeviceInfo.StartTime.Replace('-', '/'));
                // Gun state is refreshed from live signals. When GetGunStatus returns 99999 for a
                // missing signal, the stored state is kept.
                int currenstatus = GetGunStatus(wxdeviceInfo.DeviceCode);
                if (currenstatus != 99999)
                {
                    wxdeviceInfo.GunState = (EnumGunStatus)currenstatus;
                }
                
                string time;
                time = (chargeTime.Days * 24 + chargeTime.Hours).ToString() + "时" + chargeTime.Minutes.ToString() + "分";
                wxdeviceInfo.Duration = time;
                res.Add(wxdeviceInfo);
            }
            return res;
        }
    }
}
