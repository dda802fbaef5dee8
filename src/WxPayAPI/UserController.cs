/*
 * Exposes the HTTP endpoints a mobile app or mini-program client calls for its user account. These
 * cover version checks, PIN codes and login, profile and balance, recharge history, starting and
 * stopping charging, phone binding, favourites, car brand and model data, brand image upload and
 * alarm info. Most actions create a fresh ChargeLogic, PayLogic, UserLogic or CollectLogic, make
 * one call and wrap the result in a JObject with a "code" key plus "data" or "error". Several
 * actions first resolve an openid from the user token and stop with code -10 when none is found.
 * Most exceptions are logged through WebAPILoger and turned into a code 0 reply instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Common;
using System.Data.SqlClient;
using WxPayAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static TeldaTo.Xian.LogManager.LogEvent;
using System.IO;
using Dapper;
using wxWebAPI.Common;
using wxWebAPI.Filters;
using WxPayAPI.Models;
using wxWebAPI.business;

namespace WxPayAPI
{
    /// <summary>
    /// The controller has no fields, so each request builds its own logic objects and reply and
    /// nothing is carried between calls.
    /// </summary>
    public class UserController : ApiController
    {
        /// <summary>
        /// Passes the client's version number to ChargeLogic.CheckAPPVersion and returns the
        /// resulting APPVersion under "data" with code 1; any exception gives code 0.
        /// </summary>
        [HttpGet, HttpOptions]
        public JObject CheckAPPVersion(Int32 version)
        {
            JObject message = new JObject();
            try
            {
                ChargeLogic charge = new ChargeLogic();
                wxWebAPI.Models.APPVersion appVersion = charge.CheckAPPVersion(version);
                message.Add("code", 1);
                message.Add("data", JToken.FromObject(appVersion));
            }
            catch (Exception e)
            {
                WebAPILoger.Error(string.Format("OrdersController - CheckAPPVersion Error,version={0}", version), e);
                // JObject.Add throws if the key already exists, so clearing first keeps the catch
                // block's own Add calls from failing when "code" was added before the exception.
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }

            return message;
        }

        /// <summary>
        /// Maps the integer from ChargeLogic.SendPIN onto the reply: -1 means too many sends, -2
        /// means too short an interval, -3 means the MD5 check failed, and 1 means the PIN is being
        /// sent.
        /// </summary>
        [HttpPost, HttpOptions]
        public JObject SendPIN([FromBody]WxPayAPI.Models.PINInfo requestInfo)
        {
            JObject message = new JObject();

            try
            {
                ChargeLogic charge = new ChargeLogic();
                var sendPINResult = charge.SendPIN(requestInfo);
                switch (sendPINResult)
                {
                    case -1:
                        message.Add("code", -1);
                        message.Add("data", "sent more than maximum");
                        break;
                    case -2:
                        message.Add("code", -2);
                        message.Add("data", "sending interval is too short");
                        break;
                    case -3:
                        message.Add("code", -3);
                        message.Add("data", "md5 check is wrong");
                        break;
                    case 1:
                        message.Add("code", 1);
                        message.Add("data", "sending");
                        break;
                    // Any other result adds nothing, so the client receives an empty object; for
                    // example, a result of 0 returns {}.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // The body may fail to bind and leave requestInfo null, so the null-conditional
                // reads keep the log call itself from throwing inside the catch.
                WebAPILoger.Error(string.Format("OrdersController - SendPIN Error,phoneNum={0},RequestTime={1},MD5={2}", requestInfo?.PhoneNum, requestInfo?.RequestTime, requestInfo?.MD5), e);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }

            return message;
        }

        /// <summary>
        /// Binds the body to a KeyValuePair; the log text treats Key as the phone number and Value
        /// as the PIN. A non-null result from ChargeLogic.CheckPIN goes out as data with code 1,
        /// and null gives code 0 with no data or error key.
        /// </summary>
        [HttpPost, HttpOptions]
        public JObject CheckPIN([FromBody]KeyValuePair<string, string> phoneNumCode)
        {
            JObject message = new JObject();

            try
            {
                ChargeLogic charge = new ChargeLogic();
                var resultPair = charge.CheckPIN(phoneNumCode);
                if (resultPair != null)
                {
                    message.Add("code", 1);
                    message.Add("data", resultPair);
                }
                else
                {
                    message.Add("code", 0);
                }
            }
            catch (Exception e)
            {
                // KeyValuePair is a struct, so reading Key and Value here cannot throw a null
                // reference even when the body was empty.
                WebAPILoger.Error(string.Format("OrdersController - CheckPIN Error,PhoneNum={0},PIN={1}。", phoneNumCode.Key, phoneNumCode.Value), e);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }

            return message;
        }

        //确认验证码更改手机号
        [HttpPost, HttpOptions]
        public JObject CheckAndUpdatePhone([FromBody]wxWebAPI.Models.cardapplet.CheckPin checkpin)
        {
            JObject message = new JObject();
            try
            {
                //验证token是否失效
                string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(checkpin.usertoken);
                // An empty openid means the token resolves to no user, so the action returns -10
                // before PayLogic is asked to change anything.
                if (string.IsNullOrEmpty(openid))
                {
                    message.Add("code", -10);
                    message.Add("error", "Token过期，请重新登陆");
                    return message;
                }
                // Phone changes go through PayLogic rather than ChargeLogic, and the result is
                // only a success flag.
                PayLogic p_PayLogic = new PayLogic();
                bool isSuccess = p_PayLogic.CheckAndUpdatePhone(checkpin);
                if (isSuccess)
                {
                    message.Add("code", 1);
                    message.Add("data", "更改手机号成功");
                }
                else
                {
                    message.Add("code", 0);
                    message.Add("data", "更改手机号失败");
                }
            }
            catch (Exception ex)
            {
                // Every call that can throw runs before the first Add in the try block, so no
                // clearing is needed. Unlike most actions, the failure text goes under "data"
                // rather than "error".
                message.Add("code", 0);
                WebAPILoger.Error("CheckAndUpdatePhone Error", ex);
                message.Add("data", "更改手机号出错");
            }

            return message;
        }

        /// <summary>
        /// ChargeLogic.APPLogin returns a ready JObject or null; non-null is wrapped under "data"
        /// with code 1, and null gives a bare code 0.
        /// </summary>
        [HttpPost, HttpOptions]
        public JObject APPLogin([FromBody]WxPayAPI.Models.APP_Login login)
        {
            JObject message = new JObject();

            try
            {
                ChargeLogic charge = new ChargeLogic();
                JObject login_Result = charge.APPLogin(login);
                if (login_Result != null)
                {
                    message.Add("code", 1);
                    message.Add("data", login_Result);
                }
                else
                {
                    message.Add("code", 0);
                }

            }
            catch (Exception e)
            {
                // The null-conditional reads cover a body that did not bind, so logging the failed
                // login cannot throw a second exception.
                WebAPILoger.Error(string.Format("OrdersController - APPLogin Error,login.PhoneNum={0},login.DeviceID={1},login.MD5={2}", login?.PhoneNum, login?.DeviceID, login?.MD5), e);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }

            return message;
        }

        [HttpGet, HttpOptions]
        public JObject GetAPPUser(string userToken)
        {
            JObject message = new JObject();
            try
            {
                ChargeLogic charge = new ChargeLogic();

                // The returned user is serialized without a null check, so what the client sees
                // for an unknown token depends on ChargeLogic.GetAPPUser.
                wxWebAPI.Models.APP_User user = charge.GetAPPUser(userToken);

                message.Add("code", 1);
                message.Add("data", JToken.FromObject(user));
            }
            catch (Exception e)
            {
                WebAPILoger.Error(string.Format("OrdersController - GetAPPUser Error,userToken={0}", userToken), e);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return message;
        }

        [HttpGet, HttpOptions]
        public JObject GetAPPUserBalance(string userToken)
        {
            JObject message = new JObject();
            try
            {
                ChargeLogic charge = new ChargeLogic();

                int? balance = charge.GetAPPUserBalance(userToken);

                // A missing balance still sends data 0, but with code 0, so clients must check
                // code to tell "no balance" from a real zero balance (code 1, data 0).
                if (balance.HasValue)
                {
                    message.Add("code", 1);
                    message.Add("data", balance.Value);
                }
                else
                {
                    message.Add("code", 0);
                    message.Add("data", 0);
                }
            }
            catch (Exception e)
            {
                WebAPILoger.Error(string.Format("OrdersController - GetAPPUserBalance Error,userToken={0}", userToken), e);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return message;
        }

        /// <summary>
        /// The user fields come from the body and the token from the query string;
        /// ChargeLogic.UpdateAPPUser returns the updated user, or null, which becomes code 0 with
        /// data null.
        /// </summary>
        [HttpPost, HttpOptions]
        public JObject UpdateAPPUser([FromBody]wxWebAPI.Models.APP_User user, string userToken)
        {
            JObject message = new JObject();
            try
            {
                ChargeLogic charge = new ChargeLogic();

                wxWebAPI.Models.APP_User result = charge.UpdateAPPUser(user, userToken);
                if (result == null)
                {
                    message.Add("code", 0);
                    message.Add("data", null);
                }
                else
                {
                    message.Add("code", 1);
                    message.Add("data", JToken.FromObject(result));
                }
            }
            catch (Exception e)
            {
                // The log text is built from two formatted halves, and the null-conditional reads
                // cover a body that failed to bind.
                WebAPILoger.Error(
                    string.Format("OrdersController - UpdateAPPUser Error,userToken={0},user.loginid={1},", userToken, user?.loginid) +
                    string.Format("user.nickname={0},user.sex={1},user.birthday={2}", user?.nickname, user?.sex, user?.birthday)
                    , e);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return message;
        }

        /// <summary>
        /// APP上传用户照片
        /// </summary>
        [HttpPost, HttpOptions]
        public JObject UploadAPPUserProfile([FromBody]wxWebAPI.Models.UserProfile userProfile, string userToken)
        {
            JObject message = new JObject();
            try
            {
                string strUserProfile = string.Empty;//获取之前用户照片记录
                ChargeLogic p_ChargeLogic = new ChargeLogic();
                // strUserProfile is passed by ref, so UploadAPPUserProfile can write the previous
                // photo record back into it; only the returned flag decides the code.
                bool isSuccess = p_ChargeLogic.UploadAPPUserProfile(userProfile, userToken, ref strUserProfile);

                if (isSuccess)
                {
                    message.Add("code", 1);
                }
                else
                {
                    message.Add("code", 0);
                }
            }
            catch (Exception e)
            {
                WebAPILoger.Error(
                    string.Format("OrdersController - UploadAPPUserProfile Error,userToken={0}, userProfile={1}", userToken, userProfile)
                    , e);
                message.RemoveAll();
                // The failure reply here has only code 0, with no "error" key.
                message.Add("code", 0);
            }
            return message;
        }



        #region 充值记录
        [HttpGet, HttpOptions]
        public JObject GetHistoryRecharge(string userToken, int minID = 0)
        {
            JObject message = new JObject();
            try
            {
                ChargeLogic charge = new ChargeLogic();

                var result = charge.GetHistoryRecharge(userToken, minID);

                if (result != null)
                {
                    message.Add("code", 1);
                    message.Add("data", JToken.FromObject(result));
                    // Reports the id of the last record returned, or 0 for an empty list, as a
                    // value for the minID parameter; for example, records with ids 50, 49 and 48
                    // give minid 48.
                    message.Add("minid", result.Any() ? result.Last().id : 0);
                }
                else
                {
                    // A null list from ChargeLogic gives code 0, while an empty list still gives
                    // code 1 with an empty array and minid 0.
                    message.Add("code", 0);
                    message.Add("data", null);
                }
            }
            catch (Exception e)
            {
                WebAPILoger.Error(string.Format("GetHistoryRecharge userToken={0}", userToken), e);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return message;
        }
         #endregion

        #region 可用充电设备

        [HttpGet, HttpOptions, TokenFilter]
        public JObject GetChargingDevice(string userToken)
        {
            JObject message = new JObject();
            try
            {
                ChargeLogic charge = new ChargeLogic();

                // Device codes come from ChargeLogic.NewGetChargingDevice, and the code depends
                // only on whether that list is null.
                List<string> deviceCodeList = charge.NewGetChargingDevice(userToken);
                
                if (deviceCodeList != null)
                {
                    message.Add("code", 1);
                }
                else
                {
                    message.Add("code", 0);
                }
                // The data key is added in both branches, after code is set.
                message.Add("data",JToken.FromObject(deviceCodeList));
            }
            catch (Exception e)
            {
                WebAPILoger.Error(string.Format("OrdersController - APPStartCharge Error,userToken={0}", userToken), e);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return message;
        }
        #endregion

        #region APP开始充电

        [HttpGet, HttpOptions]
        public JObject APPStartCharge(string userToken, string deviceCode, string nickname)
        {
            JObject message = new JObject();
            try
            {
                ChargeLogic charge = new ChargeLogic();

                // The reply is whatever JObject ChargeLogic.StartCharge builds, so its keys and
                // codes are defined there rather than in this action.
                message = charge.StartCharge(userToken,deviceCode,nickname);
            }
            catch (Exception e)
            {
                WebAPILoger.Error(string.Format("OrdersController - APPStartCharge Error,deviceCode={0}", deviceCode), e);
                // If StartCharge threw, the assignment never happened and message is still the
                // empty object created above.
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return message;
        }
        #endregion

        #region APP结束充电
        [HttpGet, HttpOptions, TokenFilter]
        public JObject APPStopCharge(string userToken, string deviceCode)
        {
            JObject message = new JObject();
            try
            {
                ChargeLogic charge = new ChargeLogic();

                // PostStop reports only success or failure; on success the data is a fixed text
                // string, not a value returned by the logic layer.
                bool stopChargingResult = charge.PostStop(userToken, deviceCode);

                if (stopChargingResult)
                {
                    message.Add("code", 1);
                    message.Add("data", "此处可能返回一些其他信息");
                }
                else
                {
                    message.Add("code", 0);
                    message.Add("data", null);
                }
            }
            catch (Exception e)
            {
                WebAPILoger.Error(string.Format("OrdersController - APPStartCharge Error,userToken={0}, deviceCode={1}", userToken, deviceCode), e);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return message;
        }
        #endregion

        #region APP分享相关
        [HttpGet, HttpOptions]
        public JObject GetShareInfo()
        {
            JObject message = new JObject();
            try
            {
                ChargeLogic charge = new ChargeLogic();

                // Takes no input; ChargeLogic.GetShareInfo supplies the share content, and null
                // gives code 0 with data null.
                wxWebAPI.Models.APP_Share shareInfo = charge.GetShareInfo();

                if (shareInfo != null)
                {
                    message.Add("code", 1);
                    message.Add("data", JToken.FromObject(shareInfo));
                }
                else
                {
                    message.Add("code", 0);
                    message.Add("data", null);
                }
            }
            catch (Exception e)
            {
                WebAPILoger.Error("OrdersController - GetShareInfo Error", e);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return message;
        }
        #endregion
        #region 解密获取手机号
        /// <summary>
        /// 解密前端传来的数据
        /// </summary>
        /// <param name="userToken"></param>
        /// <param name="encryptedData"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        [HttpGet, HttpOptions, TokenFilter]
        public JObject DecryptPhoneNumber([FromUri]string userToken, string encryptedData, string iv,string nickname)
        {
            JObject message = new JObject();//保存解密手机号
            try
            {
                // The session key stored for this token is the AES key. The client's encryptedData
                // and iv are base64 strings, and all three are decoded to bytes before decryption.
                string sessionKey = WechatUtility.GetSessionKey(userToken);
                // Convert.FromBase64String throws FormatException on malformed input, which ends
                // in the code 0 reply from the catch block.
                byte[] data = Convert.FromBase64String(encryptedData);//加密数据
                byte[] key = Convert.FromBase64String(sessionKey);//sessionkey
                byte[] init = Convert.FromBase64String(iv);//init

                // UserLogic.AESDecrypt takes the key, then the iv, then the ciphertext, and must
                // return JSON text. The parsed object temporarily replaces message.
                message = JObject.Parse(UserLogic.AESDecrypt(key, init, data));//解密获取信息
                // GetValue returns null when the decrypted JSON has no phoneNumber property, and
                // the ToString call below then throws, which leads to the catch reply.
                object phoneNumber = message.GetValue("phoneNumber");

                if (!string.IsNullOrEmpty(phoneNumber.ToString()))
                {
                    UserLogic logic = new UserLogic();
                    // The phone number is bound to the token's user along with the nickname only
                    // when it is not empty.
                    logic.BindingPhoneNumber(phoneNumber.ToString(), userToken,nickname);
                }
                // Every other decrypted field is dropped, so a successful reply holds only
                // phoneNumber and has no "code" key.
                message.RemoveAll();
                message.Add("phoneNumber", phoneNumber.ToString());
            }
            catch(Exception e)
            {
                // The exception is formatted into the message text instead of being passed as a
                // separate argument.
                WebAPILoger.Error(string.Format("保存手机号失败！nickname={0},e={1}", nickname, e));
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return message;
        }
        #endregion
        #region 获取手机号
        [HttpGet, HttpOptions, TokenFilter]
        /// <summary>
        /// 获取绑定手机号
        /// </summary>
        /// <param name="userToken"></param>
        /// <returns></returns>
        public JObject GetPhoneNumber(string userToken)
        {
            JObject message = new JObject();//记录json对象
            // Starts empty so that a reply always has a string in phoneNumber, even when lookup
            // fails.
            string strPhone = "";//用户手机号
            try
            {
                //验证token是否失效
                string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(userToken);
                // The token check returns early with code -10, which is the only path that leaves
                // out the phoneNumber key.
                if (string.IsNullOrEmpty(openid))
                {
                    message.Add("code", -10);
                    message.Add("error", "Token过期，请重新登陆");
                    return message;
                }
                UserLogic logic = new UserLogic();
                strPhone = logic.GetPhoneNumber(userToken);//获取用户手机号
            }
            catch (Exception e)
            {
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
                WebAPILoger.Error("获取用户手机号异常", e);
            }
            // Added after the try/catch, so an error reply is code 0, the error, and an empty
            // phoneNumber; a success reply has phoneNumber but no "code".
            message.Add("phoneNumber", strPhone);
            return message;
        }
        #endregion
        #region 保存用户收藏信息
        /// <summary>
        /// 保存收藏信息
        /// </summary>
        /// <param name="usertoken"></param>
        /// <param name="stationid"></param>
        /// <param name="devicecode"></param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject PostCollect(string usertoken, string stationid = null, string devicecode = null)
        {
            JObject message = new JObject();
            try
            {
                //验证token是否失效
                string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(usertoken);
                if (string.IsNullOrEmpty(openid))
                {
                    message.Add("code", -10);
                    message.Add("error", "Token过期，请重新登陆");
                    return message;
                }
                CollectLogic collect = new CollectLogic();
                // stationid and devicecode are both optional and may be null;
                // CollectLogic.PostCollect decides which kind of favourite is saved from the
                // values given.
                bool isSuccess = collect.PostCollect(usertoken, stationid, devicecode);
                if (isSuccess)
                {
                    message.Add("code", 1);
                    message.Add("data", "success");
                }
                else
                {
                    message.Add("code", 0);
                    message.Add("data", "保存失败");
                }
            }
            catch (Exception ex)
            {
                message.Add("code", 0);
                // The system error text goes under "data" here, not under "error".
                message.Add("data", ErrorDesc.SYSTEM_ERROR);
                WebAPILoger.Error("保存收藏信息失败", ex);
            }

            return message;
        }
        #endregion
        #region 获取用户收藏终端信息
        /// <summary>
        /// 获取用户收藏终端
        /// </summary>
        /// <param name="usertoken"></param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject GetCollectGunInfo(string usertoken)
        {
            JObject message = new JObject();
            try
            {
                //验证token是否失效
                string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(usertoken);
                if (string.IsNullOrEmpty(openid))
                {
                    message.Add("code", -10);
                    message.Add("error", "Token过期，请重新登陆");
                    return message;
                }
                CollectLogic collect = new CollectLogic();
                List<wxWebAPI.Models.GunStatusInfo> info = collect.GetCollectGunInfo(usertoken);
                // An empty list still returns code 1 but with the string "无数据" as data, so data is
                // an array for some users and a string for others.
                if (info.Any())
                {
                    message.Add("code", 1);
                    message.Add("data", JToken.FromObject(info));
                }
                else
                {
                    message.Add("code", 1);
                    message.Add("data", "无数据");
                }
            }
            catch (Exception ex)
            {
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
                WebAPILoger.Error("获取收藏终端信息失败", ex);
            }

            return message;
        }
        #endregion
        #region 获取用户收藏场站信息
        /// <summary>
        /// 获取用户收藏场站
        /// </summary>
        /// <param name="usertoken"></param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject GetCollectInfo(string usertoken)
        {
            JObject message = new JObject();
            try
            {
                //验证token是否失效
                string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(usertoken);
                if (string.IsNullOrEmpty(openid))
                {
                    message.Add("code", -10);
                    message.Add("error", "Token过期，请重新登陆");
                    return message;
                }
                CollectLogic collect = new CollectLogic();
                // Unlike the device favourites above, a null list gives code 0, while an empty
                // list gives code 1 with an empty array.
                List<LCO_Station> info = collect.GetCollectInfo(usertoken);
                if (info != null)
                {
                    message.Add("code", 1);
                    message.Add("data", JToken.FromObject(info));
                }
                else
                {
                    message.Add("code", 0);
                    message.Add("data", "无数据");
                }
            }
            catch (Exception ex)
            {
                message.Add("code", 0);
                message.Add("error", ErrorDesc.SYSTEM_ERROR);
                WebAPILoger.Error("获取收藏场站信息失败", ex);
            }

            return message;
        }
        #endregion
        #region 删除指定收藏
        /// <summary>
        /// 删除收藏
        /// </summary>
        /// <param name="usertoken"></param>
        /// <param name="devicecode"></param>
        /// <param name="stationid"></param>
        /// <returns></returns>
        [HttpGet, HttpOptions]
        public JObject DeleteCollect(string usertoken, string devicecode = null, string stationid = null)
        {
            JObject message = new JObject();
            try
            {
                //验证token是否失效
                string openid = wxWebAPI.Common.WechatUtility.GetOpenIDByUserToken(usertoken);
                if (string.IsNullOrEmpty(openid))
                {
                    message.Add("code", -10);
                    message.Add("error", "Token过期，请重新登陆");
                    return message;
                }
                CollectLogic collect = new CollectLogic();
                bool isSuccess = collect.DeleteCollect(usertoken, devicecode, stationid);
                if (isSuccess)
                {
                    message.Add("code", 1);
                    message.Add("data", "success");
                }
                else
                {
                    message.Add("code", 0);
                    message.Add("data", "删除失败");
                }
            }
            catch (Exception ex)
            {
                message.Add("code", 0);
                message.Add("data", ErrorDesc.SYSTEM_ERROR);
                WebAPILoger.Error("删除收藏信息失败", ex);
            }

            return message;
        }
        #endregion

        #region 获取车辆公司列表
        [HttpGet, HttpOptions]
        public JObject GetTotalCarsCompany()
        {
            string strCarsCompany = string.Empty;
            JObject message = new JObject();
            try
            {
                UserLogic userLogic = new UserLogic();
                message.Add("code", 1);
                message.Add("data", JToken.FromObject(userLogic.GetTotalCarsCompany()));
            }
            catch (Exception ex)
            {
                WebAPILoger.Error("GetTotalCarsCompany Error", ex);
                // The indexer overwrites "code" set to 1 before the failure. "data" can still be
                // added with Add because the exception comes from GetTotalCarsCompany or
                // serialization before "data" exists.
                message["code"] = 0;
                message.Add("data", ErrorDesc.SYSTEM_ERROR);
            }
            return message;
        }
        #endregion

        #region 选择车辆公司滑出车辆型号
        [HttpGet, HttpOptions]
        public JObject getCarTypeByCarCompany(string carCompany)
        {
            JObject message = new JObject();
            try
            {
                UserLogic userLogic = new UserLogic();
                var result = userLogic.getCarTypeByCarCompany(carCompany);
                // An empty model list gives code 0 with "查无数据" rather than an empty array.
                if (result.Any())
                {
                    message.Add("code", 1);
                    message.Add("data", JToken.FromObject(result));
                }
                else
                {
                    message.Add("code", 0);
                    message.Add("data", "查无数据");
                }
            }
            catch (Exception ex)
            {
                message.Add("code", 0);
                WebAPILoger.Error("getCarTypeByCarCompany Error", ex);
                message.Add("data", ErrorDesc.SYSTEM_ERROR);
            }
            return message;

        }
        #endregion

        #region 用户提交车辆信息
        [HttpGet, HttpOptions]
        public JObject bindCar(string usertoken, string carsCompany, string carType,  int endurance,string carPlate = null ,  string productionDate = null)
        {
            JObject message = new JObject();
            try
            {
                UserLogic userLogic = new UserLogic();
                // The logic method takes its arguments in a different order from this action:
                // brand, type, token, plate, endurance, then production date.
                bool result = userLogic.bindCar(carsCompany, carType, usertoken,carPlate,endurance,productionDate);
                if (result)
                {
                    message.Add("code", 1);
                    message.Add("data", "success");
                }
                else
                {
                    message.Add("code", 0);
                    message.Add("data", "fail");
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error("bindCar Error", ex);
                // This catch reports -10, the same code other actions use for an unknown token,
                // rather than 0.
                message.Add("code", -10);
                message.Add("data", ErrorDesc.SYSTEM_ERROR);
            }
            return message;

        }
        #endregion

        #region 上传图片
        /// <summary>
        /// 上传图片
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpOptions]
        public JObject UploadImage()
        {
            // Files are read from the current request's multipart form rather than from method
            // parameters, and each one is saved under the CarsImages folder of the application
            // base directory.
            JObject message = new JObject();
            string rootpath = AppDomain.CurrentDomain.BaseDirectory;
            HttpFileCollection uploadFiles = System.Web.HttpContext.Current.Request.Files;

            //保存路径，放到网站根目录。如果文件夹不存在则需要创建
            string proFilePath = AppDomain.CurrentDomain.BaseDirectory + "CarsImages" + "\\";
            try
            {
                foreach (string item in uploadFiles.AllKeys)
                {
                    //HttpPostedFile 类允许访问单独上载的文件
                    HttpPostedFile file = uploadFiles[item];
                    // GetFileName keeps only the last segment of the client-supplied name,
                    // dropping any directory part.
                    string fileName = Path.GetFileName(file.FileName);
                    string baseFullPath = Path.GetFullPath(proFilePath);
                    string saveFullPath = Path.GetFullPath(Path.Combine(proFilePath, fileName));
                    // Rejects empty names and any name whose resolved path falls outside
                    // CarsImages or resolves to the folder itself. For example, "A.png" resolves
                    // to the base folder plus "A.png", which starts with and is longer than the
                    // base path, so it passes.
                    if (string.IsNullOrEmpty(fileName)
                        || !saveFullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase)
                        || saveFullPath.Length <= baseFullPath.Length)
                    {
                        throw new ArgumentException("文件名无效");
                    }
                    // A zero-length file is not written, but the database update and the success
                    // fields below still run for it.
                    if (file.ContentLength > 0)
                    {
                        if (!Directory.Exists(proFilePath))
                            Directory.CreateDirectory(proFilePath);
                        file.SaveAs(saveFullPath);
                    }
                    string imageUrl = "/CarsImages" + "/" + fileName;
                    using (var conn = WechatUtility.CreateDBConnection())
                    {
                        // Sets brandpicture to the full file name on the ev_brand row whose brand
                        // matches the name without its extension; for example, "BrandA.png"
                        // updates brand 'BrandA'.
                        string updateSql =
              string.Format("UPDATE ev_brand SET brandpicture  ='{0}'" +
               "WHERE brand = '{1}'", fileName, Path.GetFileNameWithoutExtension(fileName));
                        conn.Execute(updateSql);
                    }
                    // The indexer overwrites the fields on each pass, so with several files the
                    // reply describes the last one, and with no files the reply is an empty
                    // object.
                    message["code"] = 1;
                    message["description"] = "上传成功!";
                    message["imageUrl"] = imageUrl;
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error("FaultController - UploadImage", ex);
                message.RemoveAll();
                message.Add("code", 0);
                message.Add("description", "上传失败!");
                // Reports the inner exception's message when one exists, otherwise the exception's
                // own message.
                message.Add("error", (ex.InnerException ?? ex).Message);
            }

            return message;
        }
        #endregion
        #region 获取预警信息
        [HttpGet, HttpOptions]
        /// <summary>
        /// 获取预警信息
        /// </summary>
        /// <returns></returns>
        public JObject GetAlarmInfo()
        {
            JObject message = new JObject();
            try
            {
                UserLogic logic = new UserLogic();
                // The result is dynamic, so result.content is resolved at run time; a returned
                // type without a content member throws a binder exception and lands in the catch.
                dynamic result = logic.GetAlarmInfo();
                if (result != null && result.content != null)
                {
                    message.Add("code", 1);
                    // JProperty.FromObject is the static JToken.FromObject reached through a
                    // derived type, so it serializes the result like the other actions do.
                    message.Add("data", JProperty.FromObject(result));

                }
                else
                {
                    message.Add("code", 0);
                    // "null" here is a string value, not JSON null.
                    message.Add("data", "null");
                }


            }
            catch (Exception ex)
            {
                message.Add("code", 0);
                WebAPILoger.Error("GetAlarmInfo Error", ex);
                message.Add("data", "fail");
            }
            return message;
        }
        #endregion
    }
}
