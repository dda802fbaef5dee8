/*
 * Serves mini-program payment over HTTP POST and OPTIONS. The pay endpoint passes the request body
 * to ChargeLogic.WFTMINAPay and wraps the returned payment string in a JSON object, where code 1
 * means success and code 0 means failure. The notify endpoint returns a plain string for the
 * payment callback. Both endpoints log exceptions through WebAPILoger rather than letting them
 * escape.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Web.Http;
using Common;
using static TeldaTo.Xian.LogManager.LogEvent;
using WxPayAPI;
using WxPayAPI.Models;

namespace wxWebAPI.Controllers
{
    /// <summary>
    /// 威富通支付接口
    /// </summary>
    public class WFTPAYController : ApiController
{
        #region（1.1）威富通微信小程序支付
        /// <summary>
        /// 微信小程序支付
        /// </summary>
        /// <param name="param">参数</param>
        /// <returns>jsapi.js参数</returns>
        [HttpPost]
        [HttpOptions]
        public JObject WFTMINAPay([FromBody] WXMINAPayParameter param)
        {
            JObject jsonResult = new JObject();
            try
            {
                ChargeLogic chargeLogic = new ChargeLogic();
                string payInfo = chargeLogic.WFTMINAPay(param);
                // A null or empty payInfo gives code 0 with a null data field, so callers check
                // code rather than the presence of data.
                if (!string.IsNullOrEmpty(payInfo))
                {
                    jsonResult.Add("code", 1);
                    jsonResult.Add("data", payInfo);
                }
                else
                {
                    jsonResult.Add("code", 0);
                    jsonResult.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("OrdersController - WXMINAPay Error,param={0}", param), ex);
                // Clears any fields added before the exception, so the reply holds only code 0 and
                // the error text.
                jsonResult.RemoveAll();
                jsonResult.Add("code", 0);
                jsonResult.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return jsonResult;
        }

        /// <summary>
        /// 威富通微信小程序支付回调通知
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpOptions]
        public string WFTMINAPayNotify()
        {
            string resXml = string.Empty;
            try
            {
                ChargeLogic chargeLogic = new ChargeLogic();
            }
            catch (Exception ex)
            {
                WebAPILoger.Error("OrdersController - WFTMINAPayNotify", ex);
            }
            return resXml;
        }
        #endregion
    }
}
