/*
 * Backs a charging mini-program that takes payment through WeChat Pay as a service provider. It
 * logs users in by trading a login code for an openid and a random token, places unified orders
 * for charging sessions and member-card top-ups, and handles the payment notifications. A charging
 * notification becomes a database order row plus a WXDeviceInfo session record in Redis. Charging
 * then starts either by posting to the control API or, for connectors listed in ReverseGunMap,
 * through an encrypted and signed operator-to-operator protocol. Failed starts and repeat payments
 * on a busy connector go to refund. Reverse-protocol calls must run GetOperatorData first, because
 * it fills the shared operator fields that the request builders read.
 */
using Common;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RedisHelp;
using static TeldaTo.Xian.LogManager.LogEvent;
using wxWebAPI.Common;
using WxPayAPI.Models;
using wxWebAPI.Models.cardapplet;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using wxWebAPI.business;
using wxWebAPI.Models;
using wxWebAPI.Models.UMS;

namespace WxPayAPI
{
    /// <summary>
    /// Holds no per-instance state: every method works through Redis hashes, the database and the
    /// three static operator and endpoint fields below, so any instance can be created per request
    /// and discarded.
    /// </summary>
    public class PayLogic
    {
        public const string DemoQRCode = "888888888888888";

        /// <summary>
        /// Shared helper built with selector 12; within this class it is read only by the
        /// teldOperator initializer below, while methods open their own helpers per call.
        /// </summary>
        private static RedisHelper redis = new RedisHelper(12);

        //每个请求线程各有其制造商运营商，并发的请求不会互相覆盖
        [ThreadStatic]
        public static OperatorData manuOperator = null;

        /// <summary>
        /// Loaded once, when the type is first used, from the ReverseOperator hash under the
        /// ZDYLOperatorID setting. GetOperatorData later assigns it whatever that same lookup
        /// returns, through its out parameter, so it holds the last value read by any thread.
        /// CreateRedisOrderFuwushang and GetEquipAuth read its OperatorID as an order or sequence
        /// prefix without refreshing it first.
        /// </summary>
        public static OperatorData teldOperator = redis.HashGet<OperatorData>("ReverseOperator", ConfigurationManager.AppSettings["ZDYLOperatorID"]);
        /// <summary>
        /// Base address of the control service; StartCharge appends "StartCharge" directly, so the
        /// configured value must already end with the path separator.
        /// </summary>
        public static string ControlAPI = ConfigurationManager.AppSettings["controlAPI"];
        /// <summary>
        /// Connection string passed to each RedisHelper built with selector 15; the helpers built
        /// with other selectors take no connection string here.
        /// </summary>
        public static readonly string RedisConnectionString = ConfigurationManager.ConnectionStrings["RedisExchangeHosts"].ConnectionString;

        /// <summary>
        /// Trades a mini-program login code for an openid and returns a new 32-character token
        /// mapped to it, or an empty string when the reply has no openid or anything throws. Errors
        /// are logged, never rethrown, so callers must treat an empty result as a failed login.
        /// </summary>
        public string Login(LoginInfo loginInfo)
        {
            string result = string.Empty;

            try
            {
                RedisHelper redisOrder = new RedisHelper(15, RedisConnectionString);
                // Default credentials, kept when no company entry supplies usable ones and the app
                // name matches neither special name.
                string appid = "YOUR_MINA_APPID_1";
                string appsecret = "YOUR_MINA_APPSECRET_1";
                // CompanyID takes priority over appName. When CompanyID is set, the SubMCH entry
                // replaces the defaults only if both MINA_APPID and MINA_APPSECRET are non-empty,
                // and appName is then not consulted at all, even if the entry is missing.
                if (!string.IsNullOrEmpty(loginInfo.CompanyID))
                {
                    WXSubMCHInfo wxSubMCHInfo = redisOrder.HashGet<WXSubMCHInfo>("SubMCH", loginInfo.CompanyID);
                    if (wxSubMCHInfo != null && !string.IsNullOrEmpty(wxSubMCHInfo.MINA_APPID) && !string.IsNullOrEmpty(wxSubMCHInfo.MINA_APPSECRET))
                    {
                        appid = wxSubMCHInfo.MINA_APPID;
                        appsecret = wxSubMCHInfo.MINA_APPSECRET;
                    }
                }
                else if (!string.IsNullOrEmpty(loginInfo.appName) && loginInfo.appName.ToUpper() == "RUIZHIYI")
                {
                    appid = "YOUR_MINA_APPID_2";
                    appsecret = "YOUR_MINA_APPSECRET_2";
                }
                else if (!string.IsNullOrEmpty(loginInfo.appName) && loginInfo.appName.ToUpper() == "ZDYL")
                {
                    appid = "YOUR_MINA_APPID_3";
                    appsecret = "YOUR_MINA_APPSECRET_3";
                }
                // WxPayData serves here only to build the query string through ToUrl; the request
                // is a plain GET and is not signed.
                WxPayData data = new WxPayData();
                data.SetValue("appid", appid);
                data.SetValue("secret", appsecret);
                data.SetValue("js_code", loginInfo.Code);
                data.SetValue("grant_type", "authorization_code");

                //请求URL
                var url = "https://api.weixin.qq.com/sns/jscode2session?" + data.ToUrl();

                string apiResult = HttpService.Get(url);

                JObject jo = JObject.Parse(apiResult);
                // A reply without openid, such as an error object, leaves result empty and logs
                // the raw reply so the cause can be read later.
                if (jo.GetValue("openid") != null)
                {
                    // Token is a GUID in "N" format: 32 hex digits without hyphens. It means
                    // nothing by itself and resolves to a user only through the Token hash.
                    result = Guid.NewGuid().ToString("N");
                    string openid = jo.GetValue("openid").ToString();
                    SaveTokenToRedis(result, openid);

                    // The token is already stored and assigned at this point. If session_key is
                    // absent, the resulting exception is caught below and the token is still
                    // returned without a saved session key.
                    string session_key = jo.GetValue("session_key").ToString();
                    SaveSessionKeyToRedis(openid, session_key);
                }
                else
                {
                    WebAPILoger.Error("PayLogic - Login - apiResult:" + apiResult);
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error("PayLogic - Login", ex);
            }

            return result;
        }

        /// <summary>
        /// Keeps one live token per openid through two hashes: TokenReverse maps openid to token,
        /// and Token maps token to openid. The previous token is deleted from Token before the new
        /// pair is written, so after two logins only the second GUID still resolves to the user.
        /// </summary>
        private void SaveTokenToRedis(string userToken, string openid)
        {
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            string oldToken = redis.HashGetString("TokenReverse", openid);
            if (!string.IsNullOrEmpty(oldToken))
            {
                redis.HashDelete("Token", oldToken);
            }
            redis.HashSet<string>("TokenReverse", openid, userToken);
            redis.HashSet<string>("Token", userToken, openid);

            WebAPILoger.Info(string.Format("usertoken存入redis time = {0} ,openid={1}", DateTime.Now, openid));
        }


        /// <summary>
        /// SessionKey is keyed by openid and overwritten on every login, so only the most recent
        /// session key is kept for each user.
        /// </summary>
        private void SaveSessionKeyToRedis(string openid, string sessionKey)
        {
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            redis.HashSet<string>("SessionKey", openid, sessionKey);

        }

        /// <summary>
        /// Does not call the refund API. It decides whether to left-push the request onto the
        /// WXRefund list, checking first with RefundQuery whether this payment was already
        /// refunded. It always returns an empty string, so callers learn nothing from the result.
        /// Exceptions from RefundQuery, such as an empty CompanyID, propagate to the caller.
        /// </summary>
        public string RefundFuwushang(WXRefund refundParameter)
        {
            RedisHelper redisOrder = new RedisHelper(15, RedisConnectionString);

            // Company 900000000 skips the status query and is queued at once.
            if (refundParameter.CompanyID == "900000000")
            {
                redisOrder.ListLeftPush<WXRefund>("WXRefund", refundParameter);
                return "";
            }

            //先查询，在退款
            string queryres = RefundQuery(refundParameter).ToJson();
            string queryRefund = new Regex(@"\\u([0-9A-F]{4})", RegexOptions.IgnoreCase | RegexOptions.Compiled).Replace(queryres, x => string.Empty + Convert.ToChar(Convert.ToUInt16(x.Result("$1"), 16)));

            WebAPILoger.Info(string.Format("HandleWXRefundResult apiresult = {0},refundparameter = {1}", queryRefund, refundParameter));

            if (queryres != null)
            {
                // The JSON text is deserialized and then parsed again into a JObject, so the flat
                // keys of the query reply, such as refund_status_0 and refund_count, can be looked
                // up by name.
                var joOrderResult = JObject.Parse(JsonConvert.DeserializeObject(queryres).ToString());

                //判断订单不存在时也要退款。
                if (joOrderResult.Property("err_code") != null && joOrderResult.GetValue("err_code").ToString().ToUpper() == "REFUNDNOTEXIST")
                {
                    WebAPILoger.Info(string.Format("refundparameter = {0}", refundParameter));
                    redisOrder.ListLeftPush<WXRefund>("WXRefund", refundParameter);
                    return "";
                }
                else if (joOrderResult.GetValue("return_code").ToString().ToUpper() == "SUCCESS" && joOrderResult.GetValue("result_code").ToString().ToUpper() == "SUCCESS")
                {
                    //已经退款成功的，这次就不再退款了
                    if (joOrderResult.GetValue("refund_status_0").ToString().ToUpper() == "SUCCESS" || (int)joOrderResult.GetValue("refund_count") >= 1)
                    {
                        WebAPILoger.Info(string.Format("此订单已经发生过退款。refundParameter.ToString={0}", refundParameter.ToString()));
                        return "";
                    }
                    else
                    {
                        redisOrder.ListLeftPush<WXRefund>("WXRefund", refundParameter);
                    }

                }
                else
                {
                    // Any other reply, such as a failed query, is logged as an error and dropped
                    // without queuing, so that payment is not refunded on this call.
                    WebAPILoger.Error(string.Format("此订单查询退款记录失败。refundParameter.ToString={0}", refundParameter.ToString()));
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Runs a refund at once, only for 小程序微信, and returns the WeChat reply as JSON. Every other
        /// payment type, listed or not, returns an empty string and refunds nothing.
        /// </summary>
        public string Refund(WXRefund refundParameter)
        {
            string returndata = "";
            RedisHelper redisOrder = new RedisHelper(15, RedisConnectionString);
            switch (refundParameter.PaymentType)
            {
                case EnumPaymentType.小程序微信:
                    WXPayData result = RefundRunFuwushang(refundParameter);
                    returndata = result.ToJson();
                    break;
                case EnumPaymentType.银商支付宝:
                    break;
                case EnumPaymentType.威富通微信:
                    break;
            }
            return returndata;
        }


        /// <summary>
        /// 查询退款
        /// </summary>
        /// <param name="refundParameter"></param>
        /// <returns></returns>
        public WXPayData RefundQuery(WXRefund refundParameter)
        {
            // The signing key and the appid and mch_id pair both follow appname. Exactly "ZDYL",
            // case-sensitive here, selects the first set and any other value the second. The same
            // key is needed again to read the reply.
            string key = "YOUR_SP_API_KEY_2";
            if (refundParameter.appname == "ZDYL")
            {
                key = "YOUR_SP_API_KEY_1";
            }

            // Unlike the refund and unified-order calls, which use fixed addresses, the query
            // endpoint comes from the WXRefundQueryURL setting.
            string url = ConfigurationManager.AppSettings["WXRefundQueryURL"];

            // Timeout value handed to HttpService.Post; its unit is set by that helper.
            int timeOut = 6;
            // Throws for an empty CompanyID. It can also return null when the SubMCH entry is
            // missing, and then the sub_appid line below throws.
            WXSubMCHInfo wxSubMCHInfo = GetSubAPPIDandMCHID(refundParameter.CompanyID);

            WXPayData data = new WXPayData();
            // transaction_id is sent when known, otherwise out_trade_no, so exactly one payment
            // identifier goes into the query.
            if (!string.IsNullOrEmpty(refundParameter.Transaction_id))
            {
                data.SetValue("transaction_id", refundParameter.Transaction_id);
            }
            else
            {
                data.SetValue("out_trade_no", refundParameter.Out_trade_no);
            }
           
            if (refundParameter.appname == "ZDYL")
            {
                data.SetValue("appid", "YOUR_SP_APPID_1"); //公众账号ID
                data.SetValue("mch_id", "YOUR_SP_MCHID_1"); //商户号 
            }
            else
            {
                data.SetValue("appid", "YOUR_SP_APPID_2"); //公众账号ID
                data.SetValue("mch_id", "YOUR_SP_MCHID_2"); //商户号   
            }
       
            data.SetValue("sub_appid", wxSubMCHInfo.MINA_APPID); //公众账号ID
            data.SetValue("sub_mch_id", wxSubMCHInfo.MCHID);//商户号
            data.SetValue("nonce_str", GenerateNonceStr()); //随机字符串
            // sign is computed after every other field is in place so that all of them are
            // covered. Adding a field after this line leaves it unsigned.
            data.SetValue("sign", data.MakeSign(key));

            string xml = data.ToXml();

            NotificationLoger.Info(string.Format("Refundquery - Refundquery request : {0}", xml));

            // The false argument here contrasts with true in RefundRunFuwushang, whose comment
            // states the refund endpoint needs a certificate. No app name is passed.
            string rsxml = HttpService.Post(xml, url, false, timeOut, null);

            NotificationLoger.Info(string.Format("Refundquery - Refundquery response : {0}", rsxml));

            WXPayData result = new WXPayData();
            // The reply is parsed with the same key used for signing the request, which keeps the
            // two appname branches consistent.
            result.FromXml(rsxml, key);

            NotificationLoger.Info(string.Format("Refundquery - Refundquery process complete, result : {0}", result.ToXml()));

            return result;
        }

        //退款
        private WXPayData RefundRunFuwushang(WXRefund refundParameter)
        {
            // Calls the refund endpoint directly, with no prior status check; RefundFuwushang's
            // queue is the checked path. Returns the parsed reply rather than a success flag, and
            // Refund turns it into JSON.
            NotificationLoger.Info("Refund is processing...");

            string url = "https://api.mch.weixin.qq.com/secapi/pay/refund";


            //本接口需要证书
            int timeOut = 6;
            WXSubMCHInfo wxSubMCHInfo = GetSubAPPIDandMCHID(refundParameter.CompanyID);
            WXPayData data = new WXPayData();
            if (!string.IsNullOrEmpty(refundParameter.Transaction_id))
            {
                data.SetValue("transaction_id", refundParameter.Transaction_id);
            }
            else
            {
                data.SetValue("out_trade_no", refundParameter.Out_trade_no);
            }
            // Both amounts are taken from the caller unchanged. The call sites in this class set
            // them equal, so those refunds cover the whole payment.
            data.SetValue("total_fee", refundParameter.Total_fee); //订单金额
            data.SetValue("refund_fee", refundParameter.Refund_fee); //退款金额
            // Manual refunds get a fresh GUID refund number, so each manual run is a separate
            // refund. Automatic ones use out_trade_no plus "1" (for example "ABC" becomes "ABC1"),
            // so repeats of the same automatic refund share one refund number.
            if (refundParameter.RefundType == EnumRefundType.人工操作)
            {
                data.SetValue("out_refund_no", Guid.NewGuid().ToString("N"));//退款单号
            }
            else
            {
                data.SetValue("out_refund_no", refundParameter.Out_trade_no + "1");//退款单号
            }
            data.SetValue("refund_desc", "费用剩余");
            data.SetValue("sub_appid", wxSubMCHInfo.MINA_APPID); //公众账号ID
            data.SetValue("sub_mch_id", wxSubMCHInfo.MCHID);//商户号
            data.SetValue("nonce_str", GenerateNonceStr()); //随机字符串

            // Here appname is compared case-insensitively. Each branch sets its own appid, mch_id
            // and op_user_id before signing with its key, and the reply below is read with the
            // matching key.
            if (!string.IsNullOrEmpty(refundParameter.appname) && refundParameter.appname.ToUpper() == "ZDYL")
            {
                data.SetValue("appid", "YOUR_MINA_APPID_3"); //公众账号ID
                data.SetValue("mch_id", "YOUR_SP_MCHID_1");
                data.SetValue("op_user_id", "YOUR_SP_MCHID_1");
                data.SetValue("sign", data.MakeSign("YOUR_SP_API_KEY_1"));
            }
            else
            {
                data.SetValue("appid", "YOUR_SP_APPID_2"); //公众账号ID
                data.SetValue("mch_id", "YOUR_SP_MCHID_2");//商户号  
                data.SetValue("op_user_id", "YOUR_SP_MCHID_2");
                data.SetValue("sign", data.MakeSign("YOUR_SP_API_KEY_2"));
            }

            string xml = data.ToXml();

            NotificationLoger.Info(string.Format("RefundRunFuwushang - Refund request : {0}", xml));

            // true selects the certificate variant of HttpService.Post; appname is passed through
            // to it.
            string rsxml = HttpService.Post(xml, url, true, timeOut, refundParameter.appname);

            NotificationLoger.Info(string.Format("RefundRunFuwushang - Refund response : {0}", rsxml));

            WXPayData result = new WXPayData();
            if (!string.IsNullOrEmpty(refundParameter.appname) && refundParameter.appname.ToUpper() == "ZDYL")
            {
                result.FromXml(rsxml, "YOUR_SP_API_KEY_1");
            }
            else
            {
                result.FromXml(rsxml, "YOUR_SP_API_KEY_2");
            }

            NotificationLoger.Info(string.Format("RefundRunFuwushang - Refund process complete, result : {0}", result.ToXml()));

            return result;
        }
        public bool HandleWXRefundResult(string transaction_id, int refundFee, string apiResult)
        {
            bool result = false;
            var joOrderResult = JObject.Parse(JsonConvert.DeserializeObject(apiResult).ToString());

            if (joOrderResult.GetValue("return_code").ToString().ToUpper() == "SUCCESS" && joOrderResult.GetValue("result_code").ToString().ToUpper() == "SUCCESS")
            {
                UpdateWXOrderRefundFee(transaction_id, refundFee);
                result = true;
                NotificationLoger.Info("退款成功!!");
            }
            else
            {
                NotificationLoger.Info("退款失败!!");
                string errorMessage = new Regex(@"\\u([0-9A-F]{4})", RegexOptions.IgnoreCase | RegexOptions.Compiled).Replace(joOrderResult.GetValue("return_msg").ToString(), x => string.Empty + Convert.ToChar(Convert.ToUInt16(x.Result("$1"), 16)));
                NotificationLoger.Error(string.Format("退款return_code失败 Error={0}",errorMessage));
            }
            return result;
        }

        /// <summary>
        /// Overwrites refundfee rather than adding to it, so a second refund for the same payment
        /// replaces the first amount. A row count other than 1 (no row, or several sharing the
        /// transaction_id) is only logged.
        /// </summary>
        private void UpdateWXOrderRefundFee(string transaction_id,int refundfee)
        {
            string sql = "UPDATE lco_wxorder SET refundfee = @refundfee WHERE transaction_id = @transaction_id";
            DynamicParameters p = new DynamicParameters();
            p.Add("@transaction_id", transaction_id, null, null, null, null, null);
            p.Add("@refundfee", refundfee, null, null, null, null, null);
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                int affectedRowNum = conn.Execute(sql, p);

                if (affectedRowNum != 1)
                {
                    NotificationLoger.Error(string.Format("UpdateWXOrderRefundFee可能插入失败。affectedRowNum={0},transaction_id={1},RefundFee={2}。", affectedRowNum, transaction_id, refundfee));
                }

            }
        }

        /// <summary>
        /// Builds a JSAPI pay request for a charging session. It resolves the user from the token,
        /// stores the phone and nickname, normalizes the device code, finds the station's
        /// sub-merchant, checks the caller's mini-program against it, places the unified order,
        /// stores the prepay_id and returns the signed parameters as JSON. A plain message or an
        /// empty string is returned instead of JSON on a missing sub-merchant or an app mismatch.
        /// An unknown token and a rejected order throw.
        /// </summary>
        public string NewWXMINAPayFuwushang(WXMINAPayParameter param)
        {
           
            // Filtering comes first so that the '|' check and the split below work on the filtered
            // code.
            param.deviceCode = wxWebAPI.Common.WechatUtility.ShenSiFilter(param.deviceCode);
            
            string openID = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(param.userToken);
            if (string.IsNullOrEmpty(openID))
            {
                throw new ArgumentException(string.Format("param.userToken={0},此token获取不到openid", param.userToken));
            }

            if (!string.IsNullOrEmpty(param.phone))
            {
                // SaveUserAndPhone gets the fixed text "nickName" as its third argument, not the
                // user's name.
                new UserLogic().SaveUserAndPhone(openID, param.phone, "nickName");
            }

            // The real nickname is stored under IDNickName. Only then is param.nickName replaced
            // with the fixed text, so nothing after this point carries the user's name.
            SaveIDandNickName(openID, param.nickName);
            param.nickName = "nickName";


            // A code without '|' is split before its last two characters: "1234567801" becomes
            // "12345678|01". A code shorter than two characters makes Substring throw.
            if (!param.deviceCode.Contains("|"))
            {
                param.deviceCode = string.Format("{0}|{1}", param.deviceCode.Substring(0, param.deviceCode.Length - 2), param.deviceCode.Substring(param.deviceCode.Length - 2, 2));
            }

            // The code must resolve to a station, since its CompanyID is read without a check.
            // That company id selects the sub-merchant and also goes into attach.
            LCO_Station lco_Station = wxWebAPI.Common.WechatUtility.GetStation(param.deviceCode);
            WXSubMCHInfo wxSubMCHInfo = GetSubAPPIDandMCHID(lco_Station.CompanyID);

            if (wxSubMCHInfo == null || string.IsNullOrEmpty(wxSubMCHInfo.MCHID))
            {
                return "子商户信息不存在";
            }

            // When the station's mini-program differs from the caller's APPID, two known APPIDs
            // are accepted by rewriting the in-memory sub-merchant's id and secret; the Redis
            // entry is not written back. This makes the returned appId match the caller's app. An
            // "APP" caller passes unchanged, and every other caller gets an empty string.
            if (wxSubMCHInfo.MINA_APPID != param.APPID)
            {
                if (param.APPID == "YOUR_MINA_APPID_1")
                {
                    wxSubMCHInfo.MINA_APPSECRET = "YOUR_MINA_APPSECRET_1";
                    wxSubMCHInfo.MINA_APPID = "YOUR_MINA_APPID_1";
                }
                else if (param.APPID == "YOUR_MINA_APPID_3")
                {
                    wxSubMCHInfo.MINA_APPSECRET = "YOUR_MINA_APPSECRET_3";
                    wxSubMCHInfo.MINA_APPID = "YOUR_MINA_APPID_3";
                }
                else
                {
                    if (param.AppName != "APP")
                    {
                        WebAPILoger.Error(string.Format("此设备不属于此程序对应设备！param={0}", param.ToString()));
                        return "";
                    }

                }
            }


            // Throws WxPayException when no prepay_id comes back, so the next line always has a
            // non-empty value.
            WXPayData res = GetUnifiedOrderResultFuwushang(openID, param, wxSubMCHInfo, lco_Station.CompanyID);


            // One prepay_id is kept per openid. A later order by the same user replaces it, and
            // GetTemplateMessageUserID reads whatever is stored when the payment notification
            // arrives.
            SavePrepayID(openID, res.GetValue("prepay_id").ToString());

            // The paySign key follows param.AppName being exactly "ZDYL"; any other value,
            // including "RUIZHIYI", signs with the second key.
            return GetJsApiParametersFuwushang(res, wxSubMCHInfo, param.AppName);
        }

        /// <summary>
        /// Shorter variant of NewWXMINAPayFuwushang. The device code is used exactly as given, no
        /// phone is saved, and the sub-merchant is used as returned, with no APPID comparison. The
        /// code must already be in the form that GetStation and the notification handler expect.
        /// </summary>
        public string WXMINAPayFuwushang(WXMINAPayParameter param)
        {
            string openID = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(param.userToken);
          
            if (string.IsNullOrEmpty(openID))
            {
                throw new ArgumentException(string.Format("param.userToken={0},此token获取不到openid", param.userToken));
            }

            SaveIDandNickName(openID, param.nickName);
            param.nickName = "nickName";

            LCO_Station lco_Station = wxWebAPI.Common.WechatUtility.GetStation(param.deviceCode);
            WXSubMCHInfo wxSubMCHInfo = GetSubAPPIDandMCHID(lco_Station.CompanyID);
            WXPayData res = GetUnifiedOrderResultFuwushang(openID, param, wxSubMCHInfo, lco_Station.CompanyID);


            SavePrepayID(openID, res.GetValue("prepay_id").ToString());

            return GetJsApiParametersFuwushang(res, wxSubMCHInfo, param.AppName);
        }
        /// <summary>
        /// Failures are logged and swallowed so the pay request still succeeds. The notification
        /// for this order then finds an older prepay_id or none at all.
        /// </summary>
        private void SavePrepayID(string openID, string prepay_id)
        {
            try
            {
                RedisHelper redis = new RedisHelper(15, RedisConnectionString);
                redis.HashSet<string>("WXPrepayID", openID, prepay_id);
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("SavePrepayID ,openID={0},prepay_id={1}。", openID, prepay_id), ex);
            }
        }

        /// <summary>
        /// One IDNickName entry per openid, overwritten each time. Errors are logged and not
        /// rethrown, and the returned flag is ignored.
        /// </summary>
        public void SaveIDandNickName(string openID, string nickName)
        {
            try
            {
                RedisHelper redis = new RedisHelper(15, RedisConnectionString);
                bool result = redis.HashSet<string>("IDNickName", openID, nickName);
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("SaveIDandNickName ,openID={0},nickName={1}。", openID, nickName), ex);
            }
        }

        /// <summary>
        /// Places a WeChat Pay service-provider unified order and returns the parsed reply. The
        /// appid, mch_id, signing key, notify URL and attach format all switch together on AppName:
        /// ZDYL or RUIZHIYI (case-insensitive) against everything else. The key used to read the
        /// reply must be the one used to sign.
        /// </summary>
        private WXPayData GetUnifiedOrderResultFuwushang(string openID, WXMINAPayParameter parameter, WXSubMCHInfo wxSubMCHInfo, string companyID)
        {
            string url = "https://api.mch.weixin.qq.com/pay/unifiedorder"; //订单提交地址

            int timeOut = 6;
            // Starts as the second key and is switched inside the ZDYL or RUIZHIYI branch, so
            // FromXml below reads the reply with the key that signed the request.
            string key = "YOUR_SP_API_KEY_2";

            WXPayData data = new WXPayData();
            // The full device code, such as "12345678|01", travels in device_info; the
            // notification handler reads it back and splits it on '|'.
            data.SetValue("device_info", parameter.deviceCode);//终端设备号，例如充电桩编号、充电枪编号等
            data.SetValue("body", string.IsNullOrEmpty(ChargeLogic.WXBody) ? "充电费用" : ChargeLogic.WXBody);

            // The sub-merchant id is followed by GenerateOrderID's 18 characters. With a
            // 10-character MCHID this gives the 28-character number from which
            // CreateRedisOrderFuwushang cuts the order id at positions 10 to 27.
            data.SetValue("out_trade_no", GenerateOutTradeNo(wxSubMCHInfo.MCHID));//商户订单号
            data.SetValue("total_fee", parameter.fee);
            // Both times use local server time. The order expires 10 minutes after creation, so
            // one created at 12:00:00 carries an expiry of 12:10:00.
            data.SetValue("time_start", DateTime.Now.ToString("yyyyMMddHHmmss"));
            data.SetValue("time_expire", DateTime.Now.AddMinutes(10).ToString("yyyyMMddHHmmss"));
            data.SetValue("goods_tag", "test");
            data.SetValue("spbill_create_ip", "203.0.113.10");//APP和网页支付提交用户端ip，Native支付填调用微信支付API的机器IP。
            data.SetValue("nonce_str", GenerateNonceStr());//随机字符串
            // Both branches below set notify_url again, so the value in force is the branch's.
            data.SetValue("notify_url", "https://mina.example/test/api/Orders/WXMINAPayNotifyFuwushang");
            data.SetValue("sub_mch_id", wxSubMCHInfo.MCHID);
            //APP微信支付不需要使用openID
            if (parameter.AppName != "APP")
            {
                data.SetValue("sub_openid", openID);
                data.SetValue("trade_type", "JSAPI");
            }

            if (!string.IsNullOrEmpty(parameter.AppName) && (parameter.AppName.ToUpper() == "ZDYL" || parameter.AppName.ToUpper() == "RUIZHIYI"))
            {
                data.SetValue("appid", "YOUR_SP_APPID_1"); //公众账号ID
                data.SetValue("mch_id", "YOUR_SP_MCHID_1"); //商户号 
                // With no companyID on the request, a fixed mini-program id is sent. Otherwise the
                // sub-merchant's id is sent, which NewWXMINAPayFuwushang may have rewritten to the
                // caller's APPID.
                data.SetValue("sub_appid", string.IsNullOrEmpty(parameter.companyID) ? "YOUR_MINA_APPID_3" : wxSubMCHInfo.MINA_APPID); //公众账号ID               

                // attach packs company-app-phone, or company-app when phone is exactly "", and the
                // notification handler splits it on '-'. A null phone passes this check and
                // produces "C-ZDYL-", whose empty third part becomes an empty phone there.
                if (parameter.phone != "")
                {
                    data.SetValue("attach", string.Format("{0}-{1}-{2}", companyID, parameter.AppName, parameter.phone));
                }
                else
                {
                    data.SetValue("attach", string.Format("{0}-{1}", companyID, parameter.AppName));
                }

                key = "YOUR_SP_API_KEY_1";
                data.SetValue("notify_url", "https://mina.example/test/api/Orders/ZDYLWXMINAPayNotifyFuwushang");
                data.SetValue("sign", data.MakeSign("YOUR_SP_API_KEY_1"));//签名
            }
            else
            {
                data.SetValue("appid", "YOUR_SP_APPID_2"); //公众账号ID
                data.SetValue("mch_id", "YOUR_SP_MCHID_2"); //商户号  
                data.SetValue("sub_appid", string.IsNullOrEmpty(parameter.companyID) ? "YOUR_MINA_APPID_1" : wxSubMCHInfo.MINA_APPID); //公众账号ID

                data.SetValue("notify_url", "https://mina.example/test/api/Orders/WXMINAPayNotifyFuwushang");

                // In this branch a missing phone leaves attach as the company id alone, so the
                // notification handler finds no app name.
                if (!string.IsNullOrEmpty(parameter.phone))
                {
                    data.SetValue("attach", string.Format("{0}-{1}-{2}", companyID, parameter.AppName, parameter.phone));//companyID用于区分服务商
                }
                else
                {
                    data.SetValue("attach", string.Format("{0}", companyID));//companyID用于区分服务商
                }

                data.SetValue("sign", data.MakeSign("YOUR_SP_API_KEY_2"));//签名
            }

            string xml = data.ToXml();

            Log.Debug("WxPayApi", "GetUnifiedOrderResultFuwushang request : " + xml);

            string rsxml = HttpService.Post(xml, url, false, timeOut, parameter.AppName);

            Log.Debug("WxPayApi", "GetUnifiedOrderResultFuwushang response : " + rsxml);

            WXPayData result = new WXPayData();
            result.FromXml(rsxml, key);
            //验证签名是否成功
            if (!(result.IsSet("appid") && result.IsSet("prepay_id")) || (result.GetValue("prepay_id").ToString() == ""))
            {
                string errorMessage = string.Format("GetUnifiedOrderResultFuwushang - UnifiedOrder response error! result = {0}。sub_appid={1},sub_openid={2}，sub_mch_id={3}，deviceInfo={4},CompanyID={5}。", result.ToPrintStr(), data.GetValue("sub_appid"), openID, wxSubMCHInfo.MCHID, parameter.deviceCode, parameter.companyID);
                Log.Error("GetUnifiedOrderResultFuwushang", errorMessage);
                WebAPILoger.Error(errorMessage);
                throw new WxPayException("GetUnifiedOrderResultFuwushang response error! Maybe sub_appid and sub_openid not match");
            }

            return result;
        }

        /// <summary>
        ///刷卡充电
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="wxSubMCHInfo"></param>
        /// <param name="companyID"></param>
        /// <returns></returns>
        private WXPayData GetUnifiedCardResultFuwushang(string openID, cardPayParam parameter, WXSubMCHInfo wxSubMCHInfo, string companyID)
        {
            // Card top-up form of the unified order. It always uses the second service-provider
            // set and key and the card notify URL, puts the card id in device_info and only the
            // company id in attach, and always orders JSAPI with sub_openid set.
            string url = "https://api.mch.weixin.qq.com/pay/unifiedorder"; //订单提交地址


            int timeOut = 6;

            WXPayData data = new WXPayData();
            // The card id sent here is what WXCardPayNotifyFuwushang reads back from device_info
            // as the card to credit.
            data.SetValue("device_info", parameter.cardid);
            data.SetValue("body", string.IsNullOrEmpty(ChargeLogic.WXBody) ? "充值卡费用" : ChargeLogic.WXBody);//订单详情
            // Only the company id goes into attach. The card notification splits on '|' and takes
            // part 0, which is the whole string.
            data.SetValue("attach", string.Format("{0}", companyID));
            data.SetValue("out_trade_no", GenerateOutTradeNo(wxSubMCHInfo.MCHID));//商户订单号
            data.SetValue("total_fee", parameter.fee);
            data.SetValue("time_start", DateTime.Now.ToString("yyyyMMddHHmmss"));
            data.SetValue("time_expire", DateTime.Now.AddMinutes(10).ToString("yyyyMMddHHmmss"));
            data.SetValue("goods_tag", "test");
            data.SetValue("trade_type", "JSAPI");
            data.SetValue("spbill_create_ip", "203.0.113.10");//APP和网页支付提交用户端ip，Native支付填调用微信支付API的机器IP。
            data.SetValue("nonce_str", GenerateNonceStr());//随机字符串
            data.SetValue("notify_url", "https://mina.example/test/api/Orders/WXCardPayNotifyFuwushang");           
            data.SetValue("appid", "YOUR_SP_APPID_2"); //公众账号ID
            data.SetValue("mch_id", "YOUR_SP_MCHID_2"); //商户号  
            // The companyID passed in is the card id's first nine characters, so it is non-empty
            // whenever the card id is long enough.
            data.SetValue("sub_appid", string.IsNullOrEmpty(companyID) ? "YOUR_MINA_APPID_1" : wxSubMCHInfo.MINA_APPID); //公众账号ID
            data.SetValue("sub_mch_id", wxSubMCHInfo.MCHID);
            data.SetValue("sub_openid", openID);
            data.SetValue("sign", data.MakeSign("YOUR_SP_API_KEY_2"));//签名

            string xml = data.ToXml();

            Log.Debug("WxPayApi", "GetUnifiedCardResultFuwushang request : " + xml);

            string rsxml = HttpService.Post(xml, url, false, timeOut,null);

            Log.Debug("WxPayApi", "GetUnifiedCardResultFuwushang response : " + rsxml);

            WXPayData result = new WXPayData();
            result.FromXml(rsxml, "YOUR_SP_API_KEY_2");


            //验证签名是否成功
            if (!(result.IsSet("appid") && result.IsSet("prepay_id")) || (result.GetValue("prepay_id").ToString() == ""))
            {
                string errorMessage = string.Format("GetUnifiedCardResultFuwushang - UnifiedOrder response error! result = {0}。sub_appid={1},sub_openid={2}，sub_mch_id={3}，deviceInfo={4},CompanyID={5}。", result.ToPrintStr(), data.GetValue("sub_appid"), openID, wxSubMCHInfo.MCHID, parameter.cardid, companyID);
                Log.Error("GetUnifiedCardResultFuwushang", errorMessage);
                WebAPILoger.Error(errorMessage);
                throw new WxPayException("GetUnifiedCardResultFuwushang response error! Maybe sub_appid and sub_openid not match");
            }

            return result;
        }

        /// <summary>
        /// Builds the five fields the mini-program passes to its pay call and adds an MD5 paySign.
        /// appId is the sub-merchant's mini-program id, and the key is chosen by appname being
        /// exactly "ZDYL".
        /// </summary>
        private string GetJsApiParametersFuwushang(WXPayData unifiedOrderResult, WXSubMCHInfo wxSubMCHInfo, string appname)//新服务商
        {
            WXPayData data = new WXPayData();
            data.SetValue("appId", wxSubMCHInfo.MINA_APPID);
            // Whole seconds since the Unix epoch in UTC, as a decimal string.
            data.SetValue("timeStamp", GenerateTimeStamp());
            data.SetValue("nonceStr", GenerateNonceStr());
            // The package field joins the fixed text "prepay_id=" with the id, so a prepay_id of
            // "wx123" gives "prepay_id=wx123".
            data.SetValue("package", "prepay_id=" + unifiedOrderResult.GetValue("prepay_id"));
            data.SetValue("signType", "MD5");
            if (appname == "ZDYL")
            {
                data.SetValue("paySign", data.MakeSign("YOUR_SP_API_KEY_1"));
            }
            else
            {
                data.SetValue("paySign", data.MakeSign("YOUR_SP_API_KEY_2"));
            }

            return data.ToJson();
        }

        /// <summary>
        /// Returns the fixed amounts 50, 100, 150 and 200 in that order, in a new list on every
        /// call, so a caller may change its copy.
        /// </summary>
        public List<int> GetTotalFee()
        {
            List<int> totalFees = new List<int>();
            totalFees.Add(50);
            totalFees.Add(100);
            totalFees.Add(150);
            totalFees.Add(200);
            return totalFees;
        }
       
        /// <summary>
        /// Handles a charging-payment notification. It reads the notify data with the given key,
        /// unpacks attach and device_info, and hands everything to CreateRedisOrderFuwushang. The
        /// SUCCESS XML is returned only when that call returns true; an empty reply does not
        /// acknowledge the notification.
        /// </summary>
        public string WXMINAPayNotifyFuwushang(string key)
        {
            WXResultNotify notify = new WXResultNotify();

            WXPayData notifyData = notify.GetNotifyData(key);

            // Both codes must equal "SUCCESS" exactly; no case folding is done here.
            if (notifyData.GetValue("return_code").ToString() == "SUCCESS" && notifyData.GetValue("result_code").ToString() == "SUCCESS")
            {
                string appname = string.Empty;
                string phone = string.Empty;
                string openid = notifyData.GetValue("openid").ToString();
                string sub_openid = notifyData.GetValue("sub_openid").ToString();
                // int.Parse throws on a missing or non-numeric total_fee, and so does long.Parse
                // below for time_end.
                int total_fee = int.Parse(notifyData.GetValue("total_fee").ToString());
                //attach没有类型时说明订单来自小程序支付。
                string attach = notifyData.GetValue("attach").ToString();
                // attach "C-A-P" gives companyID C, app name A and phone P. "C-A" gives the app
                // name only. "C" alone, or four or more parts, leaves both empty.
                string companyID = attach.Split('-')[0];

                if (attach.Split('-').Length == 2)
                {
                   appname = attach.Split('-')[1];
                }
                if (attach.Split('-').Length == 3)
                {
                    appname = attach.Split('-')[1];
                    phone = attach.Split('-')[2];
                }

                //获取用户昵称，最后存储到redis
                string nickName =wxWebAPI.Common.WechatUtility.GetNickName(sub_openid);

                string device_info = notifyData.GetValue("device_info").ToString();
                // Only the part before '|' is taken here. It is passed as the stationCode
                // argument, while the full device_info is passed as deviceCode.
                string deviceCode = device_info.Split('|')[0];
                string transaction_id = notifyData.GetValue("transaction_id").ToString();
                string out_trade_no = notifyData.GetValue("out_trade_no").ToString();
                long time_end = long.Parse(notifyData.GetValue("time_end").ToString());
                string sub_mch_id = notifyData.GetValue("sub_mch_id").ToString();//商户id
                // Argument order matters: device_info fills the deviceCode parameter and the part
                // before '|' fills stationCode. The app name and phone from attach follow at the
                // end.
                if (CreateRedisOrderFuwushang(sub_mch_id, sub_openid, total_fee, nickName, device_info, deviceCode, transaction_id, out_trade_no, time_end, EnumPaymentType.小程序微信, companyID, null, appname, phone))
                {
                    return "<xml><return_code><![CDATA[SUCCESS]]></return_code></xml>";
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Central handler for a confirmed payment. It records the order in the database, drops
        /// notifications older than two minutes, builds the new session and compares it with the
        /// connector's stored one. With no stored session it starts charging. A stored session with
        /// an equal or later time_end counts as a repeat. An earlier one starts charging unless the
        /// connector is still 充电中, in which case the payment is refunded. True means the
        /// notification should be acknowledged, including after refunds and timeouts.
        /// </summary>
        public bool CreateRedisOrderFuwushang(string sub_mch_id,string openid, int total_fee, string nickName, string deviceCode, string stationCode, string transaction_id, string out_trade_no, long time_end, EnumPaymentType paymentType, string companyID, string tid = null, string appname = null,string phone=null)//sub_mch_id用于扣款和退款
        {
            string orderid = string.Empty;

            RedisHelper redis12 = new RedisHelper(12);
            // Membership in ReverseGunMap decides whether the order id gets the platform operator
            // prefix below.
            bool isReverseGunMap = redis12.HashExists("ReverseGunMap", deviceCode);

            // When a phone is supplied and openid is 11 characters long, the phone replaces openid
            // for every record written below.
            if (!string.IsNullOrEmpty(phone) && openid.Length == 11)
            {
                openid = phone;
            }

            //银商
            if (paymentType == EnumPaymentType.银商小程序 || paymentType == EnumPaymentType.银商云闪付 || paymentType == EnumPaymentType.银商支付宝 || paymentType == EnumPaymentType.银商微信)
            {
                // The four 银商 types keep out_trade_no as the order id and go to the UMS order
                // table.
                orderid = out_trade_no;
                SaveUMSOrder(sub_mch_id, openid, nickName, orderid, deviceCode, transaction_id, out_trade_no, total_fee, time_end, paymentType, companyID, tid);
            }
            //小程序
            else
            {
                // For a 28-character out_trade_no of ten merchant characters followed by an
                // 18-character id, the id is cut out. Shorter numbers get a fresh GenerateOrderID,
                // which then differs from out_trade_no.
                orderid = out_trade_no.Length >= 28 ? out_trade_no.Substring(10, 18) : GenerateOrderID();

                if (isReverseGunMap)        //前缀:反向对接在卡号前加运营商编号进行区分
                {
                    // Reverse-docked orders get the static teldOperator's OperatorID in front, so
                    // that field must already be loaded.
                    orderid = teldOperator.OperatorID + orderid;
                }

                // SaveWXOrder logs its own failures and never throws from the insert, so
                // processing continues even when the row is not saved.
                SaveWXOrder(sub_mch_id, openid, nickName, orderid, deviceCode, transaction_id, out_trade_no, total_fee, time_end, paymentType, companyID, appname);
            }
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);

            bool result = false;

            // Checked after the database insert, so a late notification is still recorded but
            // starts nothing and is not refunded. Returning true lets the caller acknowledge it.
            bool isTimeout = IsTimeOutNotify(time_end);
            if (isTimeout == true)
            {
                WebAPILoger.Error(string.Format("DeviceCode={0}支付信息通知超过2分钟，不予处理。transaction_id={1},total_fee = {2},nickName = {3},time_end = {4}。", deviceCode, transaction_id, total_fee, nickName, time_end));
                return true;
            }


            // The stored session is read before the new one is built, so the comparison below sees
            // the state at notification time.
            WXDeviceInfo oldDeviceInfo = redis.HashGet<WXDeviceInfo>("DeviceInfo", deviceCode);

            // For WeChat payments this is the prepay_id saved by SavePrepayID, for 银商支付宝 the
            // transaction id, and empty for the rest.
            string prepayID = GetTemplateMessageUserID(openid, transaction_id, paymentType, redis);

            WXDeviceInfo newDeviceInfo = CreateCurrentDeviceInfo(openid, total_fee, nickName, deviceCode, stationCode, transaction_id, out_trade_no, time_end, paymentType, prepayID, companyID, tid, appname, orderid);

            // A null session means a reverse-docked connector's strategy could not be fetched. The
            // payment goes to the refund path and true is returned early, so neither DeviceInfo
            // nor orderPaymentType is written.
            if (newDeviceInfo == null)
            {
                WXRefund refundParameter = new WXRefund();
                refundParameter.Transaction_id = transaction_id;
                refundParameter.Out_trade_no = out_trade_no;
                refundParameter.PaymentType = paymentType;
                refundParameter.Refund_fee = total_fee;
                refundParameter.Total_fee = total_fee;
                refundParameter.CompanyID = companyID;
                refundParameter.DeviceCode = deviceCode;
                refundParameter.appname = appname;
                RefundFuwushang(refundParameter);

                WebAPILoger.Error(string.Format("CreateRedisOrderFuwushang:创建DeviceInfo失败，一般可能是充电策略拿不到。退款。transaction_id={0},deviceCode={1},total_fee={2}.", transaction_id, deviceCode, total_fee));

                return true;
            }

            // No stored session for the connector: charging is started at once for this payment.
            if (oldDeviceInfo == null)
            {
                result = ChargeAndSaveOrderInfo(newDeviceInfo, redis);
            }
            else if (oldDeviceInfo.Time_end >= newDeviceInfo.Time_end)
            {
                result = true;
            }
            else if (oldDeviceInfo.Time_end < time_end)
            {
                // The stored session is older but may still be running from an earlier payment.
                if (oldDeviceInfo.OrderState == EnumWXOrderState.充电中)
                {
                    //已经充电中，状态有滞后性，需要等待后再查询状态
                    System.Threading.Thread.Sleep(5000);
                    // Reread after a five-second pause on the request thread. If the connector is
                    // still 充电中, the new payment is refunded instead of started. If it has left
                    // that state, this notification does nothing and result stays false.
                    oldDeviceInfo = redis.HashGet<WXDeviceInfo>("DeviceInfo", deviceCode);

                    if (oldDeviceInfo.OrderState == EnumWXOrderState.充电中)
                    {
                        //退款
                        if (paymentType == EnumPaymentType.小程序微信)
                        {
                            WXRefund refundParameter = new WXRefund();
                            refundParameter.Transaction_id = transaction_id;
                            refundParameter.Out_trade_no = out_trade_no;
                            refundParameter.PaymentType = paymentType;
                            refundParameter.Refund_fee = total_fee;
                            refundParameter.Total_fee = total_fee;
                            refundParameter.CompanyID = companyID;
                            refundParameter.DeviceCode = deviceCode;
                            refundParameter.appname = appname;
                            RefundFuwushang(refundParameter);

                            result = true;

                            WebAPILoger.Info(string.Format("CreateRedisOrderFuwushang:, 已经充电中的桩，再次被付款，退款.transaction_id={0},deviceCode={1},total_fee={2}.", transaction_id, deviceCode, total_fee));
                        }
                        else if (paymentType == EnumPaymentType.银商小程序 || paymentType == EnumPaymentType.银商微信 || paymentType == EnumPaymentType.银商支付宝 || paymentType == EnumPaymentType.银商云闪付)
                        {
                            //退款
                            Warrant warrant = new Warrant();
                            warrant.merOrderId = out_trade_no;
                            warrant.mid = sub_mch_id;
                            warrant.PaymentType = (int)EnumPaymentType.银商小程序;
                            warrant.tid = tid;
                            warrant.deviceCode = deviceCode;
                            warrant.companyid = companyID;
                            warrant.refundAmount = total_fee;
                            new UMSPayLogic().refund(warrant);
                            result = true;

                            WebAPILoger.Info(string.Format("银联商务CreateRedisOrderFuwushang:, 已经充电中的桩，再次被付款，退款.transaction_id={0},deviceCode={1},total_fee={2}.", transaction_id, deviceCode, total_fee));
                        }
                    }

                }
                else
                {
                    // The stored session is no longer 充电中, so the connector can be started for
                    // this newer payment.
                    result = ChargeAndSaveOrderInfo(newDeviceInfo, redis);

                }
            }
            // orderPaymentType is written on every path that reaches here, including the repeat
            // and refund branches, keyed by the new session's order id.
            SaveOrderPayment(newDeviceInfo);
            return result;
        }

        /// <summary>
        /// 功能：收到相同设备的新支付信息，进行退款和停桩操作
        /// （桩被重复扣款，退款，停桩操作，避免等待桩结束后再退款）
        /// </summary>
        /// <param name="openid"></param>
        /// <param name="transaction_id"></param>
        /// <param name="out_trade_no"></param>
        /// <param name="total_fee"></param>
        /// <param name="deviceCode"></param>
        /// <param name="companyID"></param>
        private void RefundAndStopCharge(string openid, string transaction_id, string out_trade_no, int total_fee, string deviceCode, string companyID, EnumPaymentType paymentType)
        {
            // Stops the connector only when its stored session belongs to the same openid and
            // transaction, so another user's session there keeps running. It then queues the
            // refund. Any exception is logged and swallowed. appname is not set, so the refund
            // status query uses the non-ZDYL settings.
            try
            {
                RedisHelper redis = new RedisHelper(15, RedisConnectionString);

                WXRefund refundParameter = new WXRefund();
                refundParameter.Transaction_id = transaction_id;
                refundParameter.Out_trade_no = out_trade_no;
                refundParameter.PaymentType = paymentType;
                refundParameter.Refund_fee = total_fee;
                refundParameter.Total_fee = total_fee;
                refundParameter.CompanyID = companyID;
                refundParameter.DeviceCode = deviceCode;

                ChargeLogic chargeLogic = new ChargeLogic();
                WXDeviceInfo wxDeviceInfo = redis.HashGet<WXDeviceInfo>("DeviceInfo", deviceCode);
                if ((wxDeviceInfo != null) &&
                    (wxDeviceInfo.Openid == openid) &&
                    (wxDeviceInfo.Transaction_id == transaction_id))
                {
                    chargeLogic.StopCharge(wxDeviceInfo);
                }

                RefundFuwushang(refundParameter);

            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("RefundAndStopCharge,transaction_id={0},deviceCode={1},total_fee={2},companyID={3}", transaction_id, deviceCode, total_fee, companyID), ex);
            }
        }

        /// <summary>
        /// A connector counts as usable unless its device code is a field of DeviceBlacklist
        /// (selector 14). ChargeAndSaveOrderInfo checks this before a local start.
        /// </summary>
        public bool IsUsable(string deviceCode)
        {
            RedisHelper redis = new RedisHelper(14);
            if (redis.HashExists("DeviceBlacklist", deviceCode))
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Picks the id stored as PrepayID on the new session: the saved prepay_id for 小程序微信, the
        /// transaction id for 银商支付宝, and an empty string for every other type.
        /// </summary>
        private string GetTemplateMessageUserID(string openid, string transaction_id, EnumPaymentType paymentType, RedisHelper redis)
        {
            string cardID = string.Empty;
            switch (paymentType)
            {
                case EnumPaymentType.小程序微信:
                    cardID = redis.HashGetString("WXPrepayID", openid);
                    break;
                case EnumPaymentType.银商支付宝:
                    cardID = transaction_id;
                    break;
                case EnumPaymentType.威富通微信:

                    break;
                default:
                    break;
            }
            return cardID;
        }

        /// <summary>
        /// Builds, without saving, the session record for a paid connector: station details, the
        /// charging price strategy, payment ids by type and one zeroed consumption slot per
        /// strategy period. Returns null only when a reverse-docked connector's strategy cannot be
        /// fetched. The device code must resolve to a station and to a DeviceByDeviceCode entry, or
        /// this throws.
        /// </summary>
        public WXDeviceInfo CreateCurrentDeviceInfo(string openid, int total_fee, string nickName, string deviceCode, string stationCode, string transaction_id, string out_trade_no, long time_end, EnumPaymentType paymentType, string prepayID, string companyID,string tid,string appname,string orderid)
        {
            WXDeviceInfo newDeviceInfo = new WXDeviceInfo();
            RedisHelper charge5 = new RedisHelper(5);
            RedisHelper redis12 = new RedisHelper(12);
            // Despite its name this holds the ReverseGunMap value; any non-empty value marks the
            // connector as reverse-docked.
            string isReverseGunMap = redis12.HashGetString("ReverseGunMap", deviceCode);

            DateTime now = System.DateTime.Now;
            LCO_Station station = wxWebAPI.Common.WechatUtility.GetStation(deviceCode);
            // station is dereferenced here without a check, so the later station==null test cannot
            // be reached with null.
            newDeviceInfo.StationID = station.StationId;

            newDeviceInfo.StationName = station.StationName;

            newDeviceInfo.OrderID = orderid;

            if (!string.IsNullOrEmpty(isReverseGunMap))//反向对接设备
            {
                string userid = string.Format("{0}|{1}", openid, station.StationId);
                // GetBusinessPolicy also refreshes the shared operator fields as a side effect.
                List<ChargeStrategy> chargeStrategies = GetBusinessPolicy(deviceCode);
                if (chargeStrategies != null)
                {
                    // Flattens the periods of all returned strategies into one list.
                    // GetBusinessPolicy builds exactly one strategy, so this is that strategy's
                    // periods.
                    List<StrategyInfo> strategies = chargeStrategies.SelectMany(p => p.Strategy).ToList();

                    newDeviceInfo.ChargeStrategy = strategies;
                }
                else
                {
                    WebAPILoger.Info(string.Format("CreateCurrentDeviceInfo:小桔设备充电策略拿不到。创建deviceinfo失败。deviceCode={0}。", deviceCode));
                    return null;
                }
            }
            else
            {
                string userid = string.Format("{0}|{1}", openid, station.StationId);
                // Local stations get the strategy whose validity window holds the current time,
                // plus today's service and electricity price lists. When nothing matches, these
                // are empty lists rather than null.
                List<StrategyInfo> strategies = GetChargeStrategy(station==null?"":station.StationId, now);
                newDeviceInfo.ChargeStrategy = strategies;
                newDeviceInfo.ServiceFeeList = GetNewServiceFee(station.StationId);
                newDeviceInfo.ElectricityFeeList = GetNewElectricityFee(station.StationId, now);
            }


            newDeviceInfo.VIP = 0;

            newDeviceInfo.Openid = openid;
            newDeviceInfo.appname = appname;
            newDeviceInfo.DeviceType = charge5.HashGet<cfg_device>("DeviceByDeviceCode", deviceCode).subdevicetype;
            newDeviceInfo.StationCode = stationCode;
            newDeviceInfo.DeviceCode = deviceCode;
            newDeviceInfo.NickName = nickName;
            newDeviceInfo.OrderState = EnumWXOrderState.充电中;
            newDeviceInfo.GunState = EnumGunStatus.启动中;
            newDeviceInfo.Total_fee = total_fee;
            // RemainingFee is ten times total_fee (100 gives 1000); GetStartChargeApply applies
            // the same factor to CommonBalance.
            newDeviceInfo.RemainingFee = total_fee * 10;

            // WeChat ids go into Transaction_id and Out_trade_no. 银商 ids go into tid,
            // targetOrderId and merOrderId. Every other type stores no payment ids.
            switch (paymentType)
            {
                case EnumPaymentType.小程序微信:
                    newDeviceInfo.Transaction_id = transaction_id;
                    newDeviceInfo.Out_trade_no = out_trade_no;
                    break;
                case EnumPaymentType.银商支付宝:
                case EnumPaymentType.银商小程序:
                case EnumPaymentType.银商云闪付:
                case EnumPaymentType.银商微信:
                    newDeviceInfo.tid = tid;
                    newDeviceInfo.targetOrderId = transaction_id;
                    newDeviceInfo.merOrderId = out_trade_no;
                    break;
                case EnumPaymentType.威富通云闪付:

                    break;
                case EnumPaymentType.威富通微信:

                    break;
                default:
                    break;
            }


            // Local time in "yyyy-MM-dd HH:mm:ss" form; SaveActiveOrderRedis parses it back with
            // DateTime.Parse.
            newDeviceInfo.StartTime = now.ToString("yyyy-MM-dd HH:mm:ss");
            // The payment's completion time. Later notifications for the connector are compared
            // against this value, and card starts store 0.
            newDeviceInfo.Time_end = time_end;
            newDeviceInfo.PaymentType = paymentType;
            newDeviceInfo.Voltage = "";
            newDeviceInfo.Current = "";
            newDeviceInfo.Power = "";
            newDeviceInfo.Duration = "";
            newDeviceInfo.PrepayID = prepayID;
            newDeviceInfo.CompanyID = companyID;

            newDeviceInfo.ForwardPower = -0.001;  //充电开始时推送停充，防止两次0.00不相等导致无法停充，此处-0.001
            newDeviceInfo.ChargePower = new List<StrategyPowerConsumption>();
            // One consumption slot per period, with matching start and end times and zero
            // consumption so far. The local path supplies at least an empty list and the reverse
            // path returned earlier on null.
            foreach (var timeInfo in newDeviceInfo.ChargeStrategy)
            {
                StrategyPowerConsumption consumption = new StrategyPowerConsumption();
                consumption.StartTime = timeInfo.StartTime;
                consumption.EndTime = timeInfo.EndTime;
                consumption.PowerConsumption = 0;
                newDeviceInfo.ChargePower.Add(consumption);
            }
            return newDeviceInfo;
        }

        /// <summary>
        /// Returns the periods of the first NewChargeStrategy entry whose UseTime to EndUseTime
        /// range contains now, with both ends inclusive. An empty station id, a missing hash entry
        /// or no matching range gives an empty list, not null.
        /// </summary>
        List<StrategyInfo> GetChargeStrategy(string stationID, DateTime now)
        {
            List<StrategyInfo> result = new List<StrategyInfo>();
            if (string.IsNullOrEmpty(stationID))
            {
                WebAPILoger.Error(string.Format("stationID={0}，获取电费时，没有获取到局站信息。", stationID));
            }
            else
            {
                RedisHelper charge5 = new RedisHelper(5);
                List<ChargeStrategy> chargeStrategies = charge5.HashGet<List<ChargeStrategy>>("NewChargeStrategy", stationID);
                if (chargeStrategies != null)
                {
                    foreach (var item in chargeStrategies)
                    {
                        if (item.UseTime <= now && item.EndUseTime >= now)
                        {
                            result = item.Strategy;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Picks the first NewElectricFee entry valid now, with UseTime inclusive and EndUseTime
        /// exclusive, and returns its prices. With none, it logs the raw list and returns an empty
        /// list.
        /// </summary>
        List<Price> GetNewElectricityFee(string stationID, DateTime now)
        {
            List<Price> chargeStrategy = null;
            PriceStrategy todayStrategy = null;
            List<PriceStrategy> priceStrategies = null;
            if (!string.IsNullOrEmpty(stationID))
            {
                RedisHelper charge = new RedisHelper(14);
                priceStrategies = charge.HashGet<List<PriceStrategy>>("NewElectricFee", stationID);
                if (priceStrategies != null && priceStrategies.Any())
                {
                    todayStrategy = priceStrategies.FirstOrDefault(p => p.UseTime <= now && p.EndUseTime > now);
                }
            }

            if (todayStrategy == null)
            {
                string strategiesJson = priceStrategies == null ? "null" : JsonConvert.SerializeObject(priceStrategies);

                CMUServerLoger.Error(String.Format("stationID={0}，没有获取到有效的电费策略，策略={1}。", stationID, strategiesJson));
                chargeStrategy = new List<Price>(); // 返回空列表，避免后续遍历报错
            }
            else
            {
                chargeStrategy = todayStrategy.Strategy;
            }
            return chargeStrategy;
        }

        /// <summary>
        /// Same selection as GetNewElectricityFee but from NewServiceFee and with its own
        /// DateTime.Now, so the two calls can straddle a boundary by a few milliseconds.
        /// </summary>
        public List<Price> GetNewServiceFee(string stationID)
        {
            List<Price> serviceFeeList = null;
            PriceStrategy todayStrategy = null;
            List<PriceStrategy> priceStrategies = null;

            if (!string.IsNullOrEmpty(stationID))
            {
                DateTime now = DateTime.Now;

                RedisHelper charge = new RedisHelper(14);
                priceStrategies = charge.HashGet<List<PriceStrategy>>("NewServiceFee", stationID);
                if (priceStrategies != null && priceStrategies.Any())
                {
                    todayStrategy = priceStrategies.FirstOrDefault(p => p.UseTime <= now && p.EndUseTime > now);
                }
            }

            if (todayStrategy == null)
            {
                string strategiesJson = priceStrategies == null ? "null" : JsonConvert.SerializeObject(priceStrategies);

                CMUServerLoger.Error(String.Format("stationID={0}，没有获取到有效的服务费策略，策略={1}。", stationID, strategiesJson));
                serviceFeeList = new List<Price>();
            }
            else
            {
                serviceFeeList = todayStrategy.Strategy;
            }
            return serviceFeeList;
        }

        /// <summary>
        /// Copies the ServicePrice list of the station's last ElectricityServiceFee entry whose
        /// inclusive range contains date. Each Price is copied into a new object, so callers can
        /// change the result without touching the station read from Redis. A missing station or fee
        /// list throws.
        /// </summary>
        List<Price> GetTodayServiceFeelist(string stationID, DateTime date)
        {
            List<Price> serviceFeePriceList = new List<Price>();
            List<Price> serviceFeeList = new List<Price>();
            RedisHelper charge = new RedisHelper(15, RedisConnectionString);
            LCO_Station station = charge.HashGet<LCO_Station>("Station", stationID);

            List<ElectricityServiceFee> electrictifyFeeList = station.ElectricityServiceFee;

            foreach (ElectricityServiceFee p in electrictifyFeeList)
            {
                // There is no break, so when ranges overlap the last matching entry wins.
                if (p.UseTime <= date && p.EndUseTime >= date)
                {
                    serviceFeeList = p.ServicePrice;
                }
            }

            foreach (Price item in serviceFeeList)
            {
                Price service_item = new Price();
                service_item.startTime = item.startTime;
                service_item.endTime = item.endTime;
                service_item.useTime = item.useTime;
                service_item.price = item.price;
                serviceFeePriceList.Add(service_item);
            }
            return serviceFeePriceList;
        }
        /// <summary>
        /// Same pattern as GetTodayServiceFeelist for ElectricityPrice: the last matching entry
        /// wins and each Price is copied into a new object.
        /// </summary>
        List<Price> GetTodayElectricityFee(string stationID, DateTime date)
        {
            List<Price> todayElectricityFeePriceList = new List<Price>();
            LCO_Station station = new LCO_Station();

            RedisHelper charge = new RedisHelper(15, RedisConnectionString);
            station = charge.HashGet<LCO_Station>("Station", stationID);
            List<ElectricityServiceFee> electrictifyFeeList = new List<ElectricityServiceFee>();
            electrictifyFeeList = station.ElectricityServiceFee;
            List<Price> todayElectricityFeeList = new List<Price>();
            foreach (ElectricityServiceFee p in electrictifyFeeList)
            {
                if (p.UseTime <= date && p.EndUseTime >= date)
                {
                    todayElectricityFeeList = p.ElectricityPrice;
                }
            }
            foreach (Price item in todayElectricityFeeList)
            {
                Price electric_fee_item = new Price();
                electric_fee_item.startTime = item.startTime;
                electric_fee_item.endTime = item.endTime;
                electric_fee_item.useTime = item.useTime;
                electric_fee_item.price = item.price;
                todayElectricityFeePriceList.Add(electric_fee_item);
            }
            return todayElectricityFeePriceList;
        }

        /// <summary>
        /// Treats each inner list as one price plan dated by its first entry's useTime, and returns
        /// the plan with the latest date not after now. Plans starting five days ago and tomorrow
        /// yield the first. Returns null when the list is empty or no plan has started, and an
        /// empty inner list makes First throw.
        /// </summary>
        List<Price> GetTodayElectricityFee(List<List<Price>> electricFeeList)
        {
            if (electricFeeList == null || electricFeeList.Count == 0)
            {
                return null;
            }
            var todayStrategyList = electricFeeList.Where(p => p.First().useTime <= DateTime.Now).ToList();
            if (todayStrategyList == null || todayStrategyList.Count == 0)
            {
                return null;
            }

            var todayStrategy = todayStrategyList.OrderByDescending(p => p.First().useTime).First();

            return todayStrategy;
        }

        /// <summary>
        /// Returns the price of the first period whose start and end time of day contain the
        /// current time, both inclusive. At a shared boundary the earlier-listed period wins. A
        /// null list, an empty list or no match gives 0.
        /// </summary>
        double GetCurrentElectricityFee(List<Price> todayElectricityFee)
        {

            if (todayElectricityFee == null || !todayElectricityFee.Any())
            {
                return 0;
            }
            var currentElectricciyFee = todayElectricityFee.FirstOrDefault(p => p.startTime <= DateTime.Now.TimeOfDay && p.endTime >= DateTime.Now.TimeOfDay);

            return currentElectricciyFee == null ? 0 : currentElectricciyFee.price;
        }

        /// <summary>
        /// Current service fee
        /// </summary>
        /// <param name="todayServiceFee"></param>
        /// <returns></returns>
        double GetCurrentServiceFee(List<Price> todayServiceFee)
        {

            // Same rule as GetCurrentElectricityFee: the first period containing the current time
            // of day, inclusive at both ends, or 0 when nothing matches.
            if (todayServiceFee == null || !todayServiceFee.Any())
            {
                return 0;
            }
            var currentServiceFee = todayServiceFee.FirstOrDefault(p => p.startTime <= DateTime.Now.TimeOfDay && p.endTime >= DateTime.Now.TimeOfDay);

            return currentServiceFee == null ? 0 : currentServiceFee.price;
        }

        /// <summary>
        /// Same latest-started plan selection as the list overload, but it reads the station's
        /// ElectricFeeList and logs why it returns null.
        /// </summary>
        List<Price> GetTodayElectricityFee(LCO_Station station)
        {
            if (station.ElectricFeeList == null || station.ElectricFeeList.Count == 0)
            {
                WebAPILoger.Error(string.Format("stationID={0}，StationName={1}，获取电费时，没有设置电费信息。", station.StationId, station.StationName));
                return null;
            }
            var todayStrategyList = station.ElectricFeeList.Where(p => p.First().useTime <= DateTime.Now).ToList();
            if (todayStrategyList == null || todayStrategyList.Count == 0)
            {
                WebAPILoger.Error(string.Format("stationID={0}，StationName={1}，获取电费时，没有获取到有效电费信息。", station.StationId, station.StationName));
                return null;
            }

            var todayStrategy = todayStrategyList.OrderByDescending(p => p.First().useTime).First();

            return todayStrategy;
        }
        /// <summary>
        /// Returns the price of the latest-starting entry at or before now, and Int32.MaxValue when
        /// the list is null, empty or has nothing started yet.
        /// </summary>
        double GetTodayServiceFee(List<ServicePrice> serviceFeeList)
        {
            if (serviceFeeList == null || !serviceFeeList.Any())
            {
                return Int32.MaxValue;
            }
            var todayStrategyList = serviceFeeList.Where(p => p.startTime <= DateTime.Now).ToList();
            if (todayStrategyList == null || !todayStrategyList.Any())
            {
                return Int32.MaxValue;
            }
            return todayStrategyList.OrderByDescending(p => p.startTime).First().price;
        }

        /// <summary>
        /// Turns one day's electricity periods into strategy periods by adding the single service
        /// fee to each price, multiplying by 1000 and truncating: 0.8 + 0.4 gives 1200. Null or
        /// empty input returns null, not an empty list.
        /// </summary>
        List<StrategyInfo> CreateChargeStrategy(List<Price> electricityFee, double serviceFee)
        {
            List<StrategyInfo> chargeStrategy = new List<StrategyInfo>();
            if (electricityFee == null || electricityFee.Count == 0)
            {
                return null;
            }

            foreach (Price price in electricityFee)
            {
                StrategyInfo strategy = new StrategyInfo();
                STimeInfo startTime = new STimeInfo(price.startTime.Hours, price.startTime.Minutes, price.startTime.Seconds, true);
                STimeInfo endTime = new STimeInfo(price.endTime.Hours, price.endTime.Minutes, price.endTime.Seconds, true);
                strategy.StartTime = startTime;
                strategy.EndTime = endTime;
                strategy.Price = (int)((price.price + serviceFee) * 1000);
                strategy.Valid = true;
                chargeStrategy.Add(strategy);
            }

            return chargeStrategy;
        }

        /// <summary>
        /// Starts charging for a new session and, only when the start succeeds, saves it:
        /// DeviceInfo and the user's ChargingDevice list, PaymentType, SystemChargingDevice and
        /// ActiveOrder. A reverse-docked connector that fails to start is refunded and true is
        /// returned. A local connector starts only from gun status 初始化 when not blacklisted;
        /// otherwise it returns false without refunding.
        /// </summary>
        private bool ChargeAndSaveOrderInfo(WXDeviceInfo newDeviceInfo, RedisHelper redis)
        {
            bool chargeResult = false;
            RedisHelper redis12 = new RedisHelper(12);

            bool isReverseGunMap = redis12.HashExists("ReverseGunMap", newDeviceInfo.DeviceCode);
            //反向对接启动充电
            if (isReverseGunMap)
            {
                // The reverse start rethrows its exceptions, so a failure inside it propagates out
                // of this method rather than reaching the refund below.
                chargeResult = XiaojuDeviceStartCharge(newDeviceInfo.DeviceCode, newDeviceInfo.OrderID);
                if (chargeResult)
                    WebAPILoger.Info(string.Format("反向对接启动充电完成，reviceCode={0}", newDeviceInfo.DeviceCode));
                else
                {
                    WXRefund refundParameter = new WXRefund();
                    refundParameter.Transaction_id = newDeviceInfo.Transaction_id;
                    refundParameter.Out_trade_no = newDeviceInfo.Out_trade_no;
                    refundParameter.PaymentType = newDeviceInfo.PaymentType;
                    refundParameter.Refund_fee = newDeviceInfo.Total_fee;
                    refundParameter.Total_fee = newDeviceInfo.Total_fee;
                    refundParameter.CompanyID = newDeviceInfo.CompanyID;
                    refundParameter.DeviceCode = newDeviceInfo.DeviceCode;
                    refundParameter.appname = newDeviceInfo.appname;
                    RefundFuwushang(refundParameter);

                    WebAPILoger.Error(string.Format("ChargeAndSaveOrderInfo:小桔设备启动失败，具体原因参考ChargeStart日志文件。退款。transaction_id={0},deviceCode={1},total_fee={2}.", refundParameter.Transaction_id, refundParameter.DeviceCode, refundParameter.Total_fee));

                    // True after queuing the refund, so the payment counts as handled even though
                    // nothing charges.
                    return true;

                }
            }
            else
            {
                ChargeLogic chargeLogic = new ChargeLogic();

                int gunstatus = chargeLogic.GetGunStatus(newDeviceInfo.DeviceCode);
                RedisHelper redis5 = new RedisHelper(5);
                //2 为空闲可充电状态。
                if ((gunstatus == (int)EnumGunStatus.初始化) && IsUsable(newDeviceInfo.DeviceCode))
                {
                    chargeResult = Charge(newDeviceInfo);
                    WebAPILoger.Info(string.Format("启动充电完成，chargeResult={0}！reviceCode={1}", chargeResult, newDeviceInfo.DeviceCode));

                    Log.Info(string.Format("启动充电完成。，chargeResult={0}！reviceCode={1}", chargeResult, newDeviceInfo.DeviceCode), "success");
                }
                else
                {
                    WebAPILoger.Error(string.Format("枪的状态非连接，无法启动充电！deviceCode={0},transation_id={1},refundFee={2},gunstate={3} 或者是黑名单", newDeviceInfo.DeviceCode, newDeviceInfo.Transaction_id, newDeviceInfo.RefundFee, gunstatus));
                }
            }

            if (chargeResult)
            {
                // SaveOrderInfo writes DeviceInfo, the record later notifications compare against.
                // Until this runs, a concurrent notification for the connector still sees the
                // previous session.
                SaveOrderInfo(newDeviceInfo, redis);

                SendPaymentType(newDeviceInfo);

                SaveChargeingDevice(newDeviceInfo.DeviceCode);
                SaveActiveOrderRedis(newDeviceInfo);
                // Only the log line differs by type: 银商 payments report merOrderId and
                // targetOrderId in the transaction fields.
                switch (newDeviceInfo.PaymentType)
                {
                    case EnumPaymentType.小程序微信:
                        WebAPILoger.Info(string.Format("PayNotify startChargeResult=真,deviceCode={0},nickName={1},total_fee={2},transaction_id={3},out_trade_no={4},OrderID={5}", newDeviceInfo.DeviceCode, newDeviceInfo.NickName, newDeviceInfo.Total_fee, newDeviceInfo.Transaction_id, newDeviceInfo.Out_trade_no, newDeviceInfo.OrderID));
                        break;
                    case EnumPaymentType.银商支付宝:
                    case EnumPaymentType.银商小程序:
                    case EnumPaymentType.银商云闪付:
                    case EnumPaymentType.银商微信:
                        WebAPILoger.Info(string.Format("PayNotify startChargeResult=真,deviceCode={0},nickName={1},total_fee={2},transaction_id={3},out_trade_no={4},OrderID={5}", newDeviceInfo.DeviceCode, newDeviceInfo.NickName, newDeviceInfo.Total_fee, newDeviceInfo.merOrderId, newDeviceInfo.targetOrderId, newDeviceInfo.OrderID));
                        break;

                    case EnumPaymentType.威富通云闪付:

                        break;
                    case EnumPaymentType.威富通微信:

                        break;
                    default:
                        break;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// ActiveOrder is keyed by device code (selector 3), so each new session replaces the
        /// connector's previous entry. StartTime must parse under the current culture, and the
        /// "yyyy-MM-dd HH:mm:ss" text written by CreateCurrentDeviceInfo does.
        /// </summary>
        private void SaveActiveOrderRedis(WXDeviceInfo deviceinfo)
        {
            ActiveOrder activeOrder = new ActiveOrder();
            activeOrder.orderid = deviceinfo.OrderID;
            activeOrder.starttime = DateTime.Parse(deviceinfo.StartTime);
            activeOrder.devicecode = deviceinfo.DeviceCode;
            activeOrder.userid = deviceinfo.Openid;
            activeOrder.stationcode = deviceinfo.StationID;
            RedisHelper redis3 = new RedisHelper(3);
            redis3.HashSet<ActiveOrder>("ActiveOrder", deviceinfo.DeviceCode, activeOrder);
        }

        /// <summary>
        /// Keeps one list of charging device codes under the single field "1" of
        /// SystemChargingDevice. It reads, adds and writes back, and skips the write when the code
        /// is already listed.
        /// </summary>
        public void SaveChargeingDevice(string deviceCode)
        {
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            List<string> systemChargingDevice_list = redis.HashGet<List<string>>("SystemChargingDevice", "1");
            if (systemChargingDevice_list == null)
            {
                systemChargingDevice_list = new List<string>();
            }
            if (!systemChargingDevice_list.Contains(deviceCode))
            {
                systemChargingDevice_list.Add(deviceCode);
                redis.HashSet<List<string>>("SystemChargingDevice", "1", systemChargingDevice_list);
            }
        }

        //小程序支付保存
        private void SaveWXOrder(string mch_id, string openid, string nickname, string orderid, string devicecode, string transaction_id, string out_trade_no, int totalfee, long time_end, EnumPaymentType paymentType, string companyID, string appname)
        {
            // Inserts one lco_wxorder row per transaction_id, with refundfee starting NULL. An
            // existing row ends the method quietly. A failed insert is retried once in the catch
            // block with the same values before being logged. Errors inside the insert are not
            // rethrown.
            string stationID = "";
            LCO_Station station = wxWebAPI.Common.WechatUtility.GetStation(devicecode);
            if (station != null)
            {
                stationID = station.StationId;
            }
           
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                string sql = @"INSERT INTO dbo.lco_wxorder (mch_id, stationid, openid, nickname, orderid, devicecode, transaction_id, out_trade_no, totalfee, refundfee, time_end,appname) 
                        VALUES (@mch_id, @stationid, @openid, @nickname, @orderid, @devicecode, @transaction_id, @out_trade_no, @totalfee, @refundfee, @time_end,@appname) ";



                try
                {
                    // This existence check makes repeated notifications for the same payment leave
                    // a single row.
                    string sql1 = "SELECT 1 FROM lco_wxorder WHERE transaction_id=@transaction_id";
                    DynamicParameters p1 = new DynamicParameters();
                    p1.Add("@transaction_id", transaction_id, null, null, null, null, null);

                    //订单已存在时不再插入，避免重复通知导致重复入库。
                    var firstRow = conn.QueryFirstOrDefault(sql1, p1);
                    if (firstRow != null)
                    {
                        return;
                    }

                    DynamicParameters p = new DynamicParameters();
                    p.Add("@mch_id", mch_id, null, null, null, null, null);
                    p.Add("@stationid", stationID, null, null, null, null, null);
                    p.Add("@openid", openid, null, null, null, null, null);
                    p.Add("@nickname", nickname, null, null, null, null, null);
                    p.Add("@orderid", orderid, null, null, null, null, null);
                    p.Add("@devicecode", devicecode, null, null, null, null, null);
                    p.Add("@transaction_id", transaction_id, null, null, null, null, null);
                    p.Add("@out_trade_no", out_trade_no, null, null, null, null, null);
                    p.Add("@totalfee", totalfee, null, null, null, null, null);
                    p.Add("@refundfee", null, null, null, null, null, null);
                    p.Add("@time_end", time_end, null, null, null, null, null);
                    p.Add("@appname", appname, null, null, null, null, null);

                    IDbCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = 180;
                    int affectedRowNum = conn.Execute(sql, p);

                    // A row count other than 1 is turned into an exception so that the catch block
                    // below retries.
                    if (affectedRowNum != 1)
                    {
                        Log.Info("", string.Format("SaveWXOrder插入失败。affectedRowNum={0},orderid={1},devicecode={2},total_fee={3},transaction_id={4},out_trade_no={5},time_end={6}。", affectedRowNum, orderid, devicecode, totalfee, transaction_id, out_trade_no, time_end));
                        throw new Exception("SaveWXOrder Exception with param");
                    }
                }
                catch (Exception ex)
                {
                    // The retry checks for an existing row first, so a row saved in the meantime
                    // ends the method without a second insert.
                    try
                    {
                        //服务商退款或未能接受到通知的订单不能入库的问题
                        string sql1 = "SELECT 1 FROM lco_wxorder WHERE transaction_id=@transaction_id";
                        DynamicParameters p1 = new DynamicParameters();
                        p1.Add("@transaction_id", transaction_id, null, null, null, null, null);
                        //执行插入之前的判断，用于退款时关联流水
                        var firstRow = conn.QueryFirstOrDefault(sql1, p1);
                        if (firstRow != null)
                        {
                            return;
                        }

                        DynamicParameters p = new DynamicParameters();
                        p.Add("@mch_id", mch_id, null, null, null, null, null);
                        p.Add("@stationid", stationID, null, null, null, null, null);
                        p.Add("@openid", openid, null, null, null, null, null);
                        p.Add("@nickname", nickname, null, null, null, null, null);
                        p.Add("@orderid", orderid, null, null, null, null, null);
                        p.Add("@devicecode", devicecode, null, null, null, null, null);
                        p.Add("@transaction_id", transaction_id, null, null, null, null, null);
                        p.Add("@out_trade_no", out_trade_no, null, null, null, null, null);
                        p.Add("@totalfee", totalfee, null, null, null, null, null);
                        p.Add("@refundfee", null, null, null, null, null, null);
                        p.Add("@time_end", time_end, null, null, null, null, null);
                        p.Add("@appname", appname, null, null, null, null, null);

                        IDbCommand cmd = conn.CreateCommand();
                        cmd.CommandTimeout = 180;
                        int affectedRowNum = conn.Execute(sql, p);

                        if (affectedRowNum != 1)
                        {
                            WebAPILoger.Error(string.Format("SaveWXOrder插入失败,使用参数param2。affectedRowNum={0},orderid={1},devicecode={2},total_fee={3},transaction_id={4},out_trade_no={5},time_end={6}。", affectedRowNum, orderid, devicecode, totalfee, transaction_id, out_trade_no.Substring(10, 18), time_end));
                            throw new Exception("SaveWXOrder Exception with param2");
                        }
                    }
                    catch (Exception ex2)
                    {
                        WebAPILoger.Error(string.Format("SaveWXOrder插入异常。,orderid={0},devicecode={1},total_fee={2},transaction_id={3},out_trade_no={4},time_end={5}。", orderid, devicecode, totalfee, transaction_id, out_trade_no, time_end), ex2);
                    }
                }
            }
        }

        //银商支付保存
        private void SaveUMSOrder(string mch_id, string openid, string nickname, string orderid, string devicecode, string targetOrderId, string merOrderId, int totalfee, long time_end, EnumPaymentType paymentType, string companyID, string tid)
        {
            // Same insert-once pattern as SaveWXOrder for the 银商 types, keyed by merOrderId in
            // lco_umsorder. targetOrderId receives the transaction id and merOrderId the
            // out_trade_no. A failed station lookup leaves stationid empty instead of stopping the
            // insert.
            string stationID = "";
            try
            {
                stationID = wxWebAPI.Common.WechatUtility.GetStation(devicecode).StationId;
            }
            catch (Exception ex)
            {
            }

            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                string sql = @"INSERT INTO dbo.lco_umsorder (mid, stationid, openid, nickname, devicecode, targetOrderId, merOrderId, totalfee, time_end,paymentType,companyid,tid) 
                        VALUES (@mch_id, @stationid, @openid, @nickname, @devicecode, @targetOrderId, @merOrderId, @totalfee, @time_end,@paymentType,@companyid,@tid) ";

                try
                {                              
                    string sql1 = "SELECT 1 FROM lco_umsorder WHERE merOrderId=@merOrderId";
                    DynamicParameters p1 = new DynamicParameters();
                    p1.Add("@merOrderId", merOrderId, null, null, null, null, null);
                    var firstRow = conn.QueryFirstOrDefault(sql1, p1);
                    if (firstRow != null)
                    {
                        return;//DB中已存在，不再向下执行
                    }

                    DynamicParameters p = new DynamicParameters();
                    p.Add("@mch_id", mch_id, null, null, null, null, null);
                    p.Add("@stationid", stationID, null, null, null, null, null);
                    p.Add("@openid", openid, null, null, null, null, null);
                    p.Add("@nickname", nickname, null, null, null, null, null);
                    p.Add("@orderid", orderid, null, null, null, null, null);
                    p.Add("@devicecode", devicecode, null, null, null, null, null);
                    p.Add("@merOrderId", merOrderId, null, null, null, null, null);
                    p.Add("@targetOrderId", targetOrderId, null, null, null, null, null);
                    p.Add("@totalfee", totalfee, null, null, null, null, null);
                    p.Add("@companyid", companyID, null, null, null, null, null);
                    p.Add("@time_end", time_end, null, null, null, null, null);
                    p.Add("@tid", tid, null, null, null, null, null);
                    p.Add("@paymentType", paymentType, null, null, null, null, null);

                    IDbCommand cmd = conn.CreateCommand();
                    cmd.CommandTimeout = 180;
                    int affectedRowNum = conn.Execute(sql, p);

                    if (affectedRowNum != 1)
                    {
                        Log.Info("insert", "fail");
                        WebAPILoger.Error(string.Format("SaveUMSOrder插入失败。mch_id = {0},affectedRowNum={1},devicecode={2},total_fee={3},merOrderId={4},targetOrderId={5},time_end={6}。", mch_id, affectedRowNum, devicecode, totalfee, merOrderId, targetOrderId, time_end));
                        throw new Exception("SaveWXOrder Exception with param");
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        //服务商退款或未能接受到通知的订单不能入库的问题
                        string sql1 = "SELECT 1 FROM lco_umsorder WHERE merOrderId=@merOrderId";
                        DynamicParameters p1 = new DynamicParameters();
                        p1.Add("@merOrderId", merOrderId, null, null, null, null, null);
                        //执行插入之前的判断，用于退款时关联流水
                        var firstRow = conn.QueryFirstOrDefault(sql1, p1);
                        if (firstRow != null)
                        {
                            return;
                        }

                        DynamicParameters p = new DynamicParameters();
                        p.Add("@mch_id", mch_id, null, null, null, null, null);
                        p.Add("@stationid", stationID, null, null, null, null, null);
                        p.Add("@openid", openid, null, null, null, null, null);
                        // The retry stores the fixed text "nickname" in place of the caller's
                        // nickname; the other values match the first attempt.
                        p.Add("@nickname", "nickname", null, null, null, null, null);
                        p.Add("@devicecode", devicecode, null, null, null, null, null);
                        p.Add("@merOrderId", merOrderId, null, null, null, null, null);
                        p.Add("@targetOrderId", targetOrderId, null, null, null, null, null);
                        p.Add("@totalfee", totalfee, null, null, null, null, null);
                        p.Add("@refundfee", null, null, null, null, null, null);
                        p.Add("@time_end", time_end, null, null, null, null, null);
                        p.Add("@companyid", companyID, null, null, null, null, null);
                        p.Add("@tid", tid, null, null, null, null, null);
                        p.Add("@paymentType", paymentType, null, null, null, null, null);

                        IDbCommand cmd = conn.CreateCommand();
                        cmd.CommandTimeout = 180;
                        int affectedRowNum = conn.Execute(sql, p);

                        if (affectedRowNum != 1)
                        {
                            WebAPILoger.Error(string.Format("SaveUMSOrder插入失败,使用参数param2。affectedRowNum={0},mch_id = {1},devicecode={2},total_fee={3},merOrderId={4},targetOrderId={5},time_end={6}。", affectedRowNum, mch_id, devicecode, totalfee, merOrderId, targetOrderId, time_end));
                            throw new Exception("SaveWXOrder Exception with param2");
                        }
                    }
                    catch (Exception ex2)
                    {
                        WebAPILoger.Error(string.Format("SaveUMSOrder插入异常。 mch_id = {0},devicecode={1},total_fee={2},merOrderId={3},targetOrderId={4},time_end={5}。", mch_id, devicecode, totalfee, merOrderId, targetOrderId, time_end), ex2);
                    }
                }

            }


        }

        /// <summary>
        /// Writes the session's payment details to the PaymentType hash (selector 6), keyed by
        /// device code and replacing the previous entry. For card sessions Openid, and so CardID,
        /// is the combined "cardid|openid" text.
        /// </summary>
        private void SendPaymentType(WXDeviceInfo wxDeviceInfo)
        {
            RedisHelper redis = new RedisHelper(6);

            DevicePaymentType devicePaymentType = new DevicePaymentType();
            devicePaymentType.DeviceCode = wxDeviceInfo.DeviceCode;
            devicePaymentType.Openid = wxDeviceInfo.Openid;
            devicePaymentType.OrderID = wxDeviceInfo.OrderID;
            devicePaymentType.Overmoney = wxDeviceInfo.Total_fee;
            devicePaymentType.PaymentType = wxDeviceInfo.PaymentType;
            devicePaymentType.CardID = wxDeviceInfo.Openid; //返利卡功能，充电结束数据传送用充电卡卡号。
            redis.HashSet<DevicePaymentType>("PaymentType", devicePaymentType.DeviceCode, devicePaymentType);

        }

        /// <summary>
        /// Pushes "deviceCode|status|subtype" onto the GunStatus list. A gun number above 180 marks
        /// DC: "12345678|181" gives 直流充电枪 and "12345678|01" gives 交流充电枪. A code without '|' or with
        /// a non-numeric suffix throws.
        /// </summary>
        private void SendGunStatusMessage(string deviceCode, EnumGunStatus gunStatus)
        {
            EnumSubDeviceType subDeviceType = int.Parse(deviceCode.Split('|')[1]) > 180 ? EnumSubDeviceType.直流充电枪 : EnumSubDeviceType.交流充电枪;

            RedisHelper redis3 = new RedisHelper(3);
            string message = string.Format("{0}|{1}|{2}", deviceCode, (int)gunStatus, (int)subDeviceType);

            redis3.ListRightPush<string>("GunStatus", message);
        }


        /// <summary>
        /// 保存时间等订单需要保存的信息
        /// </summary>
        /// <param name="newDeviceInfo"></param>
        /// <param name="redis"></param>
        /// <returns></returns>
        private bool SaveOrderInfo(WXDeviceInfo newDeviceInfo, RedisHelper redis)
        {
            // OpenID keeps one device code per user, so a user with two sessions keeps only the
            // latest there, while ChargingDevice below keeps all of them.
            redis.HashSet<string>("OpenID", newDeviceInfo.Openid, newDeviceInfo.DeviceCode);

            try
            {
                List<string> chargeingDevice = new List<string>();
                string userId = "";
                // Chooses the ChargingDevice key from openid. An 11-character value is used as is.
                // "x|y" with an 11-character y uses y. Anything else uses its last 28 characters,
                // so "cardid|openid" with a 28-character openid keys by that openid. A shorter
                // value matching no rule throws, and the catch logs it.
                if (newDeviceInfo.Openid.Length == 11)
                {
                    userId = newDeviceInfo.Openid;
                }
                //IC卡用户，openid不再是微信公众号建立。
                else if (newDeviceInfo.Openid.ToArray().Contains('|') && (newDeviceInfo.Openid.Split('|')[1]).Length == 11)
                {
                    userId = newDeviceInfo.Openid.Split('|')[1];
                }
                else
                {
                    userId = newDeviceInfo.Openid.Substring(newDeviceInfo.Openid.Length - 28, 28);
                }
                chargeingDevice = redis.HashGet<List<string>>("ChargingDevice", userId);
                if (chargeingDevice == null)
                {
                    chargeingDevice = new List<string>();
                }

                if (!chargeingDevice.Contains(newDeviceInfo.DeviceCode))
                {
                    chargeingDevice.Add(newDeviceInfo.DeviceCode);
                }
                redis.HashSet<List<string>>("ChargingDevice", userId, chargeingDevice);
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("SaveOrderInfo 写入chargingDevice fail. Openid={0}, deviceCode={1}", newDeviceInfo.Openid, newDeviceInfo.DeviceCode), ex);
            }


            // Written last and outside the try, so DeviceInfo is saved even when ChargingDevice
            // fails; the method always returns true.
            redis.HashSet<WXDeviceInfo>("DeviceInfo", newDeviceInfo.DeviceCode, newDeviceInfo);
            return true;
        }

        /// <summary>
        /// Builds the start request from the session and posts it to the control API, returning
        /// that call's success flag.
        /// </summary>
        private bool Charge(WXDeviceInfo newDeviceInfo)
        {
            ChargeApplyInfo chargeApply = GetStartChargeApply(newDeviceInfo);

            return StartCharge(chargeApply);
        }

        /// <summary>
        /// 功能：得到开始充电申请
        /// </summary>
        /// <param name="newDeviceInfo">设备信息</param>
        /// <returns>开始充电申请信息</returns>
        private ChargeApplyInfo GetStartChargeApply(WXDeviceInfo newDeviceInfo)
        {
            // MarkID and OrderID both carry the session's order id. CommonBalance uses the same
            // tenfold Total_fee as RemainingFee, and the discharge list is always empty with a
            // count of 0.
            ChargeApplyInfo apply = new ChargeApplyInfo();
            apply.MarkID = newDeviceInfo.OrderID;
            apply.StationCode = newDeviceInfo.StationCode;
            apply.DeviceCode = newDeviceInfo.DeviceCode;
            apply.ControlID = (int)EnumControlID.启动;
            apply.UserID = newDeviceInfo.Openid;
            apply.UserName = newDeviceInfo.NickName;
            apply.OrderID = newDeviceInfo.OrderID;
            apply.ChargeType = 1;//开始方式
            apply.Value = 0;
            apply.ValueDes = "";
            apply.Arrearage = 0;
            apply.CommonBalance = newDeviceInfo.Total_fee * 10;

            apply.ChargeList = newDeviceInfo.ChargeStrategy;
            // ChargeCount must equal the number of entries in ChargeList, so both come from the
            // same list.
            apply.ChargeCount = newDeviceInfo.ChargeStrategy.Count;
            apply.DischargeList = new List<StrategyInfo>();
            apply.DischargeCount = apply.DischargeList.Count;
            return apply;
        }

        /// <summary>
        /// The URL is ControlAPI followed directly by "StartCharge"; the result is SendControl's
        /// success flag.
        /// </summary>
        private bool StartCharge(ChargeApplyInfo apply)
        {
            string uri = ControlAPI + "StartCharge";

            WebAPILoger.Info("StartCharge 开始充电指令");

            return SendControl(apply, uri);

        }

        /// <summary>
        /// Posts postData as UTF-8 JSON with an explicit Content-Length and waits on the result
        /// synchronously. Success means the reply's code field reads "1"; anything else logs its
        /// error field. A non-JSON body or a missing field throws to the caller.
        /// </summary>
        private bool SendControl(object postData, string uri)
        {
            bool result = false;
            string apiResult = "";
            // A new HttpClient is created for each call and disposed when the call ends.
            using (HttpClient httpClient = new HttpClient())
            {
                string jsonString = JsonConvert.SerializeObject(postData);
                Log.Info("SendControl jsonString = " + jsonString, "");
                WebAPILoger.Debug("SendControl jsonString = " + jsonString);
                byte[] buffer = Encoding.UTF8.GetBytes(jsonString);
                using (StreamContent content = new StreamContent(new MemoryStream(buffer)))
                {
                    content.Headers.ContentLength = buffer.Length;
                    content.Headers.ContentType =
                        new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    // .Result blocks the request thread until the response and its body are fully
                    // read.
                    HttpResponseMessage response = httpClient.PostAsync(uri, content).Result;
                    apiResult = response.Content.ReadAsStringAsync().Result;
                    WebAPILoger.Debug("SendControl apiResult = " + apiResult);
                }
            }

            JObject jo = JObject.Parse(apiResult);

            // Compares text, so a numeric 1 and a string "1" both count as success.
            if (jo.GetValue("code").ToString() == 1.ToString())
            {
                WebAPILoger.Info("SendControl SUCCESS");

                result = true;
            }
            else
            {
                WebAPILoger.Error("SendControl ERROR, error message = " + jo.GetValue("error").ToString());
            }

            return result;
        }

        /// <summary>
        /// Parses time_end as local yyyyMMddHHmmss and returns true when now is more than two
        /// minutes past it: ...120000 checked at ...120201 is late, at ...120200 is not. A value
        /// that fails to parse logs and returns false, and a time in the future is never late.
        /// </summary>
        public bool IsTimeOutNotify(long wxtime_end)
        {           
            var start = DateTime.Now;
            bool result = false;
            try
            {
                DateTime end = DateTime.ParseExact(wxtime_end.ToString(), "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                if (start.Subtract(end).TotalMinutes > 2)
                {
                    result = true;
                }

            }
            catch (Exception ex)
            {
                WebAPILoger.Error("判断是否超过了通知时效出错", ex);

            }

            return result;
        }

        /// <summary>
        /// Rounds to the nearest second through Convert.ToInt64 rather than truncating.
        /// </summary>
        public string GenerateTimeStamp()
        {

            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// 32 hex digits without hyphens; also used for refund and login tokens.
        /// </summary>
        public string GenerateNonceStr()
        {
            return Guid.NewGuid().ToString("N");
        }

        //out_trade_no 28位长度
        private string GenerateOutTradeNo(string sub_MCHID)
        {
            // The length is the MCHID length plus 18, so the 28 noted above holds for a
            // 10-character sub-merchant id.
            string orderID = GenerateOrderID();
            return string.Format("{0}{1}", sub_MCHID, orderID);
        }

        /// <summary>
        /// 生成时间加随机数的订单号
        /// </summary>
        /// <returns></returns>
        private string GenerateOrderID()
        {
            // Twelve digits of local time (yyMMddHHmmss) plus three random bytes as six uppercase
            // hex digits, 18 characters in all. Two ids made in the same second match only if the
            // random bytes match, a 1 in 16,777,216 chance.
            string orderID;
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] intArray = new byte[3];
            rng.GetBytes(intArray);
            orderID = string.Format("{0}{1}", DateTime.Now.ToString("yyMMddHHmmss"), BitConverter.ToString(intArray).Replace("-", ""));
            return orderID;
        }

        /// <summary>
        /// 根据服务商公司编号得到子商户的公众服务号和商户号
        /// </summary>
        /// <param name="companyID"></param>
        /// <returns></returns>
        public WXSubMCHInfo GetSubAPPIDandMCHID(string companyID)
        {
            // Throws on a null or empty company id, but only logs when the SubMCH entry is missing
            // or lacks MCHID and still returns it. Callers may therefore get null or an entry with
            // an empty MCHID.
            if (string.IsNullOrEmpty(companyID))
            {
                WebAPILoger.Error(string.Format("GetSubAPPIDandMCHID companyID长度不足,companyID={0}。", companyID));
                throw new Exception("companyID长度不足。");
            }
            RedisHelper redis15 = new RedisHelper(15, RedisConnectionString);
            WXSubMCHInfo wxSubMCHInfo = redis15.HashGet<WXSubMCHInfo>("SubMCH", companyID);
            if (wxSubMCHInfo == null || string.IsNullOrEmpty(wxSubMCHInfo.MCHID))
            {
                WebAPILoger.Error(string.Format("GetSubAPPIDandMCHID companyID={0},子商户信息不存在", companyID));
            }

            return wxSubMCHInfo;
        }


        /// <summary>
        /// Reads a notification with the second key and checks only return_code. It splits attach
        /// on '|' as companyID|nickName and logs the data, records nothing, and acknowledges with
        /// SUCCESS and OK. An attach without '|' makes the [1] index throw.
        /// </summary>
        public string WXMINAPayNotifyTest()
        {
            WXResultNotify notify = new WXResultNotify();

            WXPayData notifyData = notify.GetNotifyData("YOUR_SP_API_KEY_2");

            if (notifyData.GetValue("return_code").ToString() == "SUCCESS")
            {
                string openid = notifyData.GetValue("openid").ToString();

                string sub_openid = notifyData.GetValue("sub_openid").ToString();
                int total_fee = int.Parse(notifyData.GetValue("total_fee").ToString());
                string attach = notifyData.GetValue("attach").ToString();
                string companyID = attach.Split('|')[0];
                string nickName = attach.Split('|')[1];

                string device_info = notifyData.GetValue("device_info").ToString();
                string deviceCode = device_info.Split('|')[0];
                string transaction_id = notifyData.GetValue("transaction_id").ToString();

                string out_trade_no = notifyData.GetValue("out_trade_no").ToString();
                long time_end = long.Parse(notifyData.GetValue("time_end").ToString());

                NotificationLoger.Debug(string.Format("notifyData.ToXml()={0}", notifyData.ToXml()));

                return "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[OK]]></return_msg></xml>";
            }
            else
            {
                return "";
            }
        }

        public string test()
        {
            return "";

        }

        /// <summary>
        /// 小程序获取个人会员卡信息的方法
        /// </summary>
        /// <param name="userToken"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        public IEnumerable<CardInfo> GetCardInfoByApplet(string userToken, string deviceCode)
        {
            // Lists the member cards a user may use at the station of deviceCode. These are cards
            // owned by customers with the user's phone plus cards whose usable-phone text contains
            // it, kept only for the station's company, with the Redis frozen amount added. An
            // unknown token throws. Later failures are logged and the cards collected so far are
            // returned.
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            RedisHelper charge = new RedisHelper(6);

            List<CardInfo> cardinfo = new List<CardInfo>();
            List<string> businessCard = new List<string>();
            string openid = WechatUtility.GetOpenIDByUserToken(userToken);

            if (string.IsNullOrEmpty(openid))
            {

                if (string.IsNullOrEmpty(openid))
                {
                    throw new Exception("Token过期，请重新登陆");
                }

            }
            // The phone comes from UserAndPhone but is replaced by openid when openid is 11
            // characters, the form used for phone-based users.
            string phone = redis.HashGetString("UserAndPhone", openid) == null ? string.Empty : redis.HashGetString("UserAndPhone", openid);

            if (openid.Length == 11)
            {
                phone = openid;
            }

            try
            {


                if (!string.IsNullOrEmpty(phone))
                {

                    using (IDbConnection conn = WechatUtility.CreateDBConnection())
                    {
                        // Amounts are stored in hundredths and divided by 100.00 on the way out,
                        // so 1234 is returned as 12.34.
                        string sql1 = @"SELECT A.overmoney/100.00 as overMoney,A.cardid,A.frozenMoney/100.00 AS frozenMoney,C.name AS companyname FROM cfg_card A,lco_customer B,lco_manufacturer C WHERE A.customerid = b.customerid AND B.phone= @phone AND B.deleteOrUser = 0 AND A.type = 1 AND A.OneMore =1 AND substring(A.cardid,1,9) = C.cardInfo ";
                        cardinfo = conn.Query<CardInfo>(sql1, new { phone = phone }).ToList();

                        // A substring match against usablePhone, so one row can list several
                        // numbers.
                        string sql3 = @"SELECT cardid FROM cfg_card_usablephone WHERE usablePhone LIKE '%' + @phone + '%'";
                        businessCard = conn.Query<string>(sql3, new { phone = phone }).ToList();

                        if (businessCard.Count > 0)
                        {
                            // Fetches the same columns for the shared card ids; a card both owned
                            // and shared appears twice in the result.
                            string sql2 = @"SELECT A.overmoney/100.00 as overMoney,A.cardid,A.frozenMoney/100.00 AS frozenMoney,C.name AS companyname FROM cfg_card A,lco_customer B,lco_manufacturer C WHERE A.customerid = b.customerid AND    B.deleteOrUser = 0 AND A.type = 1 AND A.OneMore =1 AND substring(A.cardid,1,9) = C.cardInfo AND A.cardid IN @cardids";
                            cardinfo.AddRange(conn.Query<CardInfo>(sql2, new { cardids = businessCard }).ToList<CardInfo>());
                        }
                    }

                    string businessid = wxWebAPI.Common.WechatUtility.GetStationId(deviceCode);
                    LCO_Station station = redis.HashGet<LCO_Station>("Station", businessid);
                    string companyid = station.CompanyID;
                    // Keeps only cards whose first nine characters equal the station's CompanyID,
                    // the same prefix the queries join on.
                    cardinfo.RemoveAll(d => d.cardid.Substring(0, 9) != companyid);

                    foreach (CardInfo card in cardinfo)
                    {
                        if (card.cardid.Substring(0, 9) != companyid)
                        {

                            continue;
                        }
                        string frozenMoney = charge.HashGetString("FrozenMoney", card.cardid);//小程序冻结金额是分 电厅是元所以除以100
                        if (frozenMoney != null)
                        {
                            // The Redis value is divided by 100 and added to the database amount,
                            // so 500 in Redis plus 3.00 from the database gives 8.00.
                            card.frozenMoney = double.Parse(frozenMoney) / 100 + card.frozenMoney;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("GetCardInfoByApplet phone={0} 获取卡信息异常", phone));
            }



            return cardinfo;
        }

        /// <summary>
        /// 会员卡申请
        /// </summary>
        /// <param name="applycard"></param>
        /// <returns></returns>
        public bool ApplyCard(wxWebAPI.Models.cardapplet.CardOfApply applycard)
        {
            // Requests a new card at the device's station. Returns false for null input, an
            // unknown token or station, or a user with no stored phone; otherwise returns
            // insertIntoDB's result with the station's company id.
            bool result = false;
            if (applycard == null)
            {
                return result;
            }
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            string businessid = wxWebAPI.Common.WechatUtility.GetStationId(applycard.deviceCode);
            LCO_Station station = redis.HashGet<LCO_Station>("Station", businessid);
            string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(applycard.userToken);
            if (string.IsNullOrEmpty(openid) || station == null)
            {
                return result;
            }

            string phone = redis.HashGetString("UserAndPhone", openid) == null ? string.Empty : redis.HashGetString("UserAndPhone", openid);

            if (!string.IsNullOrEmpty(phone))
            {
                string companyid = station.CompanyID;
                result = insertIntoDB(companyid, phone, applycard.deviceCode, applycard.name, applycard.carPlate, applycard.cardType);
            }
            return result;
        }

        /// <summary>
        /// 微信会员服务，普通用户申请变更会员卡类型
        /// </summary>
        /// <param name="companyid"></param>
        /// <param name="phone"></param>
        /// <param name="deviceCode"></param>
        /// <param name="name"></param>
        /// <param name="carPlate"></param>
        /// <param name="cardType"></param>
        /// <returns></returns>
        public bool insertIntoDB(string companyid, string phone, string deviceCode, string name, string carPlate, string cardType)
        {
            // Allocates the next card id from the highest existing id ending in WX. It drops that
            // id's last two characters, adds one and appends cardType, so a maximum of 12345678WX
            // with cardType "WX" gives 12345679WX. The card and customer rows go in one
            // transaction. With no existing WX card the lookup is null, which is caught and
            // returns false.
            bool result = false;
            try
            {
                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    conn.Open();
                    string sql1 = "SELECT max(cardid) FROM cfg_card WHERE cardid LIKE  '%WX'";

                    var maxCardID = conn.Query<string>(sql1).FirstOrDefault();

                    var preMin8 = maxCardID.Substring(0, maxCardID.Length - 2);

                    string cardid = (Convert.ToInt64(maxCardID.Substring(0, maxCardID.Length - 2)) + 1) + cardType;

                    // The customer id is the station id followed by the phone, and the card row
                    // points to that same customer id.
                    string customerID = wxWebAPI.Common.WechatUtility.GetStationId(deviceCode) + phone;

                    string customerName = name + "  " + carPlate;

                    using (IDbTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            string sql2 = "INSERT INTO cfg_card(cardid, customerid, overmoney, createtime, paymodel, type, password, discount, OneMore, frozenMoney) values(@cardid,@customerid,0,@createtime,1,1,123456,1,1,0)";
                            string sql3 = "INSERT INTO lco_customer (customerid,customername,phone,email,idnumber,birthday,credit,type,deleteOrUser,money,frozenMoney) VALUES(@customerid,@customername,@phone,null,@idnumber,null,0,@type,0,0,0)";
                            conn.Execute(sql2, new { cardid = cardid, customerid = customerID, createtime = DateTime.Now.ToString() }, tran);
                            // idnumber receives the current millisecond timestamp text from
                            // DateTimeToStamp.
                            conn.Execute(sql3, new { customerid = customerID, customername = customerName, phone = phone, idnumber = DateTimeToStamp(DateTime.Now), type = companyid }, tran);
                            tran.Commit();
                            result = true;
                        }
                        catch (Exception ex)
                        {
                            // Rollback undoes the card insert when the customer insert fails, so
                            // neither row remains.
                            tran.Rollback();
                            WebAPILoger.Error("insertIntoDB baicunshi异常", ex);
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error("insertIntoDB baicunshi异常", ex);
            }
            return result;
        }

        /// <summary>
        /// Milliseconds between now and the Unix epoch, with the epoch converted to local time. For
        /// local inputs the result equals Unix epoch milliseconds.
        /// </summary>
        public string DateTimeToStamp(DateTime now)
        {
            DateTime dateTimeStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            long lTime = (long)(now - dateTimeStart).TotalMilliseconds;
            return lTime.ToString();
        }
       

        /// <summary>
        /// 会员卡充值下单
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string CardPayFuwushang(wxWebAPI.Models.cardapplet.cardPayParam param)
        {
            // Top-up order for a member card. The sub-merchant comes from the card id's first nine
            // characters, and on a mismatch only one alternate mini-program APPID is accepted. An
            // empty app name is passed for paySign, which selects the same second key that
            // GetUnifiedCardResultFuwushang signs with.
            string openID = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(param.userToken);
            if (string.IsNullOrEmpty(openID))
            {
                throw new ArgumentException(string.Format("param.userToken={0},此token获取不到openid", param.userToken));
            }

            SaveIDandNickName(openID, param.nickname);
            param.nickname = "nickName";

            // A card id shorter than nine characters makes Substring throw before any order is
            // placed.
            WXSubMCHInfo wxSubMCHInfo = GetSubAPPIDandMCHID(param.cardid.Substring(0, 9));
           
            if (wxSubMCHInfo.MINA_APPID != param.APPID)
            {
                if (param.APPID == "YOUR_MINA_APPID_1")
                {
                    wxSubMCHInfo.MINA_APPSECRET = "YOUR_MINA_APPSECRET_1";
                    wxSubMCHInfo.MINA_APPID = "YOUR_MINA_APPID_1";
                }
                else
                {
                    WebAPILoger.Error(string.Format("此设备不属于此程序对应设备！param={0}", param.ToString()));
                    return "";
                }
            }


            WXPayData res = GetUnifiedCardResultFuwushang(openID, param, wxSubMCHInfo, param.cardid.Substring(0,9));


            SavePrepayID(openID, res.GetValue("prepay_id").ToString());//设置prepay_id

            return GetJsApiParametersFuwushang(res, wxSubMCHInfo,"");//获取jsAPI参数
        }

        /// <summary>
        /// Card top-up notification. It reads the data with the second key, credits total_fee to
        /// the card named in device_info through CreateCardOrderFuwushang, and acknowledges only
        /// when that returns true.
        /// </summary>
        public string WXCardPayNotifyFuwushang()
        {
            WXResultNotify notify = new WXResultNotify();

            WXPayData notifyData = notify.GetNotifyData("YOUR_SP_API_KEY_2");

            if (notifyData.GetValue("return_code").ToString() == "SUCCESS" && notifyData.GetValue("result_code").ToString() == "SUCCESS")
            {
                string openid = notifyData.GetValue("openid").ToString();
                string sub_openid = notifyData.GetValue("sub_openid").ToString();
                int total_fee = int.Parse(notifyData.GetValue("total_fee").ToString());
                string attach = notifyData.GetValue("attach").ToString();
                // Card orders carry only the company id in attach, so splitting on '|' returns it
                // whole.
                string companyID = attach.Split('|')[0];
                string nickName = WechatUtility.GetNickName(sub_openid);
              

                string cardid = notifyData.GetValue("device_info").ToString();
                string transaction_id = notifyData.GetValue("transaction_id").ToString();

                string sub_mch_id = notifyData.GetValue("sub_mch_id").ToString();//商户id

                if (CreateCardOrderFuwushang(sub_mch_id,sub_openid, total_fee, nickName, cardid, transaction_id, EnumPaymentType.小程序微信,companyID ))
                {
                    return "<xml><return_code><![CDATA[SUCCESS]]></return_code></xml>";
                }
            }

            return "";
        }

        /// <summary>
        /// Adds total_fee to the card's overmoney, treating NULL as 0, guarded per transaction_id
        /// by the CardTransaction hash. That hash is checked first and written only after an update
        /// that changed exactly one row. A card id matching no row returns false and records
        /// nothing, so a repeated notification tries again.
        /// </summary>
        public bool CreateCardOrderFuwushang(string sub_mch_id,string openid, int total_fee, string nickName, string cardid, string transaction_id, EnumPaymentType paymentType, string companyID)
        {
            bool result = false;
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            //同一笔支付（transaction_id）的重复通知不再入账
            if (redis.HashExists("CardTransaction", transaction_id))
            {
                return true;
            }

            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                try
                {
                    // total_fee is added unchanged, in the same hundredths that the read queries
                    // divide by 100.
                    string sqlUpdate = "UPDATE cfg_card SET overmoney = isnull(overmoney,0) + @total_fee WHERE cardid =@cardid ";
                    int resultUpdate = conn.Execute(sqlUpdate, new { total_fee = total_fee, cardid = cardid });
                    if(resultUpdate == 1)
                    {
                        result = true;
                        redis.HashSet<string>("CardTransaction", transaction_id, cardid);
                    }
                }
                catch(Exception e)
                {
                    WebAPILoger.Error("更新充值的金额失败" + e.ToString());
                }
            }

            return result;
        }

        /*刷卡启动充电桩充电方法*/
        public string CardStartCharge(CardCharge cardCharge)
        {

            // Starts charging with a member card and returns a status string. "-1" means the
            // balance does not exceed the database frozen amount plus the Redis one. "3" means the
            // session record could not be built. "1" means the connector is still 充电中. "0" means
            // success, and "2" covers everything else, including any exception.
            WebAPILoger.Info(string.Format("微信刷卡启动param={0}", cardCharge.ToString()));
            
            bool result = false;
            CardDetail cardinfo = new CardDetail();
            try
            {
                RedisHelper frozenMoneyDB = new RedisHelper(6);
                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    string sqlCard = "SELECT A.cardid,A.overmoney AS overMoney,A.frozenMoney AS frozenMoney  FROM cfg_card A WHERE A.OneMore = 1 AND A.type = 1 AND A.cardid=@cardid ";
                    cardinfo = conn.Query<CardDetail>(sqlCard, new { cardid = cardCharge.cardid }).FirstOrDefault();
                }

                int frozenMoney = frozenMoneyDB.HashGet<int>("FrozenMoney", cardCharge.cardid);
                // With overMoney 1000, Redis frozen 300 and database frozen 700, 1000 is not above
                // 1000, so the start is refused with "-1".
                if (cardinfo.overMoney <= frozenMoney + cardinfo.frozenMoney)
                {
                    return "-1";
                }
                string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(cardCharge.userToken);
                // All three arguments to SaveUserAndPhone are the openid itself.
                new UserLogic().SaveUserAndPhone(openid, openid, openid);
                RedisHelper redis15 = new RedisHelper(15, RedisConnectionString);

                //获取device_info,是否有充电中的充电桩
                WXDeviceInfo oldDeviceInfo = redis15.HashGet<WXDeviceInfo>("DeviceInfo", cardCharge.deviceCode);

                string companyID = redis15.HashGet<LCO_Station>("Station", wxWebAPI.Common.WechatUtility.GetStationId(cardCharge.deviceCode)).CompanyID;

                // The part before '|' is passed as the stationCode argument, matching the payment
                // path.
                string stationID = cardCharge.deviceCode.Split('|')[0];

                string orderID = GenerateOrderID();

                //增加当前设备的测量数据
                WXDeviceInfo newDeviceInfo = CreateCurrentDeviceInfo(cardCharge.cardid + "|" + openid, cardCharge.overmoney, cardCharge.nickName, cardCharge.deviceCode, stationID, "", "", 0, EnumPaymentType.微信刷卡, "",companyID, "", "", orderID);
                if (newDeviceInfo == null)
                {
                    return "3";
                }

                if (oldDeviceInfo == null)
                {
                    result = ChargeAndSaveOrderInfo(newDeviceInfo, redis15);
                }
                else if (oldDeviceInfo.Time_end >= long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss")))
                {
                    result = true;
                }
                else if (oldDeviceInfo.Time_end < long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss")))
                {
                    // A stored session still 充电中 refuses the card with "1"; otherwise charging
                    // starts for the card.
                    if (oldDeviceInfo.OrderState == EnumWXOrderState.充电中)
                    {
                        WebAPILoger.Error(string.Format("已经充电的桩再次被刷卡 orderstate = {0},gunstate = {1},deviceCode = {2}", oldDeviceInfo.OrderState, oldDeviceInfo.GunState, cardCharge.deviceCode));
                        return "1";
                    }
                    else
                    {
                        result = ChargeAndSaveOrderInfo(newDeviceInfo, redis15);
                    }
                }

                // Pushed whenever the record was built and the connector was not busy, whether or
                // not the start succeeded.
                RedisHelper redis6 = new RedisHelper(6);
                redis6.ListRightPush<string>("StartChargeByCard", cardCharge.deviceCode + "|" + cardCharge.cardid + "|40");

                SaveOrderPayment(newDeviceInfo);
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("微信刷卡启动出错 cardCharge={0}", cardCharge.ToString()), ex);
            }



            if (result == true)
                return "0";
            else
                return "2";
        }

        /// <summary>
        /// orderPaymentType is keyed by order id so the payment type of each session can be looked
        /// up later. Failures are logged and swallowed.
        /// </summary>
        private void SaveOrderPayment(WXDeviceInfo wxDeviceInfo)
        {
            try
            {
                RedisHelper redis = new RedisHelper(15, RedisConnectionString);

                orderPaymentType orderpaymenttype = new orderPaymentType();
                orderpaymenttype.DeviceCode = wxDeviceInfo.DeviceCode;
                orderpaymenttype.OrderID = wxDeviceInfo.OrderID;
                orderpaymenttype.PaymentType = wxDeviceInfo.PaymentType;
                redis.HashSet<orderPaymentType>("orderPaymentType", wxDeviceInfo.OrderID, orderpaymenttype);
            }
            catch(Exception e)
            {
                CMUServerLoger.Error("保存订单支付方式异常！" , e);
            }
        }



        /// <summary>
        /// 获取用户会员卡信息
        /// </summary>
        /// <param name="userToken"></param>
        /// <returns></returns>
        public IEnumerable<CardInfo> GetCardInfo(string userToken)
        {
            // Lists all cards for the user's phone whatever the station: owned cards plus shared
            // cards matched by phone. A Redis frozen amount, when present, replaces the database
            // value unchanged. An 11-character openid is used as the phone.
            string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(userToken);
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            RedisHelper frozenMoneyDB = new RedisHelper(6);

            string phone = redis.HashGetString("UserAndPhone", openid) == null ? string.Empty : redis.HashGetString("UserAndPhone", openid);
            if (openid.Length == 11)
            {
                phone = openid;
            }

            List<string> businessCard = new List<string>();
            List<CardInfo> cardinfo = new List<CardInfo>();
            if (!string.IsNullOrEmpty(phone))
            {
                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    string sql1 = "SELECT A.overmoney/100.00 as overMoney,A.cardid,A.frozenMoney, C.name as companyname,C.logoImageUrl as image FROM cfg_card A,lco_customer B,lco_manufacturer C WHERE A.customerid = b.customerid  AND B.deleteOrUser = 0 AND A.type = 1 AND A.OneMore =1 AND substring(A.cardid,1,9) = C.cardInfo AND B.phone=@phone ";
                    cardinfo = conn.Query<CardInfo>(sql1, new { phone = phone }).ToList();
                    string sql3 = "SELECT cardid FROM cfg_card_usablephone WHERE usablePhone LIKE '%' + @phone + '%'";
                    businessCard = conn.Query<string>(sql3, new { phone = phone }).ToList();

                    if (businessCard.Count > 0)
                    {
                        string sql2 = @"SELECT A.overmoney/100.00 as overMoney,A.cardid,A.frozenMoney/100.00 AS frozenMoney,C.name AS companyname FROM cfg_card A,lco_customer B,lco_manufacturer C WHERE A.customerid = b.customerid AND    B.deleteOrUser = 0 AND A.type = 1 AND A.OneMore =1 AND substring(A.cardid,1,9) = C.cardInfo AND A.cardid IN @cardids";
                        cardinfo.AddRange(conn.Query<CardInfo>(sql2, new { cardids = businessCard }).ToList<CardInfo>());
                    }
                }

                foreach (CardInfo card in cardinfo)
                {
                    string frozenMoney = frozenMoneyDB.HashGetString("FrozenMoney", card.cardid);//小程序冻结金额是分 电厅是元所以除以100

                    if (frozenMoney != null)
                    {
                        card.frozenMoney=double.Parse( frozenMoney);
                    }

                }
            }
            return cardinfo;
        }

        /// <summary>
        /// 获取会员卡详情
        /// </summary>
        /// <param name="cardid"></param>
        /// <returns></returns>
        public CardDetail GetCardDetails(string cardid)
        {
            // Loads one card with its company name and logo. In a single round trip it then reads
            // the company's phone and, as integral, the card's total charge and service cost. The
            // Redis frozen amount divided by 100 is added to the database value. An unknown card
            // id leaves carddetail null, so the assignments that follow throw.
            RedisHelper redis = new RedisHelper(14);
            RedisHelper redis15 = new RedisHelper(15, RedisConnectionString);
            RedisHelper frozenMoneyDB = new RedisHelper(6);

            List<Authorization_map> Ids = redis.HashGet<List<Authorization_map>>("Authorization_map", cardid.Substring(0, 9));
            CardDetail carddetail = new CardDetail();

            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                string sql = "SELECT A.cardid,A.overmoney/100.00 AS overMoney,C.name AS companyname,C.logoImageUrl AS image,A.frozenMoney/100.00 AS frozenMoney  FROM cfg_card A,lco_manufacturer C WHERE A.OneMore = 1 AND A.type = 1 AND A.cardid=@cardid AND substring(A.cardid,1,9) = C.cardInfo";
                carddetail = conn.Query<CardDetail>(sql, new { cardid = cardid }).FirstOrDefault();

                //获取运营商电话
                string sql2 = "select phone FROM lco_users WHERE CompanyID =@companyid;"
                    + "SELECT isnull(sum(chargecost+servicecost),0) "
                    + "FROM histroy_order_cost "
                    + "WHERE cardid = @cardid ";
                // QueryMultiple results are read in statement order: the phone first, then the
                // summed cost.
                using (var result = conn.QueryMultiple(sql2, new { companyid = cardid.Substring(0, 9), cardid = cardid }))
                {
                    carddetail.companyPhone = result.Read<string>().FirstOrDefault();
                    carddetail.integral = result.Read<int>().FirstOrDefault();
                }
            }

            string frozenMoney = frozenMoneyDB.HashGetString("FrozenMoney", carddetail.cardid);//小程序冻结金额是分 电厅是元所以除以100
            if (frozenMoney != null)
            {
                carddetail.frozenMoney = double.Parse(frozenMoney)/100+carddetail.frozenMoney;
            }
            return carddetail;
        }

        /// <summary>
        /// 根据卡号获得订单信息
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Order> GetOrderByCardID(string cardid, int MINID)
        {
            // Keyset paging: up to 20 orders for the card with id below MINID, latest end time
            // first. Pass 0 or less for the first page, which becomes Int32.MaxValue, then pass
            // the smallest id already received.
            if (MINID <= 0)
            {
                MINID = Int32.MaxValue;
            }

            IEnumerable<Order> orders = new List<Order>();

            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                string sqlOrde = @"SELECT TOP 20 A.id,A.userid,A.orderid,A.stationid,A.stationname,A.deviceCode,A.starttime,A.endtime,
                        A.power,A.chargecost AS ElectricityFee,A.servicecost AS ServiceFee, A.orderduration, A.endreasondesc,A.startsoc,A.endsoc,A.cardid
                        FROM histroy_order_cost A
                        WHERE A.cardid = @cardid and A.id<@minid ORDER BY endtime DESC  ";

                // Dapper buffers Query results by default, so the orders stay readable after the
                // connection is disposed.
                orders = conn.Query<Order>(sqlOrde, new { cardid = cardid, minid = MINID });
            }
            return orders;
        }

        /// <summary>
        /// 根据会员卡卡号获得企业所有的局站数据
        /// </summary>
        /// <param name="cardid"></param>
        /// <returns></returns>
        public List<LCO_Station> GetStationByCardID(string cardid)
        {
            // For the company owning the card (its first nine characters), turns each authorized
            // station id in Authorization_map into a full station. Each gets its last order time,
            // average rating, images, gun counts by type and today's fees. Ids missing from the
            // Station hash are skipped. A missing map entry makes the loop throw.
            List<LCO_Station> stationlist = new List<LCO_Station>();
            RedisHelper redisRead = new RedisHelper(14);
            RedisHelper redis15 = new RedisHelper(15, RedisConnectionString);

            List<Authorization_map> Ids = redisRead.HashGet<List<Authorization_map>>("Authorization_map", cardid.Substring(0, 9));
            foreach (Authorization_map Id in Ids)
            {
                LCO_Station station = redis15.HashGet<LCO_Station>("Station", Id.businessid);
                if (station != null)
                {
                    using (IDbConnection conn = WechatUtility.CreateDBConnection())
                    {
                        DateTime endtime = conn.Query<DateTime>("SELECT top 1 endtime FROM histroy_order_cost WHERE stationid = @stationid ORDER BY endtime desc", new { stationid = station.StationId }).FirstOrDefault();
                        station.LastSuccessTime = WechatUtility.format(endtime);
                        // Averages rate over matching fault rows, falling back to 5 when none
                        // match.
                        string sql = @"SELECT isnull(avg(rate/1.00),5) FROM lco_faults WHERE stationid = @stationid AND Auditing = 0 and iscompany = 0  AND state = 0 AND isexist = 0";
                        station.Score = conn.Query<double>(sql, new { stationid = station.StationId }).FirstOrDefault();
                        ChargeLogic charge = new ChargeLogic();
                        string[] sFilenames = charge.GetStationImage(station.StationId);
                        if (sFilenames != null)
                        {
                            station.Images = new List<string>();
                            for (int i = 0; i < sFilenames.Count(); i++)
                            {
                                // Image paths are made relative to the application folder with
                                // forward slashes, so base\img\a.jpg becomes img/a.jpg.
                                string image = sFilenames[i].Replace(AppDomain.CurrentDomain.BaseDirectory, "").Replace(@"\", @"/");
                                station.Images.Add(sFilenames[i].Replace(AppDomain.CurrentDomain.BaseDirectory, "").Replace(@"\", @"/"));
                            }
                        }
                    }
                    StationGunState stationgunstate = redis15.HashGet<StationGunState>("GunStateByStation", station.StationId);
                    // All counts reset to 0 first, so gun types the summary does not report stay
                    // at 0.
                    station.DCCount = station.DCIdleCount = station.ACSlowCount = station.ACSlowIdleCount = station.ACQuickCount = station.ACQuickIdleCount = 0;

                    if (stationgunstate != null && stationgunstate.gunState != null)
                    {
                        foreach (gunState item in stationgunstate.gunState)
                        {
                            // Gun types are matched by exact text, and a later entry of the same
                            // type overwrites an earlier one.
                            if (item.GunType == "直流")
                            {
                                station.DCCount = item.GunNum;
                                station.DCIdleCount = item.idleGun;
                            }
                            else if (item.GunType == "单相交流")
                            {
                                station.ACSlowCount = item.GunNum;
                                station.ACSlowIdleCount = item.idleGun;
                            }
                            else if (item.GunType == "三相交流")
                            {
                                station.ACQuickCount = item.GunNum;
                                station.ACQuickIdleCount = item.idleGun;
                            }

                        }
                    }
                    // These fee lookups go through ChargeLogic, not through this class's private
                    // methods of the same names.
                    station.TodayElectricFeeList = new ChargeLogic().GetTodayElectricityFee(station.StationId, DateTime.Now);
                    station.TodayServiceFeeList = new ChargeLogic().GetTodayServiceFeelist(station.StationId, DateTime.Now);
                    station.CurrentElectricFee = new ChargeLogic().GetCurrentElectricityFee(station.TodayElectricFeeList);
                    station.CurrentServiceFee = new ChargeLogic().GetCurrentServiceFee(station.TodayServiceFeeList);

                    stationlist.Add(station);
                }
            }
            return stationlist;
        }

        /// <summary>
        /// 更新手机号
        /// </summary>
        /// <param name="checkpin"></param>
        /// <returns></returns>
        public bool CheckAndUpdatePhone(CheckPin checkpin)
        {
            // Binds newPhone to the user only when the PIN stored for that number matches and was
            // sent less than 600 seconds ago: 599 seconds passes, 600 fails. LastSendTime must
            // have a value. oldPhone appears only in the error log.
            bool result = false;
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            PINInfo pinInfo = redis.HashGet<PINInfo>("PIN", checkpin.newPhone);
            string openID = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(checkpin.usertoken);
            if (pinInfo != null && !string.IsNullOrEmpty(pinInfo.PIN) && pinInfo.PIN.Equals(checkpin.pin) && DateTime.Now.Subtract(pinInfo.LastSendTime.Value).TotalSeconds < 600/*验证码是否过期*/)
            {
                try
                {
                    redis.HashSet<string>("UserAndPhone", openID, checkpin.newPhone);
                    result = true;
                }
                catch (Exception ex)
                {
                    WebAPILoger.Error(string.Format("CheckAndUpdatePhone param(oldphone)={0}", checkpin.oldPhone), ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Stamps cfg_timestamp.updatetime for the given stamptype and returns true only when
        /// exactly one row changed. Errors are logged and return false.
        /// </summary>
        private bool DBToRedis(int stampType)
        {
            bool result = false;
            try
            {
                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    string sqlUpdate = "UPDATE cfg_timestamp SET updatetime = @updatetime  WHERE stamptype =@num ";
                    int resultUpdate = conn.Execute(sqlUpdate, new { updatetime = DateTime.Now, num = stampType });
                    if (resultUpdate == 1)
                    {
                        result = true;
                    }
                }
            }
            catch(Exception ex)
            {
                WebAPILoger.Error("DBToRedis  更新cfg_timestamp出错",ex);
            }

            return result;
        }

        /// <summary>
        /// 从平台下载管理员上传的照片
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public bool DownLoadSoft(string FileName)
        {
            // Downloads FileName from a fixed remote folder into FaultImages under the application
            // directory, creating the folder when needed. Returns true when the saved file is
            // non-empty; any error is logged and returns false.
            string mLocalFile = AppDomain.CurrentDomain.BaseDirectory + @"FaultImages\";
            string mRemotePath = "http://mina.example/logoImage/";

            bool result = false;
            try
            {
                if (!Directory.Exists(mLocalFile))
                {
                    Directory.CreateDirectory(mLocalFile);
                }
                if (File.Exists(string.Format("DownloadPath + {0}", FileName)))
                {
                    return true;
                }

                string remoteFile = string.Format("{0}{1}", mRemotePath, FileName);

                bool isExist = File.Exists(string.Format("{0}{1}", mRemotePath, FileName));
                // FileMode.Create truncates an existing file of the same name, so a new download
                // replaces it.
                using (FileStream fs = new FileStream(mLocalFile + "/" + FileName,
                            FileMode.Create))
                {
                    WebRequest request = WebRequest.Create(mRemotePath+ FileName);

                    WebResponse response = request.GetResponse();
                    Stream stream = response.GetResponseStream();
                    // Copies in 10000-byte chunks until Read returns 0 at the end of the response.
                    byte[] buffer = new byte[10000];
                    int count = -1;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fs.Write(buffer, 0, count);
                    }
                    response.Close();
                    if (fs.Length > 0)
                    {
                        result = true;
                    }
                    WebAPILoger.Error(string.Format("保存{0}",FileName));
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error("DownLoadSoft 从平台下载管理员上传的照片出错", ex);
            }

            return result;
        }

        /// <summary>
        /// 功能：得到用户的会员卡个数、积分、用户名、身份证
        /// </summary>
        /// <param name="usertoken"></param>
        /// <returns></returns>
        public UserBaseInfo GetUserBaseInfo(string usertoken)
        {
            // Gathers points, card count and car details for the user. Points are the summed
            // charge and service cost over the orders of every openid tied to the phone in
            // lco_wxcustomer, or over the user's own openid when none is tied. card adds owned
            // cards to shared-phone matches. Car fields are filled only when endurance, plate and
            // productionDate are all present.
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(usertoken);
            List<String> openidlist = new List<string>();
            string phone = redis.HashGetString("UserAndPhone", openid) == null ? string.Empty : redis.HashGetString("UserAndPhone", openid);
            if (openid.Length == 11)
            {
                phone = openid;
            }

            UserBaseInfo userbaseinfo = new UserBaseInfo();

            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                if (!string.IsNullOrEmpty(phone))
                {

                    string sql1 = "SELECT openid FROM lco_wxcustomer WHERE phone = @phone";
                    openidlist = conn.Query<string>(sql1, new { phone = phone }).ToList();

                }

                //查询电话启动的积分和微信启动的积分
                string sql = @"SELECT isnull(sum(chargecost+servicecost),0) AS integral FROM histroy_order_cost A WHERE A.userid in (SELECT openid FROM lco_wxcustomer WHERE phone = @phone);
                SELECT count(*) AS card FROM lco_customer B,cfg_card C WHERE   B.customerid = C.customerid AND (B.phone=@phone) AND B.deleteOrUser = 0 and C.OneMore=1 and C.type = 1;
                SELECT count(*) FROM cfg_card_usablephone WHERE usablePhone LIKE '%' + @phone + '%'";
                if (openidlist.Count == 0)
                {
                    sql = @"SELECT isnull(sum(chargecost+servicecost),0) AS integral FROM histroy_order_cost A WHERE A.userid =@openid;
                SELECT count(*) AS card FROM lco_customer B,cfg_card C WHERE   B.customerid = C.customerid AND (B.phone=@phone) AND B.deleteOrUser = 0 and C.OneMore=1 and C.type = 1;
                SELECT count(*) FROM cfg_card_usablephone WHERE usablePhone LIKE '%' + @phone + '%'";
                }

                // An empty phone is sent as NULL, and SQL comparisons with NULL match no rows, so
                // both card counts are 0 for such a user.
                using (var result = conn.QueryMultiple(sql, new { phone = string.IsNullOrEmpty(phone) ? null : phone, openid = openid }))
                {
                    userbaseinfo.integral = result.Read<int>().FirstOrDefault();
                    // Results are read in statement order: points, owned-card count, then
                    // shared-card count.
                    userbaseinfo.card = result.Read<int>().FirstOrDefault() + result.Read<int>().FirstOrDefault();
                }
            }

            //查询用户信息
            try
            {
                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    string sqlwx = "SELECT * FROM lco_wxcustomer WHERE openid = @openid";
                    var wxdata = conn.Query<Wxcustomer>(sqlwx, new { openid = openid });
                    if (wxdata != null && wxdata.Count() > 0)
                    {
                        userbaseinfo.carType = wxdata.FirstOrDefault().carType;
                        if (wxdata.FirstOrDefault().endurance != null && wxdata.FirstOrDefault().plate != null && wxdata.FirstOrDefault().productionDate != null)
                        {
                            // A non-numeric endurance makes int.Parse throw; the catch below logs
                            // it, keeping the counts gathered earlier.
                            userbaseinfo.endurance = int.Parse(wxdata.FirstOrDefault().endurance);
                            userbaseinfo.plate = wxdata.FirstOrDefault().plate;
                            userbaseinfo.productionDate = wxdata.FirstOrDefault().productionDate;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("获取用户信息失败，openid={0},{1}", openid, ex));
            }


            return userbaseinfo;
        }

        /// <summary>
        /// For a connector in ReverseGunMap, loads operator data into the shared fields and asks
        /// the manufacturer side whether the connector is authorized. Returns false when the
        /// connector is unmapped, operator data is missing, the call returns nothing, SuccStat is
        /// 失败, or anything throws.
        /// </summary>
        public bool checkEquipAuth(string connectorID)
        {
            try
            {
                string maunOperatorID = GetManuOperatorID(connectorID);
                if (maunOperatorID == null) return false;


                // Passing the class fields as out arguments replaces manuOperator for this thread
                // and teldOperator for all threads.
                if (!GetOperatorData(maunOperatorID, out manuOperator, out teldOperator))
                {
                    GetLoger("EquipAuth").Info("\n\r 运营商账户不正确！");
                    return false;
                }
                return_equip_auth equipAuthResult = GetEquipAuth(connectorID);
                if (equipAuthResult == null) return false;
                else
                {
                    if (equipAuthResult.SuccStat == (int)EnumSuccStat.失败)
                    {
                        GetLoger("EquipAuth").Info(string.Format("\r\n ConnectorID={0},FailReason={1}", connectorID, equipAuthResult.FailReason));
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                GetLoger("EquipAuth").Error(ex.ToString());
                return false;
            }



            return true;
        }

        /// <summary>
        /// Returns the ReverseGunMap value for the connector, or null when absent. A non-null value
        /// both marks the connector as reverse-docked and names its manufacturer operator.
        /// </summary>
        public string GetManuOperatorID(string connectorID)
        {

            RedisHelper redis12 = new RedisHelper(12);
            string result = null;
            result = redis12.HashGetString("ReverseGunMap", connectorID);

            return result;
        }

        /// <summary>
        /// Reads both operator records from ReverseOperator: the manufacturer by the given id, and
        /// the platform side by the ZDYLOperatorID setting. Returns false when either is null.
        /// Exceptions are rethrown unchanged.
        /// </summary>
        public bool GetOperatorData(string maunOperatorID, out OperatorData manuOperatorData, out OperatorData teldOperatorData)
        {
            try
            {
                string teldOperatorID = ConfigurationManager.AppSettings["ZDYLOperatorID"];
                RedisHelper redis12 = new RedisHelper(12);

                manuOperatorData = null;
                //teldOperatorData 传入的是各线程共用的静态字段，只写入读到的值，并发的请求不会读到null
                manuOperatorData = redis12.HashGet<OperatorData>("ReverseOperator", maunOperatorID);
                teldOperatorData = redis12.HashGet<OperatorData>("ReverseOperator", teldOperatorID);

                if (teldOperatorData == null || manuOperatorData == null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// 设备认证
        /// </summary>
        /// <returns></returns>         
        public return_equip_auth GetEquipAuth(string connectorID)
        {
            // Sends query_equip_auth with a sequence made of the platform operator id and a new
            // order id, plus the connector id without '|' ("12345678|01" becomes "1234567801").
            // The manufacturer record is read fresh into a local, but the platform side comes from
            // the static field.
            JObject equipAuthData = new JObject();
            equipAuthData.Add("EquipAuthSeq", teldOperator.OperatorID + GenerateOrderID());
            equipAuthData.Add("ConnectorID", connectorID.Replace("|", ""));
            string maunOperatorID = GetManuOperatorID(connectorID);
            RedisHelper redis12 = new RedisHelper(12);

            if (maunOperatorID != null)
            {
                return_equip_auth equipAuth = new return_equip_auth();

                OperatorData manuOperator = redis12.HashGet<OperatorData>("ReverseOperator", maunOperatorID);
                var apiRes = PostQuery(JsonConvert.SerializeObject(equipAuthData), "query_equip_auth", teldOperator, manuOperator, "EquipAuth");
                if (string.IsNullOrEmpty(apiRes))
                {
                    WebAPILoger.Error(string.Format("\n\r 设备认证失败，connectorID={0}", connectorID));

                    return null;
                }
                // apiRes is already the decrypted Data from PostQuery, so it deserializes straight
                // into the reply type.
                equipAuth = JsonConvert.DeserializeObject<return_equip_auth>(apiRes);

                return equipAuth;

            }
            else return null;

        }

        /// <summary>
        /// Sends one encrypted request and returns the decrypted Data text, or null. It makes up to
        /// three attempts, and a null response or any Ret other than 0 uses one. Ret 4002 also
        /// forces a new token through QueryToServer before the next attempt. Exceptions are logged
        /// and give null.
        /// </summary>
        public string PostQuery(string Data, string functionName, OperatorData teldOperator, OperatorData manuOperator, string logName)
        {
            string data = null;
            try
            {
                int i = 0;

                while (i < 3)
                {

                    ReturnData response = GetQueryResponse(teldOperator, manuOperator, logName, functionName, Data);
                    if (response == null)
                    {
                        i++;
                        continue;
                    }

                    switch (response.Ret)
                    {
                        case 0:
                            data = AESUtil.Decrypt(response.Data, manuOperator.DataSecret, manuOperator.DataSecretIV);
                            // Setting the counter to 3 ends the loop after the one successful
                            // reply.
                            i = 3;
                            break;
                        case 4001:
                            GetLoger(logName).Error(string.Format("{0} 失败，OperatorID={1},  签名错误", functionName, manuOperator.OperatorID));
                            i++;
                            break;
                        case 4002:
                            GetLoger(logName).Error(string.Format("{0} 失败，OperatorID={1},  Token错误", functionName, manuOperator.OperatorID));
                            QueryToServer(teldOperator, manuOperator);
                            i++;
                            break;
                        case 4003:
                            GetLoger(logName).Error(string.Format("{0} 失败，OperatorID={1},  Post参数不合法，缺少必要参数", functionName, manuOperator.OperatorID));
                            i++;
                            break;
                        case 4004:
                            GetLoger(logName).Error(string.Format("{0} 失败，OperatorID={1}, 业务参数不合法", functionName, manuOperator.OperatorID));
                            i++;
                            break;
                        default:
                            GetLoger(logName).Error(string.Format("{0} 失败，OperatorID={1},返回未定义。response.Ret={2}.", functionName, manuOperator.OperatorID, response.Ret));
                            i++;
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                string teldOperatorMessage= teldOperator == null ? "null" : teldOperator.ToString();
                string manuOperatorMessage = manuOperator == null ? "null" : manuOperator.ToString();

                WebAPILoger.Error(string.Format("小桔设备请求失败！！！！！！！！！！！！！！Data={0},functionName={1},teldOperator={2},manuOperator={3},logName={4}。", Data, functionName, teldOperatorMessage, manuOperatorMessage, logName), ex);
            }

            return data;

        }

        /// <summary>
        /// 请求服务端并返回查询结果
        /// </summary>
        /// <param name="teldOperator  平台运营商"></param>
        /// <param name="manuOperator  制造商运营商"></param>
        /// <param name="logName"></param>
        /// <param name="functionName  请求功能的名称"></param>
        /// <param name="Data  请求的data"></param>
        /// <returns></returns>
        private ReturnData GetQueryResponse(OperatorData teldOperator, OperatorData manuOperator, string logName, string functionName, string Data)
        {
            // The token comes first, cached or newly requested, then the signed body, then the
            // POST. A missing token returns null, which PostQuery counts as a failed attempt.
            string token = GetToken(teldOperator, manuOperator);

            if (token == null)
            {
                WebAPILoger.Error(string.Format("{0}  请求token失败", functionName));
                return null;
            }

            HeaderData hData = ConstructBody(Data, teldOperator, manuOperator);

            // The function URL is made from the manufacturer's NotifyURL by replacing its
            // notification_stationStatus segment with the function name. A NotifyURL without that
            // text is used unchanged.
            string url = manuOperator.NotifyURL.Replace("notification_stationStatus", functionName);
            return PostBody(hData, url, token, logName);
        }

        /// <summary>
        /// 1 从缓存中获取token        （检查缓存中token是否有效）
        /// 2 缓存中无token或者失效     （重新查询token站缓存）        return null  无效token
        /// </summary>
        public string GetToken(OperatorData teldOperator, OperatorData manuOperator)
        {
            // Tokens are cached in ReverseQueryToken under the manufacturer's OperatorID and
            // reused while ExpireTime lies in the future. Otherwise up to two QueryToken calls are
            // made, and a successful token is cached.
            RedisHelper redis12 = new RedisHelper(12);

            LoginToken loginToken = null;


            loginToken = redis12.HashGet<LoginToken>("ReverseQueryToken", manuOperator.OperatorID);
            
            if (loginToken != null && loginToken.ExpireTime > DateTime.Now)
            {
                return loginToken.Token;
            }

            loginToken = QueryToken(teldOperator, manuOperator);
            if (loginToken == null) loginToken = QueryToken(teldOperator, manuOperator);
            if (loginToken == null) return null;

            redis12.HashSet<LoginToken>("ReverseQueryToken", manuOperator.OperatorID, loginToken);

            return loginToken.Token;
        }

        /// <summary>
        /// 1 向服务端发送 query_token请求  若返回成功 则更新缓存中的logintoken
        /// 2 请求用户自己的TOKEN,接收到Token之后，向服务平台的请求中，添加一个HTTP Head 成员，其中含有Token内容。
        /// </summary>
        /// <param name="teldOperator"></param>
        /// <param name="manuOperator"></param>
        /// <returns></returns>
        public LoginToken QueryToken(OperatorData teldOperator, OperatorData manuOperator)
        {
            try
            {

                // The body carries the platform operator's id and secret, encrypted with the
                // manufacturer's data secret and IV; the reply is decrypted with the same pair. A
                // Ret other than 0, a null reply or any exception returns null.
                JObject tokenData = new JObject();
                tokenData.Add("OperatorID", teldOperator.OperatorID);
                tokenData.Add("OperatorSecret", teldOperator.OperatorSecret);
                string Data = JsonConvert.SerializeObject(tokenData);

                HeaderData hData = ConstructBody(Data, teldOperator, manuOperator);

                string url = manuOperator.NotifyURL.Replace("notification_stationStatus", "query_token");

                ReturnData returnData = PostBody(hData, url, null, "Query_Token");

                if (returnData.Ret != 0)
                {
                    GetLoger("Query_Token").Error(string.Format("Ret={0},OperatorID={1}", returnData.Ret, teldOperator.OperatorID));
                    return null;
                }
                string result = AESUtil.Decrypt(returnData.Data, manuOperator.DataSecret, manuOperator.DataSecretIV);
                QueryToken tokenResult = JsonConvert.DeserializeObject<QueryToken>(result);
                return new LoginToken(tokenResult, manuOperator.OperatorSecret);
            }
            catch (Exception ex)
            {
                GetLoger("Query_Token").Error(ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// 构造头内容
        /// 1 运营商认证代码
        /// 2 时间戳
        /// 3 消息序列
        /// 4 消息体
        /// 5 签名
        /// </summary>
        public HeaderData ConstructBody(string Data, OperatorData teldOperator, OperatorData manuOperator)
        {
            // The signature covers OperatorID, the encrypted Data, TimeStamp and Seq joined in
            // that order, hashed with HMAC-MD5 under the manufacturer's SigSecret. None of these
            // fields may change after Sig is set.
            HeaderData hData = new HeaderData();

            hData.OperatorID = teldOperator.OperatorID;

            hData.TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");

            // Every request uses the same sequence "0001"; only the timestamp and data differ
            // between calls.
            hData.Seq = "0001";

            hData.Data = AESUtil.Encrypt(Data, manuOperator.DataSecret, manuOperator.DataSecretIV);

            StringBuilder sb = new StringBuilder();

            sb.Append(hData.OperatorID);
            sb.Append(hData.Data);
            sb.Append(hData.TimeStamp);
            sb.Append(hData.Seq);
            hData.Sig = HMacMD5.getHmacMd5Str(manuOperator.SigSecret, sb.ToString());

            return hData;

        }

        /// <summary>
        /// 1 添加固定头
        /// 2 请求url 发送请求
        /// 3 接收返回值
        /// 4 处理返回值
        ///  Ret==-1 Data==null 查询返回时发生错误
        /// </summary>
        /// <param name="Header"></param>
        /// <param name="url"></param>
        /// <param name="token"></param>
        public ReturnData PostBody(HeaderData Header, string url, string token, string logName)
        {
            // Adds a Bearer Authorization header only when a token is given, so token requests
            // send none. It tries up to three times with a timeout of 60 * 1000 handed to
            // HttpService.Post, and a null reply, Ret -1 or empty Data counts as a failed try.
            // Returns the first good reply, or null.
            try
            {
                Dictionary<string, string> tokenHeader = null;
                if (token != null)
                {
                    tokenHeader = new Dictionary<string, string>();
                    tokenHeader.Add("Authorization", "Bearer " + token);
                }
                string jsonStr = JsonConvert.SerializeObject(Header);

                int i = 0;
                while (i < 3)
                {
                    string response = HttpService.Post(jsonStr, url, tokenHeader, 60 * 1000);
                    if (response == null) { i++; continue; }
                    else
                    {

                        ReturnData returnData = JsonConvert.DeserializeObject<ReturnData>(response);

                        if (returnData.Ret == -1 || string.IsNullOrEmpty(returnData.Data))
                        {
                            GetLoger(logName).Error(string.Format("{0},Ret={1},Data={2}", url, returnData.Ret, returnData.Data));
                        }
                        else return returnData;
                    }
                    i++;
                }


            }
            catch (Exception ex)
            {
                string headerMessage = Header == null ? "null" : Header.ToString();

                // The token is logged only as "***" or "null", never in full.
                GetLoger(logName).Error(string.Format("Header={0},url={1},token={2},logName={3}。", headerMessage, url, token == null ? "null" : "***", logName), ex);
                return null;
            }
            return null;
        }

        /// <summary>
        /// 根据连接器获得运营商策略
        /// </summary>
        /// <returns></returns>
        public List<ChargeStrategy> GetBusinessPolicy(string ConnectorID)
        {

            // Fetches the manufacturer's price policy for a reverse-docked connector and turns it
            // into a single ChargeStrategy. Returns null for an unmapped connector, missing
            // operator data, a failed call, status 失败 or an exception. It refreshes the shared
            // operator fields on the way.
            List<ChargeStrategy> result = new List<ChargeStrategy>();


            try
            {
                string maunOperatorID = GetManuOperatorID(ConnectorID);

                if (string.IsNullOrEmpty(maunOperatorID)) return null;


                if (!GetOperatorData(maunOperatorID, out manuOperator, out teldOperator))
                {
                    GetLoger("BusinessPolicy").Info(string.Format("\r\n ConnectorID={0}", ConnectorID));
                    return null;
                }

                return_business_policy businessPolicyResult = GetXiaoJu_query_equip_business_policy(ConnectorID);
                if (businessPolicyResult == null) return null;

                if (businessPolicyResult.SuccStat == (int)EnumSuccStat.失败)
                {
                    GetLoger("BusinessPolicy").Info(string.Format("\r\n  ConnectorID={0} 获取策略失败,FailReason={1}", ConnectorID, businessPolicyResult.FailReason.ToString()));
                    return null;
                }
                result = ConstructChargeStrategy(businessPolicyResult.PolicyInfos);
                return result;

            }
            catch (Exception ex)
            {
                GetLoger("BusinessPolicy").Info(string.Format("\r\n ConnectorID={0},\r\n{1}", ConnectorID, ex.ToString()));
                return null;
            }

        }


        /// <summary>
        /// 发送查询
        /// </summary>
        /// <returns></returns>         
        private return_business_policy GetXiaoJu_query_equip_business_policy(string ConnectorID)
        {

            // Relies on the shared operator fields set by GetBusinessPolicy just before this call.
            // The sequence is the platform operator id plus a new order id.
            JObject policyData = new JObject();

            policyData.Add("EquipBizSeq", teldOperator.OperatorID + GenerateOrderID());
            policyData.Add("ConnectorID", ConnectorID.Replace("|", ""));

            var apiRes = PostQuery(JsonConvert.SerializeObject(policyData), "query_equip_business_policy", teldOperator, manuOperator, "BusinessPolicy");

            if (string.IsNullOrEmpty(apiRes))
            {
                GetLoger("BusinessPolicy").Info(string.Format("\n\r 获取设备策略失败，connectorID={0}", ConnectorID));

                return null;
            }

            return JsonConvert.DeserializeObject<return_business_policy>(apiRes);

        }

        /// <summary>
        /// 根据反向对接平台提供的策略构造充电策略
        /// </summary>
        /// <param name="policyList"></param>
        /// <returns></returns>

        private List<ChargeStrategy> ConstructChargeStrategy(List<policyInfo> policyList)
        {
            // Each period is priced as (ElecPrice + SevicePrice) times 1000, truncated, so 0.5 +
            // 0.3 gives 800.
            List<StrategyInfo> chargeStrategy = new List<StrategyInfo>();

            // The start times are six-digit HHmmss strings, so ordering the text also orders them
            // in time: "060000" before "120000".
            policyList = policyList.OrderBy(p => p.StartTime).ToList();

            foreach (policyInfo p in policyList)
            {
                StrategyInfo strategy = new StrategyInfo();
                strategy.StartTime = ChangeToSTime(p.StartTime);
                strategy.Price = (int)((p.ElecPrice + p.SevicePrice) * 1000);
                strategy.Valid = true;
                chargeStrategy.Add(strategy);
            }

            //每段的结束时间为下一段的开始时间，最后一段到235959
            for (int i = 0; i < chargeStrategy.Count; i++)
            {
                StrategyInfo strategy = chargeStrategy[i];
                if (i < chargeStrategy.Count - 1)
                {
                    // Starts 000000, 080000 and 220000 get end times 080000, 220000 and 235959.
                    strategy.EndTime = chargeStrategy[i + 1].StartTime;
                }
                else
                {
                    strategy.EndTime = ChangeToSTime("235959");
                }

            }

            var chargeStrategies = new List<ChargeStrategy>();
            ChargeStrategy policyStrategy = new ChargeStrategy();
            // The validity window runs from a day before to two days after now, so a range check
            // done shortly after building always matches.
            policyStrategy.UseTime = DateTime.Now.AddDays(-1);           
            policyStrategy.EndUseTime = DateTime.Now.AddDays(2);
            policyStrategy.Strategy = chargeStrategy;
            chargeStrategies.Add(policyStrategy);


            return chargeStrategies;
        }


        /// <summary>
        /// Reads the first six characters as HHmmss: "083000" gives 8:30:00. Shorter text or
        /// non-digits throw.
        /// </summary>
        private STimeInfo ChangeToSTime(string startTime)
        {
            STimeInfo result = new STimeInfo();
            result.Hour = int.Parse(startTime.Substring(0, 2));
            result.Minute = int.Parse(startTime.Substring(2, 2));
            result.Second = int.Parse(startTime.Substring(4, 2));
            return result;
        }

        /// <summary>
        /// 反向对接设备启动充电
        /// </summary>
        /// <param name="ConnectorID"></param>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public bool XiaojuDeviceStartCharge(string ConnectorID, string orderID)
        {
            // Starts a reverse-docked connector under orderID. Returns false for an unmapped
            // connector, missing operator data, an empty reply or a SuccStat other than 成功.
            // Exceptions are logged and rethrown to the caller.
            string loggerName = "ChargeStart";

            try
            {
                string maunOperatorID = GetManuOperatorID(ConnectorID);

                if (maunOperatorID == null) return false;

                if (!GetOperatorData(maunOperatorID, out manuOperator, out teldOperator))
                {
                    GetLoger(loggerName).Info(string.Format("\r\n ConnectorID={0}", ConnectorID));
                    return false;
                }

                return_start_charge chargeStartResult = GetXiaoju_query_start_charge(ConnectorID, orderID, loggerName);

                if (chargeStartResult == null)
                {
                    GetLoger(loggerName).Error(string.Format("小桔启动返回为空。ConnectorID={0}，orderID={1}，manuOperatorID={2}。", ConnectorID, orderID, maunOperatorID));
                    return false;
                }
                if (chargeStartResult.SuccStat != (int)EnumSuccStat.成功)
                {
                    GetLoger(loggerName).Error(string.Format("\r\n 启动失败 ConnectorID={0},orderID={1} ,FailReason={2}", ConnectorID, orderID, chargeStartResult.FailReason));
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                GetLoger(loggerName).Info(string.Format("\r\n ConnectorID={0},orderID={1}。", ConnectorID, orderID), ex);
                throw;
            }


        }

        /// <summary>
        /// 发送查询
        /// </summary>
        /// <returns></returns>         
        private return_start_charge GetXiaoju_query_start_charge(string connectorID, string orderID, string loggerName)
        {


            // StartChargeSeq carries the session's order id, the same value the stop and status
            // requests send later. QRCode is sent empty.
            JObject startChargeData = new JObject();

            startChargeData.Add("StartChargeSeq", orderID);
            startChargeData.Add("ConnectorID", connectorID.Replace("|", ""));
            startChargeData.Add("QRCode", "");


            var apiRes = PostQuery(JsonConvert.SerializeObject(startChargeData), "query_start_charge", teldOperator, manuOperator, loggerName);

            if (string.IsNullOrEmpty(apiRes))
            {
                GetLoger(loggerName).Error(string.Format("GetXiaoju_query_start_charge请求出错。ConnectorID={0}，orderID={1}。", connectorID, orderID));
                return null;
            }

            return JsonConvert.DeserializeObject<return_start_charge>(apiRes);

        }

        /// <summary>
        /// 停止充电
        /// </summary>
        /// <param name="ConnectorID"></param>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public bool ChargeStop(string ConnectorID, string orderID)
        {
            // Returns true once the manufacturer has answered, even when SuccStat is not 成功, which
            // is only logged. Returns false for an unmapped connector, missing operator data or no
            // reply, and rethrows exceptions.
            try
            {
                string maunOperatorID = GetManuOperatorID(ConnectorID);

                if (maunOperatorID == null) return false;

                if (!GetOperatorData(maunOperatorID, out manuOperator, out teldOperator))
                {
                    GetLoger("ChargeStop").Info(string.Format("\r\n ConnectorID={0}", ConnectorID));
                    return false;
                }

                return_stop_charge result = SendPostStop(ConnectorID, orderID);

                if (result == null) return false;

                if (result.SuccStat != (int)EnumSuccStat.成功)
                {
                    GetLoger("ChargeStop").Info(string.Format("\r\n 停止失败 ConnectorID={0},orderID={1} ,FailReason={2}", ConnectorID, orderID, result.FailReason));
                }

                return true;

            }
            catch (Exception ex)
            {
                GetLoger("ChargeStop").Info(string.Format("\r\n ConnectorID={0},orderID={1} \r\n{2}", ConnectorID, orderID, ex.ToString()));
                throw;
            }

        }
        /// <summary>
        /// 停止充电
        /// </summary>
        /// <returns></returns>         
        private return_stop_charge SendPostStop(string ConnectorID, string orderID)
        {

            // The stop request names the session by its start sequence and the connector id
            // without '|'. It logs under the BusinessPolicy name for the request and under
            // ChargeStop for an empty reply.
            JObject stopChargeData = new JObject();

            stopChargeData.Add("StartChargeSeq", orderID);
            stopChargeData.Add("ConnectorID", ConnectorID.Replace("|", ""));
            string maunOperatorID = GetManuOperatorID(ConnectorID);

            var apiRes = PostQuery(JsonConvert.SerializeObject(stopChargeData), "query_stop_charge", teldOperator, manuOperator, "BusinessPolicy");

            if (string.IsNullOrEmpty(apiRes))
            {
                GetLoger("ChargeStop").Info(string.Format("\n\r 获取设备策略失败，connectorID={0}", ConnectorID));

                return null;
            }

            return JsonConvert.DeserializeObject<return_stop_charge>(apiRes);

        }

        /// <summary>
        /// 查询充电订单状态
        /// </summary>
        /// <returns></returns>         
        private return_charge_status QueryOrderStatus(string ConnectorID, string OrderID)
        {

            // Asks for a session's status by its start sequence alone; ConnectorID appears only in
            // the log. The shared operator fields are used as last set.
            JObject orderStatusData = new JObject();

            orderStatusData.Add("StartChargeSeq", OrderID);



            var apiRes = PostQuery(JsonConvert.SerializeObject(orderStatusData), "query_equip_charge_status", teldOperator, manuOperator, "OrderStatus");

            if (string.IsNullOrEmpty(apiRes))
            {
                GetLoger("OrderStatus").Info(string.Format("\n\r 获取订单状态失败，connectorID={0}", ConnectorID));

                return null;
            }
            else
            {
                GetLoger("OrderStatus").Info(string.Format("\n\r 获取到的订单状态为 ： \n\r {0}", apiRes));
            }

            return JsonConvert.DeserializeObject<return_charge_status>(apiRes);

        }
        /// <summary>
        /// 1 查询token
        /// 2 储存LoginToken
        /// </summary>
        public LoginToken QueryToServer(OperatorData teldOperator, OperatorData manuOperator)
        {

            // Forces a new token, with up to two tries, whatever the cache holds, and stores it.
            // PostQuery's next attempt then picks it up from ReverseQueryToken through GetToken.
            LoginToken loginToken = QueryToken(teldOperator, manuOperator);

            if (loginToken == null) loginToken = QueryToken(teldOperator, manuOperator);

            if (loginToken == null) return null;

            SaveToRedis(loginToken, manuOperator);

            return loginToken;
        }

        /// <summary>
        /// 保存LoginToken到redis
        /// </summary>
        public void SaveToRedis(LoginToken logintoken, OperatorData manuOperator)
        {
            // Uses the same hash and key as GetToken's cache write: the manufacturer's OperatorID.
            RedisHelper redis12 = new RedisHelper(12);
            redis12.HashSet<LoginToken>("ReverseQueryToken", manuOperator.OperatorID, logintoken);
        }

    }
}
