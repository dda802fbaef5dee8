/*
 * Handles the payment and station-lookup side of charging. It places WeChat Pay unified orders for
 * the mini-program (JSAPI) and app (APP) flows, builds the signed parameters a client needs to
 * start payment, and hands a confirmed payment notification to SaveRechargeRecord. Redis hashes
 * map user tokens to openIDs, openIDs to devices, and station codes to station records, gun-state
 * summaries and a GEO set of positions; the database adds favourites, ratings, contact phone and
 * last order time. WXAPPPay must run before its notification arrives, because WXAPPPayNotify reads
 * back the "loginid|nickname" attach string it writes. Station queries load a station from Redis,
 * reset its gun counts, refill counts and fees with fresh values, then mark favourites and the app
 * enum.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Linq.Expressions;
using Common;
using TeldaTo.Xian.LogManager;
using RedisHelp;
using WxPayAPI.Models;
using wxWebAPI.Common;
using wxWebAPI.Models;
using LitJson;

namespace WxPayAPI
{
    /// <summary>
    /// 充电业务逻辑
    /// </summary>
    public partial class ChargeLogic
    {
        /// <summary>
        /// 查询用户的设备
        /// </summary>
        /// <param name="userToken">用户token</param> 
        private WXDeviceInfo GetDeviceInfoByUserToken(string userToken)
        {
            #region  参数判断

            // An empty token returns null before any Redis read, the same result as an unknown
            // token.
            if (string.IsNullOrEmpty(userToken))
            {
                return null;
            }

            #endregion

            WXDeviceInfo deviceInfo = null;

            RedisHelper helper = new RedisHelper(15, RedisConnectionString);

            // This is the first of two lookups: the Token hash maps a user token to an openID, and
            // the OpenID hash then maps that openID to a device code. A miss at either step yields
            // null.
            string openID = helper.HashGetString("Token", userToken);
            if (string.IsNullOrEmpty(openID))
            {
                return null;
            }

            string deviceCode = helper.HashGetString("OpenID", openID);
            if (string.IsNullOrEmpty(deviceCode))
            {
                return null;
            }
            deviceInfo = helper.HashGet<WXDeviceInfo>("DeviceInfo", deviceCode);
            // The device record must still name the same openID. If the device now belongs to
            // another user while the OpenID entry still points at it, the caller gets null rather
            // than someone else's device.
            if ((deviceInfo == null) || (deviceInfo.Openid != openID))
            {
                return null;
            }
            return deviceInfo;
        }

        /// <summary>
        /// 查询设备
        /// </summary>
        /// <param name="deviceCode"></param>
        private WXDeviceInfo GetDeviceInfo(string deviceCode)
        {
            WXDeviceInfo deviceInfo = null;

            RedisHelper helper = new RedisHelper(15, RedisConnectionString);

            // An empty code returns null without a Redis read.
            if (string.IsNullOrEmpty(deviceCode))
            {
                return null;
            }

            deviceInfo = helper.HashGet<WXDeviceInfo>("DeviceInfo", deviceCode);
            if (deviceInfo == null)
            {
                return null;
            }

            return deviceInfo;
        }


        /// <summary>
        /// 统一下单
        /// </summary>
        /// <param name="openID">CX实际是userID</param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private WxPayData GetUnifiedOrderResult(string openID, WXMINAPayParameter parameter)
        {
            // 统一下单
            WxPayData inputObj = new WxPayData();
            // The nickname goes into attach, which WeChat Pay returns unchanged in the payment
            // notification.
            inputObj.SetValue("device_info", parameter.deviceCode);
            // A null or empty WXBody falls back to the fixed description.
            inputObj.SetValue("body", string.IsNullOrEmpty(ChargeLogic.WXBody) ? "示例能源-充电费用" : ChargeLogic.WXBody);//商品描述
            inputObj.SetValue("attach", parameter.nickName);

            // A new merchant order number is made on every call, so a retried call places a
            // separate order.
            inputObj.SetValue("out_trade_no", WxPayApi.GenerateOutTradeNo());//商户订单号
            // The fee is passed through unchanged; WeChat Pay reads total_fee as an integer count
            // of fen.
            inputObj.SetValue("total_fee", parameter.fee);//总金额
            inputObj.SetValue("time_start", DateTime.Now.ToString("yyyyMMddHHmmss"));//交易起始时间
            // The order is open for ten minutes from local server time. For example, an order
            // started at 14:05:00 expires at 14:15:00.
            inputObj.SetValue("time_expire", DateTime.Now.AddMinutes(10).ToString("yyyyMMddHHmmss"));            //交易结束时间
            inputObj.SetValue("goods_tag", "test");//商品标记           
            inputObj.SetValue("trade_type", "JSAPI");//交易类型
            // JSAPI orders need the payer's openid, so this value must be set for the call to
            // succeed.
            inputObj.SetValue("openid", openID);//用户标识


            LogEvent.WebAPILoger.Debug(string.Format("GetUnifiedOrderResult 统一下单.openid={0}", openID));
            WxPayData result = WxPayApi.UnifiedOrder(inputObj, 6);
            // A reply that lacks appid or prepay_id, or has an empty prepay_id, is logged and
            // thrown as WxPayException. Callers therefore only ever receive a result they can
            // sign.
            if (!result.IsSet("appid") || !result.IsSet("prepay_id") || result.GetValue("prepay_id").ToString() == "")
            {
                LogEvent.WebAPILoger.Error(string.Format("GetUnifiedOrderResult - UnifiedOrder response error! result = {0}", result.ToPrintStr()));

                throw new WxPayException("UnifiedOrder response error!");
            }

            return result;
        }

        /// <summary>
        /// 生成小程序调支付的参数
        /// </summary>
        /// <param name="unifiedOrderResult"></param>
        /// <returns></returns>
        private string GetJsApiParameters(WxPayData unifiedOrderResult)
        {
            // The camel-case keys are the mini-program payment fields. paySign is added last so
            // that MakeSign covers the other five fields but not itself.
            WxPayData data = new WxPayData();
            data.SetValue("appId", unifiedOrderResult.GetValue("appid"));
            data.SetValue("timeStamp", WxPayApi.GenerateTimeStamp());
            data.SetValue("nonceStr", WxPayApi.GenerateNonceStr());
            // The prepay id is wrapped as "prepay_id=<id>", for example "prepay_id=wx123".
            data.SetValue("package", "prepay_id=" + unifiedOrderResult.GetValue("prepay_id"));
            data.SetValue("signType", "MD5");
            data.SetValue("paySign", data.MakeSign());

            return data.ToJson();
        }
        

        /// <summary>
        /// 获得调用App的支付参数
        /// </summary>
        /// <param name="param">支付参数</param>
        /// <returns></returns>
        public WXAppPayReq WXAPPPay(WXMINAPayParameter param)
        {

            // An unknown token returns null and places no order.
            APP_User user = GetAPPUser(param.userToken);
            if (user == null)
            {
                return null;
            }

            // The attach string joins login id and nickname with '|', for example "u01|Amy". The
            // notify handler splits it back in the same order.
            string attach = user.loginid + "|" + user.nickname;
            WxPayData data = GetAPPUnifiedOrderResult(attach, param);

            RedisHelper helper = new RedisHelper(15, RedisConnectionString);
            // The prepay id is stored under the attach string, so a newer order by the same user
            // overwrites the older entry.
            helper.HashSet("WXPrepayID", attach, data.GetValue("prepay_id"));

            return GetAPPPayReq(data);
        }

        /// <summary>
        /// 统一下单
        /// </summary>
        /// <param name="attach"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private WxPayData GetAPPUnifiedOrderResult(string attach, WXMINAPayParameter parameter)
        {


            // 统一下单
            WxPayData inputObj = new WxPayData();

            //应用id
            inputObj.SetValue("appid", "YOUR_WECHAT_APP_ID");
            //商户号
            inputObj.SetValue("mch_id", "YOUR_MCH_ID");//微信支付分配的商户号
            //设备号
            inputObj.SetValue("device_info", parameter.code);//微信支付分配的终端设备号，

            // This uses the same description fallback as the mini-program order.
            inputObj.SetValue("body", string.IsNullOrEmpty(ChargeLogic.WXBody) ? "示例能源-充电费用" : ChargeLogic.WXBody);//商品描述
            inputObj.SetValue("attach", attach);


            inputObj.SetValue("out_trade_no", WxPayApi.GenerateOutTradeNo());//商户订单号
            inputObj.SetValue("total_fee", parameter.fee);//总金额
            // APP orders carry the client's IP address, taken from the caller's parameter.
            inputObj.SetValue("spbill_create_ip", parameter.spbillCreateIp);//用户端实际ip

            inputObj.SetValue("time_start", DateTime.Now.ToString("yyyyMMddHHmmss"));//交易起始时间
            // The order is open for ten minutes, matching the JSAPI order window.
            inputObj.SetValue("time_expire", DateTime.Now.AddMinutes(10).ToString("yyyyMMddHHmmss"));//交易结束时间
            inputObj.SetValue("goods_tag", "test");//商品标记

            //交易类型
            inputObj.SetValue("trade_type", "APP");

            WxPayData result = WxPayApi.UnifiedOrder(inputObj, 1, 6);

            // The reply check matches the JSAPI path: missing or empty ids are logged and thrown
            // as WxPayException.
            if (!result.IsSet("appid") || !result.IsSet("prepay_id") || result.GetValue("prepay_id").ToString() == "")
            {
                LogEvent.WebAPILoger.Error(string.Format("GetAPPUnifiedOrderResult - UnifiedOrder response error! result = {0}", result.ToPrintStr()));
                throw new WxPayException("UnifiedOrder response error!");
            }
            return result;
        }

        /// <summary>
        /// 调用App支付请求
        /// </summary>
        /// <param name="unifiedOrderResult"></param>
        /// <returns></returns>
        private WXAppPayReq GetAPPPayReq(WxPayData unifiedOrderResult)
        {
            // The nonce and timestamp are generated once and used both in the signed data and in
            // the returned request. The values the client sends back then match what was signed.
            string nonceStr = WxPayApi.GenerateNonceStr();
            string timeStamp = WxPayApi.GenerateTimeStamp();

            WxPayData data = new WxPayData();
            // The lowercase keys are the signed field names of the app payment request, while
            // WXAppPayReq carries the same values under client field names. Any value that differs
            // between the two breaks signature checking.
            data.SetValue("appid", unifiedOrderResult.GetValue("appid"));
            //微信支付分配的商户号
            data.SetValue("partnerid", "YOUR_MCH_ID");
            //微信返回的支付交易会话ID
            data.SetValue("prepayid", unifiedOrderResult.GetValue("prepay_id"));
            //暂填写固定值Sign=WXPay
            data.SetValue("package", "Sign=WXPay");
            //随机字符串
            data.SetValue("noncestr", nonceStr);
            //时间戳
            data.SetValue("timestamp", timeStamp);
            //签名
            WXAppPayReq appReq = new WXAppPayReq();
            appReq.appId = unifiedOrderResult.GetValue("appid").ToString();
            appReq.partnerId = "YOUR_MCH_ID";
            appReq.prepayId = unifiedOrderResult.GetValue("prepay_id").ToString();
            appReq.packageValue = "Sign=WXPay";
            appReq.nonceStr = nonceStr;
            appReq.timeStamp = timeStamp;
            // The signature is computed over the six fields set above using the API key, after
            // every field is in place.
            appReq.sign = data.MakeSign_APP("YOUR_API_KEY");
            // Logs the full request, including the signature, at debug level.
            Log.Debug("PayReq", appReq.toString());
            return appReq;
        }

        /// <summary>
        /// 支付回调函数
        /// </summary>
        /// <returns></returns>
        public string WXAPPPayNotify()
        {
            // The notification is read and checked with the API key. ProcessNotify's return_code
            // then decides whether the payment is credited.
            ResultNotify resultNotify = new ResultNotify();
            WxPayData notifyData = resultNotify.GetNotifyData("YOUR_API_KEY");
            WxPayData orderCheckResult = resultNotify.ProcessNotify(notifyData, "YOUR_API_KEY");
            Log.Debug("orderCheckResult", orderCheckResult.ToXml());
            // Only a SUCCESS result is credited; every other outcome falls through to an empty
            // reply.
            if (orderCheckResult.GetValue("return_code").ToString() == "SUCCESS")
            {
                string attach = notifyData.GetValue("attach").ToString();

                // Part 0 is the login id written by WXAPPPay, and part 1 is the nickname. Split
                // throws IndexOutOfRange if attach has no '|'.
                string loginID = attach.Split('|')[0];  //充值用户
                string nickName = attach.Split('|')[1];  //用户昵称

                // The payer's openid is passed as two separate arguments to SaveRechargeRecord.
                string userID = notifyData.GetValue("openid").ToString();   //付款人

                // total_fee arrives as a string of fen and is parsed to int; a non-numeric value
                // throws.
                int totalFee = Int32.Parse(notifyData.GetValue("total_fee").ToString());
                string transactionID = notifyData.GetValue("transaction_id").ToString();
                string outTradeNumber = notifyData.GetValue("out_trade_no").ToString();
                // time_end is parsed strictly as yyyyMMddHHmmss, then re-rendered with the default
                // ToString. The stored text therefore follows the server culture's date format.
                string timeEnd = DateTime.ParseExact(notifyData.GetValue("time_end").ToString(), "yyyyMMddHHmmss", null).ToString();
                // The success XML is returned only when the record is saved. A failed save returns
                // an empty string, so the notification goes unacknowledged.
                if (SaveRechargeRecord(loginID, nickName, userID, userID, totalFee, transactionID, outTradeNumber, timeEnd, EnumPaymentType.小程序微信))
                {
                    return orderCheckResult.ToXml();
                }
            }
            return "";


        }

        #region 查找附近的电站

        /// <summary>
        /// 查看所有电站
        /// </summary>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <returns></returns>
        internal IEnumerable<LCO_Station> GetStation(string userToken, double longitude, double latitude)
        {
            RedisHelper helper = new RedisHelper(15, RedisConnectionString);

            // Returns every value in the Station hash as stored, with no distance filtering and no
            // fee or gun-count refresh.
            List<LCO_Station> stationList = helper.HashValues<LCO_Station>("Station");
            return stationList;
        }

        internal IEnumerable<LCO_Station> GetStationDetail(string stationCode, string usertoken = null)
        {
            if (string.IsNullOrEmpty(stationCode))
            {
                return null;
            }
            // The result list holds at most one station.
            List<LCO_Station> list = new List<LCO_Station>();
            RedisHelper helper = new RedisHelper(15, RedisConnectionString);
            LCO_Station dataobj = helper.HashGet<LCO_Station>("Station", stationCode);
            if (dataobj == null)
            {
                return null;
            }

            #region 获取充电站的图片
            // Images come from the jpg files under stationImages/{StationId}. This needs
            // HttpContext.Current, so it only works inside a web request.
            if (Directory.Exists(HttpContext.Current.Server.MapPath(string.Format("~/stationImages/{0}/", dataobj.StationId))))
            {
                string[] paths = Directory.GetFiles(HttpContext.Current.Server.MapPath(string.Format("~/stationImages/{0}/", dataobj.StationId)), "*.jpg");
                dataobj.Images = new List<string>();
                for (int i = 0; i < paths.Count(); i++)
                {
                    // Each absolute path is made relative to the site root with forward slashes.
                    // For example, with base C:\site\, C:\site\stationImages\S1\a.jpg becomes
                    // stationImages/S1/a.jpg.
                    dataobj.Images.Add(paths[i].Replace(AppDomain.CurrentDomain.BaseDirectory, "").Replace("\\", "/"));
                }
            }
            #endregion
            // All six counts are zeroed first, so a gun type missing from the gun-state record
            // reports 0 instead of a value cached in the station record.
            dataobj.ACQuickCount = dataobj.ACQuickIdleCount = dataobj.ACSlowIdleCount = dataobj.ACSlowCount = dataobj.DCIdleCount = dataobj.DCCount = 0;
            StationGunState gunNum = helper.HashGet<StationGunState>("GunStateByStation", stationCode);
            if (gunNum != null && gunNum.gunState != null)
            {
                foreach (var gun in gunNum.gunState)
                {
                    // GunType selects which count pair to fill. Unknown types are ignored, and a
                    // repeated type overwrites the earlier entry.
                    switch (gun.GunType)
                    {
                        case "直流":
                            dataobj.DCCount = gun.GunNum;
                            dataobj.DCIdleCount = gun.idleGun;
                            break;
                        case "单相交流":
                            dataobj.ACSlowCount = gun.GunNum;
                            dataobj.ACSlowIdleCount = gun.idleGun;
                            break;
                        case "三相交流":
                            dataobj.ACQuickCount = gun.GunNum;
                            dataobj.ACQuickIdleCount = gun.idleGun;
                            break;
                    }
                }
            }
            // Today's fee lists are built first, and the current fees are derived from those
            // lists. ServiceFee and CurrentServiceFee end up with the same value.
            dataobj.TodayElectricFeeList = GetTodayElectricityFee(dataobj.StationId, DateTime.Now);
            dataobj.TodayServiceFeeList = GetTodayServiceFeelist(dataobj.StationId, DateTime.Now);
            dataobj.CurrentElectricFee = GetCurrentElectricityFee(dataobj.TodayElectricFeeList);
            dataobj.CurrentServiceFee = GetCurrentServiceFee(dataobj.TodayServiceFeeList);
            dataobj.ChargeStrategy = GetChargeStrategy(dataobj.StationId, DateTime.Now);
            dataobj.ServiceFee = GetCurrentServiceFee(dataobj.TodayServiceFeeList);
            list.Add(dataobj);

            #region 判断有没有收藏

            List<string> stationidlist = new List<string>(); //收藏的id
            try
            {
                // Database errors are logged and swallowed. The station is still returned, but
                // Phone and Score may stay unset and no favourite is marked.
                using (IDbConnection dbconn = WechatUtility.CreateDBConnection())
                {
                    string openId = string.Empty;
                    // Favourites are looked up only when a token is supplied and it resolves to an
                    // openID.
                    if (!string.IsNullOrEmpty(usertoken))
                    {
                        openId = helper.HashGetString("Token", usertoken);
                    }
                    if (!string.IsNullOrEmpty(openId))
                    {
                        var sqltest = "select station_id from lco_collect where user_id=@userId and station_id is not null AND station_id !=''";
                        stationidlist = dbconn.Query<string>(sqltest, new { userId = openId }).ToList();
                    }
                    // Ratings with a null rate count as 5, and a station with no matching rows
                    // scores 5. Dividing by 1.0 keeps the average from being an integer. For
                    // example, rates 4, null and 3 give (4+5+3)/3 = 4.0.
                    string sqlscore = "SELECT isnull(avg(isnull(rate,5)/1.0),5) FROM lco_faults WHERE stationid = @stationId AND Auditing = 0 and iscompany = 0  AND state = 0 AND isexist = 0";
                    string sqlphone = "SELECT phone FROM lco_manufacturer WHERE cardInfo = @companyId";
                    // Takes the first phone on file for the station's company, or null if there is
                    // none.
                    dataobj.Phone = dbconn.Query<string>(sqlphone, new { companyId = dataobj.CompanyID }).FirstOrDefault();
                    dataobj.Score = dbconn.Query<double>(sqlscore, new { stationId = dataobj.StationId }).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                LogEvent.WebAPILoger.Error(string.Format("GetStationDetail数据库查询出错。stationcode={0},usertoken={1}.", stationCode, usertoken), e);
            }
            if (stationidlist != null && stationidlist.Contains(dataobj.StationId))
            {
                dataobj.IsCollect = 1;
            }
            #endregion

            //获取小马数据
            List<string> MApp = new List<string>();
            // The app enum depends on membership in the xiaoma entry of the StationOfApp hash. A
            // missing list counts as not a member.
            MApp = helper.HashGet<List<string>>("StationOfApp", "xiaoma");
            if (MApp != null && MApp.Contains(stationCode))
            {
                dataobj.app = EnumAppName.小马;
            }
            else
            {
                dataobj.app = EnumAppName.领充;
            }
            dataobj.payChannel = EnumPayChannel.微信;
            return list;
        }

        //获取充电站。根据二维码的深度
        internal IEnumerable<LCO_Station> GetStationDetailByCode(string code, string usertoken)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }
            string stationid = "";
            RedisHelper helper = new RedisHelper(15, RedisConnectionString);
            // A code that is already a key in the Station hash is used as the station id. Any
            // other code is resolved as a device code. If that resolution yields null or empty,
            // GetStationDetail returns null.
            if (helper.HashExists("Station", code))
            {
                stationid = code;
            }
            else
            {
                stationid = WechatUtility.GetStationIDByDeviceCode(code);
            }
            return GetStationDetail(stationid, usertoken);
        }

        /// <summary>
        /// 添加经纬度
        /// </summary>
        /// <param name="stationID"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <returns></returns>
        internal bool GeoAdd(string stationID, double longitude, double latitude)
        {
            RedisHelper helper = new RedisHelper(15, RedisConnectionString);
            // Stores the station's position in the GEO key under its station id, which is the key
            // later radius searches return.
            return helper.GeoAdd("GEO", stationID, longitude, latitude);
        }

        /// <summary>
        /// 删除添加的经纬度
        /// </summary>
        /// <param name="stationID"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <returns></returns>
        internal bool GeoRemove(string stationID, double longitude, double latitude)
        {
            RedisHelper helper = new RedisHelper(15, RedisConnectionString);
            // Removal uses only the station id; the coordinates play no part.
            return helper.GeoRemove("GEO", stationID);
        }

        /// <summary>
        /// 获取附近的充电站
        /// </summary>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        internal Dictionary<string, GeoPosition> GetNearStationSummary(double longitude, double latitude, double radius)
        {
             
            RedisHelper helper = new RedisHelper(15, RedisConnectionString);
            // The radius is in kilometres. The count of -1 means no result limit, results are
            // sorted nearest first, and each entry carries its distance.
            return helper.GeoRadius("GEO", longitude, latitude, radius, GeoUnit.Kilometers, -1, StackExchange.Redis.Order.Ascending, GeoRadiusOptions.WithDistance);
        }

        /// <summary>
        /// 获取附近的充电站
        /// </summary>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <returns></returns>
        internal IEnumerable<LCO_Station> GetNearStation(double longitude, double latitude, double radius)
        {
            List<LCO_Station> stationList = new List<LCO_Station>();
            RedisHelper helper = new RedisHelper(15, RedisConnectionString);

            Dictionary<string, GeoPosition> array = GetNearStationSummary(longitude, latitude, radius);           
            // A station present in the GEO set but missing from the Station hash is skipped.
            foreach (KeyValuePair<string, GeoPosition> item in array)
            {
                LCO_Station station = helper.HashGet<LCO_Station>("Station", item.Key);
                if (station != null)
                {
                    station.TodayElectricFeeList = GetTodayElectricityFee(station.StationId, DateTime.Now);
                    station.TodayServiceFeeList = GetTodayServiceFeelist(station.StationId, DateTime.Now);
                    station.CurrentElectricFee = GetCurrentElectricityFee(station.TodayElectricFeeList);
                    station.CurrentServiceFee = GetCurrentServiceFee(station.TodayServiceFeeList);
                    // ServiceFee and CurrentServiceFee receive the same value, as in
                    // GetStationDetail.
                    station.ServiceFee = GetCurrentServiceFee(station.TodayServiceFeeList);
                    stationList.Add(station);
                }
            }

            return stationList;
        }

        /// <summary>
        /// 附近的充电站 
        /// </summary>
        /// <param name="longitude">经度</param>
        /// <param name="latitude">纬度</param>
        /// <param name="radius">半径(km)</param> 
        /// <returns></returns>
        internal IEnumerable<LCO_Station> GetNearStation(string appname, string usertoken, double longitude, double latitude, double radius, int stationType, int chargeGunType, bool? isParkingFree, bool? isWorking, string companyID, EnumChargeStandardType chargeStandardType, EnumAuxiliaryPowerType auxiliaryPowerType, EnumStationOrderBy orderby = EnumStationOrderBy.距离最近)
        {
            List<LCO_Station> stationList = new List<LCO_Station>();
            string openId = null;
            RedisHelper helper = new RedisHelper(15, RedisConnectionString);

            if (usertoken != null)
            {
                // A null token leaves openId null, which skips the favourites step below.
                openId = helper.HashGetString("Token", usertoken);
            }

            var valueTable = GetNearStationSummary(longitude, latitude, radius);
            List<string> stationidlist = new List<string>();

            List<string> MApp = helper.HashGet<List<string>>("StationOfApp", "xiaoma");
            // One connection serves the whole loop and the favourites query, so it stays open
            // until every station has been processed.
            using (IDbConnection dbconn = WechatUtility.CreateDBConnection())
            {
                foreach (KeyValuePair<string, GeoPosition> item in valueTable)
                {
                    LCO_Station obj = helper.HashGet<LCO_Station>("Station", item.Key);
                    if (obj == null)
                    {
                        continue;
                    }
                    // These two station ids are left out of every result.
                    if (obj.StationId == "6101130013" || obj.StationId == "6101130015")
                    {
                        continue;
                    }
                    // This reads the newest end time among the station's orders. With no orders,
                    // FirstOrDefault gives default(DateTime), which is then passed to
                    // WechatUtility.format.
                    DateTime endtime = dbconn.Query<DateTime>("SELECT top 1 endtime FROM histroy_order_cost WHERE stationid = @stationId ORDER BY endtime desc", new { stationId = obj.StationId }).FirstOrDefault();
                    obj.LastSuccessTime = WechatUtility.format(endtime);

                    // Unlike GetStationDetail, this query lets AVG skip null rates, and it scores
                    // 5 only when no rate exists. For example, rates 4, null and 3 give 3.5 here
                    // but 4.0 there.
                    string sqlscores = "SELECT isnull(avg(rate/1.00),5) FROM lco_faults WHERE stationid = @stationId AND Auditing = 0 and iscompany = 0  AND state = 0 AND isexist = 0";
                    obj.Score = dbconn.Query<double>(sqlscores, new { stationId = obj.StationId }).FirstOrDefault();

                
                    #region 获取充电站的图片

                    // GetStationImage returns null when there are no images, in which case Images
                    // keeps its Redis value.
                    string[] paths = GetStationImage(obj.StationId);
                    if (paths != null)
                    {
                        obj.Images = new List<string>();
                        for (int i = 0; i < paths.Count(); i++)
                        {
                            obj.Images.Add(paths[i].Replace(AppDomain.CurrentDomain.BaseDirectory, "").Replace("\\", "/"));
                        }
                    }
                    #endregion
                    StationGunState gunNum = helper.HashGet<StationGunState>("GunStateByStation", obj.StationId);
                    // The counts are zeroed for the same reason as in GetStationDetail: gun types
                    // absent from the gun-state record must read 0.
                    obj.ACQuickCount = obj.ACQuickIdleCount = obj.ACSlowIdleCount = obj.ACSlowCount = obj.DCIdleCount = obj.DCCount = 0;

                    if (gunNum != null && gunNum.gunState != null)
                    {
                        foreach (var gun in gunNum.gunState)
                        {
                            if (gun.GunType == "直流")
                            {
                                obj.DCCount = gun.GunNum;
                                obj.DCIdleCount = gun.idleGun;
                            }
                            else if (gun.GunType == "单相交流")
                            {
                                obj.ACSlowCount = gun.GunNum;
                                obj.ACSlowIdleCount = gun.idleGun;
                            }
                            else if (gun.GunType == "三相交流")
                            {
                                obj.ACQuickCount = gun.GunNum;
                                obj.ACQuickIdleCount = gun.idleGun;
                            }
                        }
                    }

                    // The filters run after the database queries, image loading and gun counts, so
                    // a station that is filtered out has already cost those reads.
                    if (!string.IsNullOrEmpty(companyID) && (obj.CompanyID != companyID))
                    {
                        continue;
                    }
                    // stationType and chargeGunType are bit masks, where 0 disables the filter.
                    // For example, stationType 3 keeps a station whose type is 1 or 2 and drops
                    // one whose type is 4.
                    if ((stationType > 0) && ((stationType & obj.Stationtype) == 0))
                    {
                        continue;
                    }
                    if ((chargeGunType > 0) && ((chargeGunType & obj.ChargeGunType) == 0))
                    {
                        continue;
                    }
                    // isParkingFree true keeps stations with an empty ParkingFee, and false keeps
                    // those with a non-empty one.
                    if (isParkingFree != null && ((bool)isParkingFree) != string.IsNullOrEmpty(obj.ParkingFee))
                    {
                        continue;
                    }

                    // StartTime and EndTime are parsed as times on today's date. A value
                    // DateTime.Parse cannot read throws out of the method.
                    if (isWorking != null)
                    {
                        //获取站点的工作时间
                        DateTime st = DateTime.Parse(obj.StartTime);
                        DateTime et = DateTime.Parse(obj.EndTime);
                        if ((bool)isWorking)
                        {
                            //查询开启服务的时间段
                            if (DateTime.Now < st || DateTime.Now > et)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            //查询24小时服务的D1电站
                            if (DateTime.Parse("00:00") != st || DateTime.Parse("23:59") != et)
                            {
                                continue;
                            }
                        }
                    }

                    // A station marked 两者都有 matches any request, and a request for 两者都有 matches
                    // any station. Otherwise the two values must be equal. The auxiliary power
                    // filter below follows the same rule.
                    if ((obj.ChargeStandardType != EnumChargeStandardType.两者都有) && ((chargeStandardType != EnumChargeStandardType.两者都有) && (chargeStandardType != obj.ChargeStandardType)))
                    {
                        continue;
                    }
                    if ((obj.AuxiliaryPowerType != EnumAuxiliaryPowerType.两者都有) && ((auxiliaryPowerType != EnumAuxiliaryPowerType.两者都有) && (auxiliaryPowerType != obj.AuxiliaryPowerType)))
                    {
                        continue;
                    }
                    
                    // Any exception while computing fees drops the station silently from the
                    // result.
                    try
                    {
                        obj.TodayElectricFeeList = GetTodayElectricityFee(obj.StationId, DateTime.Now);
                        obj.TodayServiceFeeList = GetTodayServiceFeelist(obj.StationId, DateTime.Now);
                        obj.CurrentElectricFee = GetCurrentElectricityFee(obj.TodayElectricFeeList);
                        obj.CurrentServiceFee = GetCurrentServiceFee(obj.TodayServiceFeeList);
                        obj.ServiceFee = GetCurrentServiceFee(obj.TodayServiceFeeList);
                        obj.ChargeStrategy = GetChargeStrategy(obj.StationId, DateTime.Now);
                    }
                   catch(Exception)
                    {
                        continue;
                    }
                    //获取小马数据
                    if (MApp != null && MApp.Contains(obj.StationId))
                    {
                        obj.app = EnumAppName.小马;
                    }
                    else
                    {
                        obj.app = EnumAppName.领充;
                    }  
                    stationList.Add(obj);
                }
                #region 判断有没有收藏 先根据手机查询后查userid

                // Favourites are collected across every customer openid that shares the user's
                // phone number, so favourites saved under another openid with that phone also
                // count.
                if (!string.IsNullOrEmpty(openId))
                {
                    //先根据userid获得电话号 再根据电话获得openid 再查收藏 如果没有则
                    string phone = helper.HashGetString("UserAndPhone", openId);  //根据openId获取
                    // An 11-character openId is taken to be the phone number itself, replacing the
                    // UserAndPhone lookup.
                    if (openId.Length == 11)  //如果是手机号则直接使用
                    {
                        phone = openId;
                    }
                    try
                    {
                        List<string> ids = new List<string>();
                        string sqlstr = "SELECT openid FROM lco_wxcustomer WHERE phone = @phone";
                        ids = dbconn.Query<string>(sqlstr, new { phone }).ToList();
                        string sqltest = "select distinct station_id from lco_collect where user_id in (SELECT openid FROM lco_wxcustomer WHERE phone = @phone)and station_id is not null AND station_id !=''";
                        // When no customer has that phone, the query falls back to the openId's
                        // own favourites.
                        if (!ids.Any())
                        {
                            sqltest = "select distinct station_id from lco_collect where user_id =@openId and station_id is not null AND station_id !=''";
                        }
                        // Both parameters are passed, and each SQL text uses only the one it
                        // names.
                        stationidlist = dbconn.Query<string>(sqltest, new { phone, openId }).ToList();
                    }
                    catch(Exception e)
                    {
                        // On error the favourites list stays empty, so no station is marked.
                        LogEvent.WebAPILoger.Error("查询收藏的错误！", e);
                    }
                    
                    stationList.ForEach(p =>
                    {
                        if (stationidlist.Contains(p.StationId))
                        {
                            p.IsCollect = 1;
                        }
                    });
                }
                #endregion

            }
            switch (orderby)
            {
                // Distance order keeps the order in which the summary dictionary enumerated the
                // stations.
                case EnumStationOrderBy.距离最近:
                    break;
                case EnumStationOrderBy.评分最高:
                    //按照用户评分进行排序
                    stationList = stationList.OrderByDescending(p => p.Score).ToList();
                    break;
                case EnumStationOrderBy.空闲优先:
                    // Stations are sorted by total idle guns across all three types; for example,
                    // 2 DC, 1 fast AC and 0 slow AC idle gives 3. OrderByDescending is stable, so
                    // ties keep their previous order.
                    stationList = stationList.OrderByDescending(p => p.DCIdleCount + p.ACQuickIdleCount + p.ACSlowIdleCount).ToList();
                    break;
                default:
                    break;
            }
            return stationList;
        }
        #endregion
    }

    
}
