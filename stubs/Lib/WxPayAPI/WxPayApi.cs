// Stand-in for the WeChat Pay SDK class WxPayAPI.WxPayApi, written from its callers in this
// project: unified order (pay/unifiedorder) and the order-number, nonce and timestamp helpers.
// The merchant settings come from appSettings: WxPayAppId, WxPayMchId, WxPayKey, and the notify
// addresses WxPayNotifyUrl (mini program) and WxPayAppNotifyUrl (APP).
using System;
using System.Configuration;
using System.Web;

namespace WxPayAPI
{
    public static class WxPayApi
    {
        internal const string UnifiedOrderUrl = "https://api.mch.weixin.qq.com/pay/unifiedorder";

        internal static string AppId { get { return ConfigurationManager.AppSettings["WxPayAppId"]; } }

        internal static string MchId { get { return ConfigurationManager.AppSettings["WxPayMchId"]; } }

        internal static string Key { get { return ConfigurationManager.AppSettings["WxPayKey"]; } }

        private static readonly Random random = new Random();

        public static WxPayData UnifiedOrder(WxPayData inputObj, int timeOut)
        {
            return UnifiedOrder(inputObj, 0, timeOut);
        }

        /// <summary>
        /// appType 1: APP pay (notify address WxPayAppNotifyUrl); otherwise mini-program pay
        /// (WxPayNotifyUrl). appid, mch_id and spbill_create_ip are filled in when the caller did not set them.
        /// </summary>
        public static WxPayData UnifiedOrder(WxPayData inputObj, int appType, int timeOut)
        {
            if (!inputObj.IsSet("notify_url"))
            {
                inputObj.SetValue("notify_url", ConfigurationManager.AppSettings[appType == 1 ? "WxPayAppNotifyUrl" : "WxPayNotifyUrl"]);
            }
            if (!inputObj.IsSet("spbill_create_ip"))
            {
                inputObj.SetValue("spbill_create_ip", HttpContext.Current.Request.UserHostAddress);
            }
            return Call(UnifiedOrderUrl, inputObj, Key, false, timeOut);
        }

        /// <summary>
        /// Fills appid and mch_id (when not set), nonce_str and sign, posts the XML to url and
        /// returns the reply, checked with key.
        /// </summary>
        internal static WxPayData Call(string url, WxPayData inputObj, string key, bool isUseCert, int timeOut)
        {
            if (!inputObj.IsSet("appid"))
            {
                inputObj.SetValue("appid", AppId);
            }
            if (!inputObj.IsSet("mch_id"))
            {
                inputObj.SetValue("mch_id", MchId);
            }
            inputObj.SetValue("nonce_str", GenerateNonceStr());
            inputObj.SetValue("sign", inputObj.Sign(key));

            string xml = inputObj.ToXml();
            Log.Debug("WxPayApi", url + " request : " + xml);
            string response = HttpService.Post(xml, url, isUseCert, timeOut);
            Log.Debug("WxPayApi", url + " response : " + response);

            WxPayData result = new WxPayData();
            result.Parse(response, key);
            return result;
        }

        /// <summary>
        /// yyyyMMddHHmmssfff + 3 random digits (20 characters).
        /// </summary>
        public static string GenerateOutTradeNo()
        {
            lock (random)
            {
                return DateTime.Now.ToString("yyyyMMddHHmmssfff") + random.Next(1000).ToString("000");
            }
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static string GenerateTimeStamp()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        public static string GenerateNonceStr()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
