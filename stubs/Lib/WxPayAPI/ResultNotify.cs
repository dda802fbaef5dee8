// Stand-in for the WeChat Pay SDK class WxPayAPI.ResultNotify, written from its callers in this
// project: reads WeChat Pay's payment notify (XML) from the current request body, checks its sign,
// and checks the order is paid with an order query (pay/orderquery).
// The project's key-taking variant is WXResultNotify (src/WxPayAPI/WXResultNotify.cs).
using System;
using System.IO;
using System.Text;
using System.Web;

namespace WxPayAPI
{
    public class ResultNotify
    {
        internal const string OrderQueryUrl = "https://api.mch.weixin.qq.com/pay/orderquery";

        /// <summary>
        /// Notify checked with the key in appSettings WxPayKey.
        /// </summary>
        public WxPayData GetNotifyData()
        {
            return GetNotifyData(WxPayApi.Key);
        }

        public WxPayData GetNotifyData(string key)
        {
            return ReadNotifyData<WxPayData>(key);
        }

        /// <summary>
        /// The notify's fields; when the body is not XML or its sign is wrong, only
        /// return_code FAIL and return_msg.
        /// </summary>
        protected T ReadNotifyData<T>(string key) where T : WxPayData, new()
        {
            string body = new StreamReader(HttpContext.Current.Request.InputStream, Encoding.UTF8).ReadToEnd();
            Log.Info(GetType().Name, "Receive data from WeChat : " + body);

            T data = new T();
            try
            {
                data.Parse(body, key);
            }
            catch (Exception ex)
            {
                Log.Error(GetType().Name, "notify rejected: " + ex.Message);
                data = new T();
                data.SetValue("return_code", "FAIL");
                data.SetValue("return_msg", ex.Message);
            }
            return data;
        }

        /// <summary>
        /// ProcessNotify with the key in appSettings WxPayKey.
        /// </summary>
        public WxPayData ProcessNotify2(WxPayData notifyData)
        {
            return ProcessNotify(notifyData, WxPayApi.Key);
        }

        /// <summary>
        /// The reply to send WeChat Pay: return_code SUCCESS only when the notified order
        /// (transaction_id, appid, mch_id of the notify) is found paid by an order query signed with key.
        /// </summary>
        public WxPayData ProcessNotify(WxPayData notifyData, string key)
        {
            WxPayData res = new WxPayData();
            if (!notifyData.IsSet("transaction_id"))
            {
                res.SetValue("return_code", "FAIL");
                res.SetValue("return_msg", "transaction_id missing from the notify");
                Log.Error(GetType().Name, "The Pay result is error : " + res.ToXml());
                return res;
            }

            try
            {
                WxPayData query = new WxPayData();
                query.SetValue("transaction_id", notifyData.GetValue("transaction_id"));
                query.SetValue("appid", notifyData.GetValue("appid"));
                query.SetValue("mch_id", notifyData.GetValue("mch_id"));
                WxPayData order = WxPayApi.Call(OrderQueryUrl, query, key, false, 6);
                if (order.GetValue("return_code") as string == "SUCCESS" && order.GetValue("result_code") as string == "SUCCESS"
                    && order.GetValue("trade_state") as string == "SUCCESS")
                {
                    res.SetValue("return_code", "SUCCESS");
                    res.SetValue("return_msg", "OK");
                }
                else
                {
                    res.SetValue("return_code", "FAIL");
                    res.SetValue("return_msg", "order query: not paid");
                }
            }
            catch (Exception ex)
            {
                res.SetValue("return_code", "FAIL");
                res.SetValue("return_msg", "order query failed: " + ex.Message);
            }
            Log.Info(GetType().Name, "order check result : " + res.ToXml());
            return res;
        }
    }
}
