/*
 * Exposes app-facing Web API actions for version checks, sending and checking a PIN, login and
 * share info. Each action creates a fresh ChargeLogic, hands it the request and wraps its result
 * in a JObject whose "code" is 1 on success. A failure result gives 0 or a negative number, and an
 * exception gives 0 with an "error" entry after logging. No state is kept between requests, so the
 * actions can be called in any order.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Common;
using TeldaTo.Xian.LogManager;
using wxWebAPI.Models;
using WxPayAPI.Models;

namespace WxPayAPI
{
    public class AppController : ApiController
    {
        /// <summary>
        /// 检测版本
        /// </summary>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject CheckAPPVersion(int version)
        {
            JObject objOut = new JObject();
            try
            {
                ChargeLogic cl = new ChargeLogic();

                APPVersion resultModel = cl.CheckAPPVersion(version);

                // "code" is added before the FromObject call, so a failure during serialization
                // happens after this key already exists.
                objOut.Add("code", 1);
                objOut.Add("data", JToken.FromObject(resultModel));
            }
            catch (Exception ex)
            {
                LogEvent.WebAPILoger.Error(string.Format("OrdersController - CheckAPPVersion Error,version={0}", version), ex);
                // Clearing is needed because JObject.Add throws on a duplicate key; if "code" was
                // already added in the try block, adding it again would throw inside the catch.
                objOut.RemoveAll();
                objOut.Add("code", 0);
                objOut.Add("error", ErrorDesc.SYSTEM_ERROR);
            }

            return objOut;
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpOptions]
        public JObject SendPIN([FromBody]PINInfo requestInfo)
        {
            JObject objOut = new JObject();
            try
            {
                ChargeLogic cl = new ChargeLogic();

                // ChargeLogic.SendPIN reports its outcome as an int that is mapped to a code and
                // message below.
                switch (cl.SendPIN(requestInfo))
                {
                    case -1: // sent more than maximum
                        objOut.Add("code", -1);
                        objOut.Add("data", "sent more than maximum");
                        break;
                    case -2: // the interval of sending is too short
                        objOut.Add("code", -2);
                        objOut.Add("data", "sending interval is too short");
                        break;
                    case -3: // Md5 validate error
                        objOut.Add("code", -3);
                        objOut.Add("data", "md5 check is wrong");
                        break;
                    case 1: // success
                        objOut.Add("code", 1);
                        objOut.Add("data", "sending");
                        // Any return value other than -1, -2, -3 or 1 matches no case, so the
                        // response is an empty object with no "code".
                        break;
                }
            }
            catch (Exception ex)
            {
                // The null-conditional operators keep the log call from throwing when the request
                // body did not bind and requestInfo is null.
                LogEvent.WebAPILoger.Error(string.Format("OrdersController - SendPIN Error,phoneNum={0},RequestTime={1},MD5={2}"
                                , requestInfo?.PhoneNum
                                , requestInfo?.RequestTime
                                , requestInfo?.MD5), ex);
                objOut.RemoveAll();
                objOut.Add("code", 0);
                objOut.Add("error", ErrorDesc.SYSTEM_ERROR);
            }

            return objOut;
        }

        /// <summary>
        /// 校验验证码
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpOptions]
        public JObject CheckPIN([FromBody]KeyValuePair<string, string> phoneNumCode)
        {
            JObject objOut = new JObject();
            try
            {
                ChargeLogic cl = new ChargeLogic();

                // A null result means the check failed; it becomes code 0 with no "data" or
                // "error" entry. This tells it apart from the exception path, which adds "error".
                JObject resultJO = cl.CheckPIN(phoneNumCode);
                if (resultJO != null)
                {
                    objOut.Add("code", 1);
                    objOut.Add("data", resultJO);
                }
                else 
                {
                    objOut.Add("code", 0);
                }
            }
            catch (Exception ex)
            {
                LogEvent.WebAPILoger.Error(string.Format("OrdersController - CheckPIN Error,PhoneNum={0}。"
                               ,phoneNumCode.Key), ex);

                objOut.RemoveAll();
                objOut.Add("code", 0);
                objOut.Add("error", ErrorDesc.SYSTEM_ERROR);
            }

            return objOut;
        }

        /// <summary>
        /// 会员登录
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpOptions]
        public JObject APPLogin([FromBody]APP_Login login)
        {
            JObject objOut = new JObject();
            try
            {
                ChargeLogic cl = new ChargeLogic();

                // As in CheckPIN, a null result from ChargeLogic becomes a bare code 0, and any
                // non-null JObject is returned unchanged under "data".
                JObject resultJO = cl.APPLogin(login);
                if (resultJO != null)
                {
                    objOut.Add("code", 1);
                    objOut.Add("data", resultJO);
                }
                else
                {
                    objOut.Add("code", 0);
                }
            }
            catch (Exception ex)
            {
                LogEvent.WebAPILoger.Error(string.Format("OrdersController - APPLogin Error,login.PhoneNum={0},login.DeviceID={1},login.MD5={2}"
                    , login?.PhoneNum
                    , login?.DeviceID
                    , login?.MD5), ex);
                objOut.RemoveAll();
                objOut.Add("code", 0);
                objOut.Add("error", ErrorDesc.SYSTEM_ERROR);
            }

            return objOut;
        }

        /// <summary>
        /// 获取分享信息
        /// </summary>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject GetShareInfo()
        {
            JObject objOut = new JObject();
            try
            {
                ChargeLogic cl = new ChargeLogic();

                APP_Share resultObj = cl.GetShareInfo();
                if (resultObj != null)
                {
                    objOut.Add("code", 1);
                    objOut.Add("data", JToken.FromObject(resultObj));
                }
                else
                {
                    objOut.Add("code", 0);
                    // Unlike the null branches of CheckPIN and APPLogin, this one also adds a
                    // "data" key, so clients see code 0 together with an explicit data entry.
                    objOut.Add("data", null);
                }
            }
            catch (Exception ex)
            {
                LogEvent.WebAPILoger.Error("OrdersController - GetShareInfo Error", ex);

                objOut.RemoveAll();
                objOut.Add("code", 0);
                objOut.Add("error", ErrorDesc.SYSTEM_ERROR);
            }

            return objOut;
        }
    }
}
