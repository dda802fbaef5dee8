/*
 * Handles phone-number login for the app with one-time codes kept in Redis database 15. SendPIN
 * checks the request hash, applies a daily cap and a minimum gap per phone, stores a new code
 * under hash "PIN" and writes the message to the notification log. CheckPIN and APPLogin both read
 * the stored code through GetValidPIN, which drops expired codes. On a match they call
 * LoginAPPUser, which creates the database user if needed, caches it under "APPUser" and issues a
 * fresh token.
 */
using Dapper;
using Newtonsoft.Json.Linq;
using RedisHelp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common;
using WxPayAPI.Models;
using wxWebAPI.Common;
using wxWebAPI.Models;
using static TeldaTo.Xian.LogManager.LogEvent;

namespace WxPayAPI
{
    public partial class ChargeLogic
    {
        //验证码发送间隔（秒）
        private const int PINSendInterval = 60;
        //每个手机号每天最多发送次数
        private const int PINMaxSendCount = 10;
        //验证码有效期（秒），与PayLogic.CheckAndUpdatePhone相同
        private const int PINValidSeconds = 600;

        /// <summary>
        /// 检测版本：Redis(15) "AppInfo" 的 "APPVersion" 为最新发布的版本，其update为发布时定的更新方式
        /// </summary>
        /// <param name="version">客户端的versionCode</param>
        /// <returns></returns>
        public APPVersion CheckAPPVersion(int version)
        {
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            // When nothing is stored, a new object carrying the client's own version is used, so
            // the check below gives the no-update value.
            APPVersion latest = redis.HashGet<APPVersion>("AppInfo", "APPVersion") ?? new APPVersion { versionCode = version };
            // Clients at or above the published versionCode get the no-update value; older clients
            // keep the update mode stored with the release.
            if (version >= latest.versionCode)
            {
                latest.update = (int)EnumAPPUpdate.无需更新;
            }
            return latest;
        }

        /// <summary>
        /// 发送验证码：MD5为 PhoneNum+RequestTime 的MD5；验证码存入Redis(15) "PIN"，短信通知写入Notification日志
        /// </summary>
        /// <param name="requestInfo"></param>
        /// <returns>1 发送中，-1 超过最多次数，-2 发送间隔太短，-3 MD5校验错误</returns>
        public int SendPIN(PINInfo requestInfo)
        {
            if (requestInfo.MD5 != WechatUtility.ToMD5(requestInfo.PhoneNum + requestInfo.RequestTime))
            {
                return -3;
            }
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            PINInfo last = redis.HashGet<PINInfo>("PIN", requestInfo.PhoneNum);
            // The count carries over only when the last send was today by the server clock; e.g.
            // 10 sends yesterday give a count of 0 now.
            int sendCount = last != null && last.LastSendTime.HasValue && last.LastSendTime.Value.Date == DateTime.Today ? last.SendCount : 0;
            if (sendCount >= PINMaxSendCount)
            {
                return -1;
            }
            // E.g. a send 45 seconds after the previous one is refused with -2, since 45 is under
            // the 60-second gap.
            if (last != null && last.LastSendTime.HasValue && DateTime.Now.Subtract(last.LastSendTime.Value).TotalSeconds < PINSendInterval)
            {
                return -2;
            }

            PINInfo pinInfo = new PINInfo();
            // The generator is seeded from a new GUID's hash, and Next(100000, 1000000) yields a
            // six-digit code from 100000 to 999999.
            pinInfo.PIN = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 1000000).ToString();
            pinInfo.LastSendTime = DateTime.Now;
            pinInfo.SendCount = sendCount + 1;
            // Overwrites the stored entry, so the previous code stops matching as soon as a new
            // one is sent.
            redis.HashSet<PINInfo>("PIN", requestInfo.PhoneNum, pinInfo);
            NotificationLoger.Info(string.Format("SendPIN - phoneNum={0},您的验证码是{1}，{2}分钟内有效", requestInfo.PhoneNum, pinInfo.PIN, PINValidSeconds / 60));
            return 1;
        }

        /// <summary>
        /// 校验验证码，通过则登录
        /// </summary>
        /// <param name="phoneNumCode">手机号，验证码</param>
        /// <returns>userToken及用户信息，验证码不对或过期时为null</returns>
        public JObject CheckPIN(KeyValuePair<string, string> phoneNumCode)
        {
            PINInfo pinInfo = GetValidPIN(phoneNumCode.Key);
            if (pinInfo == null || pinInfo.PIN != phoneNumCode.Value)
            {
                return null;
            }
            return LoginAPPUser(phoneNumCode.Key);
        }

        /// <summary>
        /// 会员登录：MD5为 PhoneNum+DeviceID+验证码 的MD5
        /// </summary>
        /// <param name="login"></param>
        /// <returns>userToken及用户信息，拒绝时为null</returns>
        public JObject APPLogin(APP_Login login)
        {
            PINInfo pinInfo = GetValidPIN(login.PhoneNum);
            // The code itself is not sent here; the client proves it knows the code by hashing it
            // together with the phone number and device ID.
            if (pinInfo == null || login.MD5 != WechatUtility.ToMD5(login.PhoneNum + login.DeviceID + pinInfo.PIN))
            {
                return null;
            }
            return LoginAPPUser(login.PhoneNum);
        }

        /// <summary>
        /// 手机号未过期的验证码
        /// </summary>
        private PINInfo GetValidPIN(string phoneNum)
        {
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            PINInfo pinInfo = redis.HashGet<PINInfo>("PIN", phoneNum);
            // The comparison uses >=, so a code sent exactly 600 seconds ago or earlier counts as
            // expired.
            if (pinInfo == null || string.IsNullOrEmpty(pinInfo.PIN) || !pinInfo.LastSendTime.HasValue
                || DateTime.Now.Subtract(pinInfo.LastSendTime.Value).TotalSeconds >= PINValidSeconds)
            {
                return null;
            }
            return pinInfo;
        }

        /// <summary>
        /// 登录：新会员先建立APP用户，用户信息存入Redis(15) "APPUser"，生成新的userToken
        /// </summary>
        private JObject LoginAPPUser(string phoneNum)
        {
            APP_User user;
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                user = conn.Query<APP_User>("APP_GetUser", new { loginid = phoneNum }, commandType: CommandType.StoredProcedure).FirstOrDefault();
                if (user == null)
                {
                    // An unknown phone number is registered with the number as its profile and
                    // null for the other fields, then read back. First throws if no row comes
                    // back.
                    conn.Execute("APP_UpdateUser", new { loginid = phoneNum, nickname = (string)null, profile = phoneNum, sex = (int?)null, birthday = (string)null },
                        commandType: CommandType.StoredProcedure);
                    user = conn.Query<APP_User>("APP_GetUser", new { loginid = phoneNum }, commandType: CommandType.StoredProcedure).First();
                }
            }
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            redis.HashSet<APP_User>("APPUser", phoneNum, user);

            // The token is a GUID written as 32 hex digits without hyphens, and each login issues
            // a new one.
            string userToken = Guid.NewGuid().ToString("N");
            SaveTokenToRedis(userToken, phoneNum);

            user.profile = GetAPPUserProfile(user.profile);
            JObject result = new JObject();
            result.Add("userToken", userToken);
            result.Add("user", JToken.FromObject(user));
            return result;
        }
    }
}
