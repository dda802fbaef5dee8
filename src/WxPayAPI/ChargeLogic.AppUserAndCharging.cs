/*
 * Handles user accounts and charging for a web API. Users, tokens, device states, stations and
 * each user's list of active devices are read from and written to Redis database 15, and
 * relational data is reached through Dapper. Most entry points first turn a userToken into a login
 * id and return null, false or an error JObject when that lookup yields nothing. Start requests
 * check the gun state, the number of devices already charging and, for app users, the balance, in
 * that order, before an order record is built. Stop requests locate the user's device and hand it
 * to StopCharge. Profile pictures are PNG files under ~/Profile whose names embed the login id.
 */
using Dapper;
using Newtonsoft.Json.Linq;
using RedisHelp;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using TeldaTo.Xian.LogManager;
using Common;
using WxPayAPI.Models;
using wxWebAPI.Common;
using wxWebAPI.Models;

namespace WxPayAPI
{
    public partial class ChargeLogic
    {
        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="userToken"></param>
        /// <returns></returns>
        public APP_User GetAPPUser(string userToken)
        {
            if (string.IsNullOrEmpty(userToken))
            {
                return null;
            }
            // The cached user is read from the "APPUser" hash keyed by login id. The database
            // figures below are then layered onto that cached object.
            var redisHelper = new RedisHelper(15, RedisConnectionString);
            string loginId = GetOpenIDByUserToken(userToken);
            if (string.IsNullOrEmpty(loginId))
                return null;
            var user = redisHelper.HashGet<APP_User>("APPUser", loginId);

            try
            {
                // The profile is recomputed on every read, so whatever the cache holds in profile
                // (UpdateAPPUser stores the bare login id there) is replaced by a relative image
                // path.
                user.profile = GetAPPUserProfile(loginId);
                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    // The three SELECTs come back as three result sets on one round trip. They
                    // must be read in the same order as written: cost total, linked cards, then
                    // phone-shared cards.
                    string sql = "SELECT isnull(sum(chargecost+servicecost),0) AS integral FROM histroy_order_cost A WHERE A.userid = @loginid;" +
                        @"SELECT count(*) AS card FROM lco_customer B,cfg_card C WHERE   B.customerid = C.customerid AND (B.phone=@loginid) AND B.deleteOrUser = 0 and C.OneMore=1 and C.type = 1;" +
                        "SELECT count(*) FROM cfg_card_usablephone WHERE usablePhone LIKE '%' + @loginid + '%'";
                    SqlMapper.GridReader reader = conn.QueryMultiple(sql, new { loginid = loginId });
                    // isnull(...,0) makes the sum 0 instead of NULL when the user has no order
                    // history, so FirstOrDefault always gets a row.
                    user.integral = reader.Read<int>(true).FirstOrDefault();
                    // C# evaluates operands left to right, so the second result set is consumed
                    // before the third. card is the count of the user's own cards (OneMore=1,
                    // type=1, not deleted) plus the count of cfg_card_usablephone rows. Those rows
                    // are matched with a LIKE substring, so any row whose usablePhone merely
                    // contains the login id is counted too.
                    user.card = reader.Read<int>(true).FirstOrDefault() + reader.Read<int>(true).FirstOrDefault();

                    string userSql = "SELECT * FROM lco_wxcustomer WHERE openid = @openid";
                    IEnumerable<Wxcustomer> users = conn.Query<Wxcustomer>(userSql, new { openid = loginId });
                    if (users.Any())
                    {
                        // carType is copied whenever a wxcustomer row exists. Endurance, plate and
                        // production date are copied only when all three are non-null, so a partly
                        // filled row leaves those three unset.
                        user.carType = users.FirstOrDefault().carType;
                        if (users.FirstOrDefault().endurance != null && users.FirstOrDefault().plate != null && users.FirstOrDefault().productionDate != null)
                        {
                            // int.Parse throws on non-numeric text. The catch below logs that, and
                            // the user is still returned with the fields set up to this point.
                            user.endurance = int.Parse(users.FirstOrDefault().endurance);
                            user.plate = users.FirstOrDefault().plate;
                            user.productionDate = users.FirstOrDefault().productionDate;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any database failure is logged rather than rethrown. The caller then receives
                // the cached user without the database-derived fields.
                LogEvent.WebAPILoger.Error(string.Format("获取用户信息失败，openid={0},{1}", loginId, ex));
            }

            return user;
            
        }


        /// <summary>
        /// Takes a login id and returns a web-relative path: either Profile/profile_&lt;id&gt;.png
        /// when that file exists on disk, or the fixed default image. It depends on
        /// HttpContext.Current, so it only works while a request is being served.
        /// </summary>
        private string GetAPPUserProfile(string profile_path)
        {
            string profilepath = System.Web.HttpContext.Current.Server.MapPath("~/Profile/profile_" + profile_path + ".png");
            if (System.IO.File.Exists(profilepath))
            {
                return "Profile/profile_" + profile_path + ".png";
            }
            else
                return "Profile/profile_defultimage.png";

        }

        /// <summary>
        /// 获得userToken对应的用户openid
        /// </summary>
        /// <param name="userToken"></param>
        /// <returns></returns>
        public string GetUserOpenId(string userToken)
        {
            // Returns null for an empty token without a lookup. Otherwise it returns whatever the
            // token lookup yields.
            if (String.IsNullOrEmpty(userToken))
                return null;
            string openid = GetOpenIDByUserToken(userToken);
            return openid;
        }

        public int? GetAPPUserBalance(string userToken)
        {
            if (String.IsNullOrEmpty(userToken))
                return null;
            APP_User user = GetAPPUser(userToken);
            // The two "no value" cases differ: an empty token gives null, while a token whose user
            // cannot be loaded gives 0.
            return user == null ? 0 : user.Balance;
        }

        APP_User GetAPPUserFromDB(string phoneNum)
        {
                APP_User user = new APP_User();              
                var param = new DynamicParameters();
                param.Add("@loginid", phoneNum);
                

                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    string sql = "APP_GetUser";
                    // The APP_GetUser stored procedure is called with @loginid. First() throws
                    // when it returns no rows, so an unknown login id surfaces as an exception
                    // rather than null.
                    IEnumerable<APP_User> users = conn.Query<APP_User>(sql, param, commandType: CommandType.StoredProcedure);
                    user = users.First();
                }
                return user;
        }

        APP_User GetAPPUserFromDBbyToken(string userToken)
        {                                
                if (String.IsNullOrEmpty(userToken))
                return null;
                // This is the same load as GetAPPUserFromDB, except the login id comes from the
                // token. It returns null when the token is empty or resolves to nothing.
                string loginID = GetOpenIDByUserToken(userToken);
                if (string.IsNullOrEmpty(loginID))
                    return null;

                APP_User user = new APP_User();
                var param = new DynamicParameters();
                param.Add("@loginid", loginID);
                
                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    string sql = "APP_GetUser";
                    IEnumerable<APP_User> users = conn.Query<APP_User>(sql, param, commandType: CommandType.StoredProcedure);
                    user = users.First();
                }
                return user;
        }
        /// <summary>
        /// 更新或创建APPUser
        /// </summary>
        /// <param name="user"></param>
        /// <param name="userToken"></param>
        /// <returns></returns>
        public APP_User UpdateAPPUser(APP_User user, string userToken)
        {           
            if (string.IsNullOrEmpty(userToken))
            {
                return null;
            }
            string loginID = GetOpenIDByUserToken(userToken);
            if (loginID == "" || loginID == null)
                return null;
          
            var redisHelper = new RedisHelp.RedisHelper(15, RedisConnectionString);
            // The Redis copy is preferred. The database is read only on a cache miss, and that
            // read throws if the user is unknown there too.
            APP_User redis_user = redisHelper.HashGet<APP_User>("APPUser", loginID);
            if (redis_user == null)
            {
                redis_user = GetAPPUserFromDB(loginID);
            }
            if (redis_user == null)
                return null;

            APP_User dbUser = new APP_User();

            var param = new DynamicParameters();
            param.Add("@loginid", loginID);
            param.Add("@nickname", user.nickname);
            // The profile column is set to the login id itself rather than a path. Readers turn it
            // into a path with GetAPPUserProfile.
            param.Add("@profile", loginID);
            param.Add("@sex", user.sex);
            param.Add("@birthday", user.birthday);


            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                if (conn.State == ConnectionState.Broken || conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }

                // The stored procedure runs inside an explicit transaction, which is why the
                // connection must be open first.
                IDbTransaction tran = conn.BeginTransaction();
                try
                {
                    string sql = "APP_UpdateUser";
                    conn.Query(sql, param, commandType: CommandType.StoredProcedure, transaction: tran);

                    redis_user.nickname = user.nickname;
                    redis_user.profile = loginID;
                    redis_user.sex = user.sex;
                    redis_user.birthday = user.birthday;
                    // The commit comes before the Redis write, so the cache is only refreshed once
                    // the database change is durable. If the procedure throws, the cache is left
                    // untouched.
                    tran.Commit();
                    redisHelper.HashSet<APP_User>("APPUser", loginID, redis_user);
                }
                catch(Exception ex)
                {
                    LogEvent.WebAPILoger.Error(string.Format("{0}更新信息失败", user), ex);
                    // Rollback is followed by returning null, which is the only failure signal
                    // callers get.
                    tran.Rollback();
                    return null;
                }
            }
            // The cached object keeps the login id in profile, while the returned object gets the
            // resolved image path.
            redis_user.profile = GetAPPUserProfile(redis_user.profile);
            return redis_user;
           
        }


        public bool UploadAPPUserProfile(UserProfile userProfile, string userToken, ref string Imagepath)
        {
            string username = System.Environment.UserName;
            string macjine = System.Environment.MachineName;
            username = "NETWORK SERVICE";
            if (string.IsNullOrEmpty(userToken))
            {
                return false;
            }
            string openid = GetOpenIDByUserToken(userToken);
            if (openid == "" || openid == null)
                return false;
            // Every upload for a user overwrites the same file, profile_<openid>.png.
            string profile_name = "profile_" + openid+".png";
            string savepath = System.Web.HttpContext.Current.Server.MapPath("~/Profile/" + profile_name);
            System.Drawing.Image image;
          // A data-URL style string such as "data:image/png;base64,AAAA" is split on commas and
          // only the part after the first comma is decoded. A bare base64 string is decoded as is.
          if (userProfile.profileStr.Split(',').Count() > 1)
          {
              image = StringToImage(userProfile.profileStr.Split(',')[1]);
          }
          else
          {
              image = StringToImage(userProfile.profileStr);
          }
            using (image)
            {
                // The image is always re-encoded as PNG, whatever format the base64 carried.
                image.Save(savepath, System.Drawing.Imaging.ImageFormat.Png);
            }
            // The returned path starts with "/", unlike the "Profile/..." paths that
            // GetAPPUserProfile returns.
            Imagepath = "/Profile/" + profile_name;
            return true;
        }

        public bool UploadAPPUserProfile(UserProfile userProfile, string userToken,string unused)
        {
            var retVal = false;
            // Takes the picture from the multipart request files instead of the base64 field in
            // userProfile.
            System.Web.HttpFileCollection uploadFiles = System.Web.HttpContext.Current.Request.Files;
            string loginID = WechatUtility.GetOpenIDByUserToken(userToken);
            string profile_name = "profile_" + loginID + ".png";
            string savepath = System.Web.HttpContext.Current.Server.MapPath("~/Profile/" + profile_name);
            RedisHelper redisHelper = new RedisHelper(15);
            try
            {
                System.Web.HttpPostedFile files;

                foreach (string file in uploadFiles.AllKeys)
                {
                    files = uploadFiles[file];
                    string fileName = Path.GetFileName(files.FileName);
                    // Only entries with a file name ending in .png (case-insensitive) are
                    // considered. Others are skipped silently.
                    if (string.IsNullOrEmpty(fileName) || !string.Equals(Path.GetExtension(fileName), ".png", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (files.ContentLength > 0)
                    {                     
                        if (!System.IO.Directory.Exists(Path.GetDirectoryName(savepath)))
                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(savepath));
                        // All matching files are saved to one path, so with several .png entries
                        // the last one wins. A success from an earlier file keeps retVal true even
                        // if a later save throws.
                        files.SaveAs(savepath);
                        // The saved relative path is written back into the caller's userProfile
                        // object.
                        userProfile.profileStr = "Profile/" + profile_name;
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent.WebAPILoger.Error(string.Format("保存用户头像照片失败openid={0}", loginID), ex);
            }
            return retVal;
        }


        public IEnumerable<Recharge> GetHistoryRecharge(string userToken, int minID)
        {
            IEnumerable<Recharge> recharges = new List<Recharge>();
            // A non-positive minID is replaced with Int32.MaxValue, the largest bound an int can
            // hold, before being passed as @minid.
            if (minID <= 0)
                minID = Int32.MaxValue;
            string loginID = GetOpenIDByUserToken(userToken);
            if (string.IsNullOrEmpty(loginID))
                return recharges;
            var param = new DynamicParameters();
            param.Add("@loginid", loginID);
            param.Add("@minid", minID);
            
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                string sql = "APP_GetRecharge";
                recharges = conn.Query<Recharge>(sql, param, commandType: CommandType.StoredProcedure);
            }
            return recharges;
        }

        public bool checkToken(string token)
        {
            // A token counts as valid only when it is non-empty and maps to a non-empty openid.
            return !string.IsNullOrEmpty(token) && !String.IsNullOrEmpty(GetOpenIDByUserToken(token));
        }

        public Image StringToImage(string imageStr)
            {
            // Convert.FromBase64String throws FormatException on malformed input, and that
            // propagates to the caller.
            byte[] imgByte = Convert.FromBase64String(imageStr);
            System.IO.MemoryStream memstr = new System.IO.MemoryStream(imgByte, 0, imgByte.Length);
            // The stream was built over imgByte, so this write copies the same bytes over
            // themselves. The Seek then rewinds to the start for decoding.
            memstr.Write(imgByte, 0, imgByte.Length);
            memstr.Seek(0, System.IO.SeekOrigin.Begin);
            // The MemoryStream is not disposed. GDI+ requires the source stream to stay open for
            // as long as an Image created from it is in use.
            Image returnImage = Image.FromStream(memstr);
            return returnImage;

            }
        private System.Drawing.Bitmap FileToBitmap(string fileName)
        {  
            // The whole file is read into memory and the file handle is closed at once, so the
            // file is not held locked after this method.
            System.IO.FileStream fsImage = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read,
            System.IO.FileShare.Read);
            byte[] byData = new byte[fsImage.Length];
            fsImage.Read(byData,0,byData.Length);
            fsImage.Close();
            System.IO.Stream ms = new System.IO.MemoryStream(byData);
            ms.Read(byData,0,byData.Length);  
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            System.IO.MemoryStream mst = null;
            try
            {
                mst = new System.IO.MemoryStream(byData);
                // The outer Bitmap copies the decoded image, so the result no longer depends on
                // ms, which is closed in the finally block.
                return new Bitmap(new Bitmap(ms)); 
            }
            catch (ArgumentNullException ex)
            {
                LogEvent.WebAPILoger.Error("文件换失败+FileToBitmap", ex);
                return null;
            }
            catch (ArgumentException exs)
            {
                // Invalid or unreadable image data raises ArgumentException from the Bitmap
                // constructor. It is logged and turned into a null result.
                LogEvent.WebAPILoger.Error("文件换失败+FileToBitmap", exs);
                return null;
            }
            finally
            { ms.Close(); }

            
        } 
          /// <summary>
          ///  把Bitmap 建立 Stream , 再把 Stream 转换成 byte[]
          /// </summary>
          /// <param name="bitmap"></param>
          /// <returns></returns>
        private static string BitmapToString(Bitmap bitmap)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                // The bitmap is encoded as PNG into memory. Its bytes are then copied out and
                // returned as base64, and any failure yields null.
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

                byte[] arr = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(arr, 0, (int)ms.Length);
                ms.Close();

                string imgStr = Convert.ToBase64String(arr);
                return imgStr;
            }
            catch (Exception)
            {
                return null;
            }
        }
        private void UpdateAPPUserTimestamp(string phoneNum)
        {
        }

        public List<string> NewGetChargingDevice(string userToken)
        {
            // Keeps the device codes whose gun state is 启动中, 充电中 or 暂停, skipping null entries.
            var devs = NewGetDeviceInfoByUserToken(userToken);

            var list = new List<string>();

            foreach (var dev in devs)
            {
                if (dev != null && (dev.GunState == EnumGunStatus.启动中 || dev.GunState == EnumGunStatus.充电中 || dev.GunState == EnumGunStatus.暂停))
                {
                    list.Add(dev.DeviceCode);
                }
            }
            return list;
        }

        public List<string> GetChargingDevicesByUserToken(string userToken)
        {

            var redis = new RedisHelper(15, ChargeLogic.RedisConnectionString);

            // The "Token" hash is read directly here. A token that is missing there gives a null
            // openId, which GetChargingDevices turns into a null result.
            var openId = redis.HashGetString("Token", userToken);

            return GetChargingDevices(openId);


        }

        public List<string> GetChargingDevices(string openId)
        {
            // The result is null, not an empty list, both when openId is empty and when Redis has
            // no entry. Callers therefore check for null before counting.
            List<string> devices = null;
            if (String.IsNullOrEmpty(openId))
                return devices;

            RedisHelper redis = new RedisHelper(15, ChargeLogic.RedisConnectionString);

            devices = redis.HashGet<List<string>>("ChargingDevice", openId);

            return devices;
        }

        public string GetChargingDevice(string userToken)
        {
            string chargingDeviceCode = null;
            // Unlike NewGetChargingDevice, this looks at a single device record and returns its
            // code only when the gun is in 启动中, 充电中 or 暂停.
            WXDeviceInfo info = GetDeviceInfoByUserToken(userToken);
            if (info != null)
            {
                if (info.GunState == EnumGunStatus.启动中 || info.GunState == EnumGunStatus.充电中 || info.GunState == EnumGunStatus.暂停)
                {
                    chargingDeviceCode = info.DeviceCode;
                }
            }
            return chargingDeviceCode;
        }

        public JObject StartCharge(string userToken, string deviceCode, string nickname)
        {
            RedisHelper redis = new RedisHelper(15, ChargeLogic.RedisConnectionString);
            JObject jo = new JObject();
            string openId = WechatUtility.GetOpenIDByUserToken(userToken);
            if (string.IsNullOrEmpty(openId))
            {
                // An unresolved token throws instead of returning an error JObject like the other
                // start methods do.
                throw new Exception("Token过期，请重新登陆");
            }
            string companyID = redis.HashGet<LCO_Station>("Station", WechatUtility.GetStationId(deviceCode)).CompanyID;
            // The trade number is "VIN" followed by a 17-digit timestamp down to milliseconds. The
            // same value is passed as both order numbers below.
            string tradeNo = "VIN" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            // The code root is the part before the first '|', so "A1|2" gives "A1". A code without
            // '|' is used whole.
            string codeRoot = deviceCode.Split('|')[0];
            // The start time is the current local time packed as a 14-digit yyyyMMddHHmmss number.
            long startTime = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
            bool retVal = new PayLogic().CreateRedisOrderFuwushang("",openId, 999999, nickname, deviceCode, codeRoot, tradeNo, tradeNo, startTime, EnumPaymentType.VIN, companyID, null, null, null);
            if (retVal)
            {
                jo.Add("code", 1);
                jo.Add("data", "启动中");
            }
            else
            {
                jo.Add("code", 0);
                jo.Add("data", "启动失败，请稍后再试，或选择其他设备");
            }
            return jo;
        }

        public JObject APPStart(string userToken, string deviceCode,int max)
        {
            JObject jo = new JObject();

            // The order of checks fixes which error a caller sees: device state (code 0), device
            // limit (code 3), token (code 0), balance (code 2). The device check needs no token.
            if (!CheckDeviceStatus(deviceCode))
            {
                jo.Add("code", 0);
                jo.Add("data", "设备不可用");
                return jo;
            }
                List<string> chargingDevices = GetChargingDevicesByUserToken(userToken);
                // The limit counts devices already listed for the user. With max 2 and two devices
                // listed, the request is refused with code 3.
                if (chargingDevices != null && chargingDevices.Count >= max)
                {
                    jo.Add("code", 3);
                    jo.Add("data", "已启动设备达到上限");
                    return jo;
                }
                APP_User appUser = GetAPPUser(userToken);           
                if (appUser == null)
                {
                    jo.Add("code", 0);
                    jo.Add("data", "Token过期，请重新登陆");
                    return jo;
                }
                int chargingDeviceCount = chargingDevices == null ? 0 : chargingDevices.Count;
                // The balance required grows with the number of devices already charging. See
                // CheckBalance.
                if (!CheckBalance(appUser.Balance, chargingDeviceCount))
                {
                    jo.Add("code", 2);
                    jo.Add("data", "余额不足");
                    return jo;
                }

                // The user's balance is passed as the order's total_fee.
                if (StartCharge(appUser.loginid, appUser.Balance, appUser.nickname, deviceCode, EnumPaymentType.app))
                {
                    jo.Add("code", 1);
                    jo.Add("data", "启动中");
                   
                }
                else
                {
                    jo.Add("code", 0);
                    jo.Add("data", "启动失败，请稍后再试，或选择其他设备");
                }
                return jo;

            
        }

        /// <summary>
        /// Platform starts use the loginID and token pair checked against Redis database 14 instead
        /// of a userToken, and they skip the balance check entirely.
        /// </summary>
        public JObject PlatformStartCharge(string loginID, string token, string deviceCode, int max)
        {
            JObject jo = new JObject();
            if (!CheckPlatformUser(loginID, token))
            {
                jo.Add("code", 0);
                jo.Add("data", "身份校验未通过");
                return jo;
            }

            if (!CheckDeviceStatus(deviceCode))
            {
                jo.Add("code", 0);
                jo.Add("data", "设备不可用");
                return jo;
            }
            List<string> chargingDevices = GetChargingDevices(loginID);
            if (chargingDevices != null && chargingDevices.Count >= max)
            {
                // Reaching the limit returns code 0 here, while APPStart returns code 3 for the
                // same case.
                jo.Add("code", 0);
                jo.Add("data", "已启动设备达到上限");
                return jo;
            }

            // The login id also serves as the nickname. The fixed number is passed as total_fee.
            if (StartCharge(loginID, 9999999, loginID, deviceCode, EnumPaymentType.平台))
            {
                jo.Add("code", 1);
                jo.Add("data", "启动中");
            }
            else
            {
                jo.Add("code", 0);
                jo.Add("data", "启动失败，请稍后再试，或选择其他设备");
            }
            return jo;
        }

        private bool StartCharge(string openid, int total_fee, string nickName,string deviceCode,EnumPaymentType paymentType)
        {
            RedisHelper redis = new RedisHelper(15, ChargeLogic.RedisConnectionString);

            string codeRoot = deviceCode.Split('|')[0];         
            long startTimestamp = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));

            // The device record for the new order is built with empty trade numbers.
            // ChargeAndSaveOrderInfo then issues the start and persists the record using the same
            // Redis helper.
            WXDeviceInfo info = CreateCurrentDeviceInfo(openid, total_fee, nickName, deviceCode, codeRoot, "", "", startTimestamp, paymentType,"");
            if (ChargeAndSaveOrderInfo(info, redis))
            {
                return true;
            }
            else
                return false;
        }
        internal bool APPStopCharge(string userToken, string deviceCode)
        {
            LogEvent.WebAPILoger.Debug(string.Format("ChargeLogic-PostStop, userToken={0}, deviceCode={1}", userToken, deviceCode));

            // Only devices tied to the token are searched. The first one with a matching code is
            // stopped, and false means no such device was found.
            var devs = NewGetDeviceInfoByUserToken(userToken);
            foreach (var dev in devs)
            {
                if (dev.DeviceCode == deviceCode)
                {
                    return StopCharge(dev);

                }
            }
            return false;
        }

        internal bool PlatformStopCharge(string loginID, string token, string deviceCode)
        {
            if (!CheckPlatformUser(loginID, token))
            {
                return false;
            }
            // The device is looked up by code alone. Once the platform credentials pass, nothing
            // checks who started it.
            WXDeviceInfo info = GetDeviceInfo(deviceCode);
            return StopCharge(info);
           
        }

        internal JObject APPStop(string userToken, string deviceCode)
        {
            LogEvent.WebAPILoger.Debug(string.Format("ChargeLogic-PostStop, userToken={0}, deviceCode={1}", userToken, deviceCode));
            JObject jo = new JObject();
            WXDeviceInfo info = GetDeviceInfo(deviceCode);
            string openId = GetUserOpenId(userToken);
           // Stopping is allowed only when the device's stored Openid equals the openid behind the
           // token.
           if (info != null && info.Openid == openId)
           {
               if (StopCharge(info))
               {
                   // The device is removed from the user's ChargingDevice list only after
                   // StopCharge succeeds, so a failed stop leaves the list as it was. List.Remove
                   // drops only the first matching entry.
                   List<string> openIDDevices = GetChargingDevices(openId);
                   openIDDevices.Remove(deviceCode);
                   RedisHelper redis = new RedisHelper(15, ChargeLogic.RedisConnectionString);
                   redis.HashSet<List<string>>("ChargingDevice", openId, openIDDevices);
                   jo.Add("code", 1);
                   jo.Add("data", "指令下发成功");             
               }
               else
               {
                   jo.Add("code", 0);
                   jo.Add("data", "指令下发失败");
               }
           }              
           else
           {
               jo.Add("code", 0);
               jo.Add("data", "非本人使用设备，不能停止");
           }                          
               return jo;
        }

        public APP_Share GetShareInfo()
        {
            APP_Share appShareInfo = new APP_Share();
            // Each value is read from appSettings. A key that is absent yields null for that
            // field.
            appShareInfo.url = ConfigurationManager.AppSettings["shareUrl"];
            appShareInfo.title = ConfigurationManager.AppSettings["shareTitle"];
            appShareInfo.content = ConfigurationManager.AppSettings["shareContent"];
            appShareInfo.imgUrl = ConfigurationManager.AppSettings["shareImgUrl"];
            return appShareInfo;



        }

        private bool CheckPlatformUser(string loginID, string token)
        {
            if (string.IsNullOrEmpty(loginID) || string.IsNullOrEmpty(token))
            {
                return false;
            }
            // Platform logins live in Redis database 14 under "Login", separate from the app data
            // in database 15.
            RedisHelper redis = new RedisHelper(14);

            LoginInfo loginInfo = redis.HashGet<LoginInfo>("Login", loginID);
            if (loginInfo == null)
            {
                return false;
            }
            // The token must match and the stored timestamp must be at most 3000 seconds old. A
            // login saved 2999 seconds ago passes, one saved 3001 seconds ago fails, and exactly
            // 3000 still passes.
            if (loginInfo.Token == token && (DateTime.Now - loginInfo.Timestamp).TotalSeconds <= 3000)
            {
                return true;
            }
            
	        return false;
        }

        public bool CheckDeviceStatus(string deviceCode)
        {
            RedisHelper redis = new RedisHelper(15, ChargeLogic.RedisConnectionString);
            // A device missing from the "DeviceInfo" hash counts as unavailable.
            WXDeviceInfo info = redis.HashGet<WXDeviceInfo>("DeviceInfo", deviceCode);
            if (info == null)
            {
                LogEvent.WebAPILoger.Info(string.Format("deviceCode={0}不存在", deviceCode));
                return false;
            }
            LogEvent.WebAPILoger.Info(string.Format("deviceCode={0}", deviceCode) + Enum.GetName(typeof(EnumGunStatus), info.GunState));
            // Only 连接, 暂停 and 充满 allow a start. 暂停 is also one of the states the charging-device
            // methods report as active, so a paused gun counts on both sides.
            if (info.GunState == EnumGunStatus.连接 || info.GunState == EnumGunStatus.暂停 || info.GunState == EnumGunStatus.充满)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The requirement starts at minimum, and each already-charging device i (counting from 0)
        /// adds increment + (i+1)*incrementIncrement. With minimum 1000, increment 1000,
        /// incrementIncrement 100 and two devices, that is 1000 + 1100 + 1200 = 3300.
        /// </summary>
        public bool CheckBalance(int balance, int chargingDeviceCount, int minimum, int increment, int incrementIncrement)
        {
            int req_balance = minimum;
            for (int i = 0; i < chargingDeviceCount; i++)
            {
                req_balance = req_balance + increment + (i + 1) * incrementIncrement;
            }
            LogEvent.WebAPILoger.Info(string.Format("balance={0}, need={1}", balance, req_balance));

            // The balance must be greater than or equal to the requirement. Meeting it exactly
            // passes.
            return balance >= req_balance ? true : false;
        }

        public bool CheckBalance(int balance, int chargingDeviceCount)
        {
            // Uses the fixed values 1000, 1000 and 0, so the requirement is 1000 × (devices + 1):
            // 1000 with none charging and 3000 with two.
            return CheckBalance(balance, chargingDeviceCount, 1000, 1000, 0);
        }
    }
}
