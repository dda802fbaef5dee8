/*
 * Places a mini-program payment order with the payment gateway and returns the pay_info the mini
 * program needs to open payment. WFTMINAPay gets the user's openid from the token and returns null
 * if there is none. GetWFTUnifiedOrderResult builds the signed XML request, posts it, then parses
 * and checks the reply. It throws WxPayException on any failed check, so the caller gets either
 * pay_info or an exception.
 */
using System;
using System.Configuration;
using System.Web;
using TeldaTo.Xian.LogManager;
using WxPayAPI.Models;

namespace WxPayAPI
{
    public partial class ChargeLogic
    {
        /// <summary>
        /// Read from appSettings when the class is first used; a missing setting leaves it null.
        /// </summary>
        public static string WFTPayURL = ConfigurationManager.AppSettings["WFTPayURL"];

        /// <summary>
        /// 威富通微信小程序支付
        /// </summary>
        /// <param name="param"></param>
        /// <returns>小程序调支付的参数(威富通返回的pay_info)</returns>
        public string WFTMINAPay(WXMINAPayParameter param)
        {
            string openId = GetOpenIDByUserToken(param.userToken);
            if (string.IsNullOrEmpty(openId))
            {
                return null;
            }
            WXPayData dataRes = GetWFTUnifiedOrderResult(openId, param);
            // GetValue returns an object, and the order method has already confirmed that pay_info
            // is set.
            return dataRes.GetValue("pay_info").ToString();
        }

        /// <summary>
        /// 威富通统一下单(pay.weixin.jspay,小程序原生支付)
        /// </summary>
        /// <param name="openID"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private WXPayData GetWFTUnifiedOrderResult(string openID, WXMINAPayParameter parameter)
        {
            string key = "YOUR_WFT_KEY";
            WXPayData inputObj = new WXPayData();
            inputObj.SetValue("service", "pay.weixin.jspay");
            inputObj.SetValue("sign_type", "MD5");
            inputObj.SetValue("mch_id", "YOUR_WFT_MCH_ID");//威富通商户号
            inputObj.SetValue("is_raw", "1");
            inputObj.SetValue("is_minipay", "1");
            inputObj.SetValue("device_info", parameter.deviceCode);
            // Uses a fixed description when the shared WXBody value is null or empty.
            inputObj.SetValue("body", string.IsNullOrEmpty(ChargeLogic.WXBody) ? "示例能源-充电费用" : ChargeLogic.WXBody);//商品描述
            inputObj.SetValue("attach", parameter.nickName);
            inputObj.SetValue("out_trade_no", WxPayApi.GenerateOutTradeNo());//商户订单号
            inputObj.SetValue("total_fee", parameter.fee);//总金额
            inputObj.SetValue("mch_create_ip", HttpContext.Current.Request.UserHostAddress);
            inputObj.SetValue("notify_url", "https://mina.example/test/api/WFTPAY/WFTMINAPayNotify");
            // The order expires 10 minutes after it is created. Both times use server local time
            // in the yyyyMMddHHmmss format.
            inputObj.SetValue("time_start", DateTime.Now.ToString("yyyyMMddHHmmss"));//交易起始时间
            inputObj.SetValue("time_expire", DateTime.Now.AddMinutes(10).ToString("yyyyMMddHHmmss"));//交易结束时间
            inputObj.SetValue("goods_tag", "test");//商品标记
            inputObj.SetValue("sub_appid", "YOUR_MINA_APPID_1");//小程序appid
            inputObj.SetValue("sub_openid", openID);//用户标识
            inputObj.SetValue("nonce_str", WxPayApi.GenerateNonceStr());
            // Signed after all the other fields are set, so the signature is computed over the
            // finished request.
            inputObj.SetValue("sign", inputObj.MakeSign(key));

            LogEvent.WebAPILoger.Debug(string.Format("GetWFTUnifiedOrderResult 威富通统一下单.openid={0}", openID));
            string response = HttpService.Post(inputObj.ToXml(), WFTPayURL, false, 6);
            WXPayData result = new WXPayData();
            result.FromXml(response, key);
            // status is the gateway's answer, result_code the order's; both are "0" when the order is placed.
            if (!"0".Equals(result.GetValue("status")) || !"0".Equals(result.GetValue("result_code"))
                || !result.IsSet("sign") || result.GetValue("sign").ToString() != result.MakeSign(key) || !result.IsSet("pay_info"))
            {
                // Each failed check ends here, including a reply signature that differs from one
                // recomputed with the same key and a missing pay_info. The full reply is logged,
                // then the exception is thrown.
                LogEvent.WebAPILoger.Error(string.Format("GetWFTUnifiedOrderResult - UnifiedOrder response error! result = {0}", result.ToPrintStr()));
                throw new WxPayException("WFT UnifiedOrder response error!");
            }
            return result;
        }
    }
}
