/*
 * Serves the WeChat mini-program's user requests by combining Redis hashes with the lco_wxcustomer
 * table and the car dictionary tables. A user token maps to an openid through the Redis hash
 * "Token", and an openid maps to a phone through "UserAndPhone". Binding a phone writes the table
 * first and writes the Redis hash only after that succeeds. Car brands are read from the database
 * and grouped by initial letter through GetCharSpellCode and PushToDic, and car models are looked
 * up by brand name. GetAlarmInfo returns a notice only inside a time window read from app
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using static TeldaTo.Xian.LogManager.LogEvent;
using wxWebAPI.Common;
using Dapper;
using Common;
using wxWebAPI.Models;
using Newtonsoft.Json;
using RedisHelp;

namespace wxWebAPI.business
{
    public class UserLogic
    {

        /// <summary>
        /// 查看是否已注册， 获取手机号码
        /// </summary>
        /// <param name="usertoken"></param>
        /// <returns></returns>
        public string GetPhoneNumber(string usertoken)
        {
            var data = new RedisHelper((int)EnumUserRedisNum.WeiXin);
            string phoneNumber = null;
            string openid = null;
            try
            {
                openid = data.HashGetString("Token", usertoken);
                phoneNumber = data.HashGetString("UserAndPhone", openid) == null ? string.Empty : data.HashGetString("UserAndPhone", openid);
            }
            catch (Exception)
            {
                // Only the values read so far are logged, not the exception itself. phoneNumber is
                // always still null at this point.
                WebAPILoger.Error(string.Format("GetPhoneNumber fail openid={0},phoneNumber={1}", openid, phoneNumber));
            }

            return phoneNumber;
        }


        /// <summary>
        /// 绑定手机，保存手机号码
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <param name="userToken"></param>
        public void BindingPhoneNumber(string phoneNumber, string userToken, string nickname)
        {
            var data = new RedisHelper((int)EnumUserRedisNum.WeiXin);
            try
            {
                // The phone goes into Redis only after the database row is written, so Redis never
                // holds a phone the table lacks.
                var openid = data.HashGetString("Token", userToken);
                if (!SaveUserAndPhone(openid, phoneNumber, nickname))
                {
                    // SaveUserAndPhone reports failure by returning false rather than throwing.
                    // This line turns false into an exception, which the catch below logs and
                    // rethrows, and the Redis write is skipped.
                    throw new Exception("保存用户手机号失败");
                }
                data.HashSet<string>("UserAndPhone", openid, phoneNumber);
            }
            catch (Exception)
            {

                // Exceptions are logged and thrown on, so the caller learns that binding failed.
                WebAPILoger.Error(string.Format("保存手机号信息失败！phoneNumber={0},nickname={1}", phoneNumber, nickname));
                throw;
            }
        }


        /// <summary>
        /// 保存用户手机信息
        /// </summary>
        /// <param name="openid"></param>
        /// <param name="phone"></param>
        /// <returns></returns>
        public bool SaveUserAndPhone(string openid, string phone, string nickname)
        {
            var saved = false;
            try
            {
                using (var conn = WechatUtility.CreateDBConnection())
                {
                    var sql = @"if not exists(select 1 from lco_wxcustomer where openid=@openid)
                                         INSERT INTO dbo.lco_wxcustomer(openid, nickname, phone, avatarurl, gender, country, province, city, language) VALUES(@openid, @nickname, @phone, NULL, NULL, NULL, NULL, NULL, NULL)
                                    ELSE
                                         UPDATE lco_wxcustomer SET phone = @phone WHERE openid = @openid";
                    conn.Execute(sql, new { openid, nickname, phone });
                    saved = true;
                }
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("保存用户手机号失败openid={0},phone= {1} e={2}", openid, phone, ex.ToString()));
            }
            return saved;
        }

        /// <summary>
        /// 解密小程序中获取的手机号码
        /// </summary>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <param name="encData"></param>
        /// <returns></returns>
        public static string AESDecrypt(byte[] key, byte[] iv, byte[] encData)
        {

            byte[] decrypted = null;
            Rijndael rijCrypto = Rijndael.Create();

            try
            {
                //Creates the input stream from the encrypted data bytes stream  
                using (MemoryStream memoryStream = new MemoryStream(encData))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijCrypto.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                    {
                        using (MemoryStream output = new MemoryStream())
                        {
                            byte[] array = new byte[1024];
                            int bytes = 0;
                            while ((bytes = cryptoStream.Read(array, 0, array.Length)) > 0)
                            {
                                output.Write(array, 0, bytes);
                            }
                            decrypted = output.ToArray();
                        }
                    }
                }
            }
            catch
            {
                decrypted = null;
                WebAPILoger.Error("");
            }

            // The decrypted bytes are read as UTF-8 text; a failed decryption gives null.
            return decrypted == null ? null : System.Text.Encoding.UTF8.GetString(decrypted);
        }




        /// <summary>
        /// 获取所有品牌汽车，字母排序
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<string, List<CarsInfo>> GetTotalCarsCompany()
        {
            var jcarsCompany = new List<CarsInfo>();
            var sortCarcompany = new SortedDictionary<string, List<CarsInfo>>();
            try
            {
                var sqlCc = @"SELECT itemname,brandpicture FROM ev_dictionary A,ev_brand B WHERE classid = 6 AND A.itemname = B.brand  ORDER BY A.itemname ASC";
                jcarsCompany = WechatUtility.CreateDBConnection().Query<CarsInfo>(sqlCc).ToList();
                sortCarcompany = GetCharSpellCode(jcarsCompany);
            }
            catch (Exception e)
            {
                WebAPILoger.Error("获取车品牌失败", e);
            }

            return sortCarcompany;
        }


        /// <summary>
        /// 根据品牌获取车类型
        /// </summary>
        /// <param name="car"></param>
        /// <returns></returns>
        public List<dynamic> getCarTypeByCarCompany(string car)
        {
            var jCarType = new List<dynamic>();
            try
            {

                using (var conn = WechatUtility.CreateDBConnection())
                {
                    var sqlCt = @"SELECT  A.version,A.picture FROM ev_typeinformation A,ev_dictionary B WHERE B.itemname=@car AND A.brand = B.itemid ";
                    jCarType = conn.Query<dynamic>(sqlCt, new { car }).ToList();
                }
            }
            catch (Exception e)
            {
                WebAPILoger.Error("获取车类型出错", e);
            }
            return jCarType;
        }


        /// <summary>
        /// 绑定车辆信息 =》 保存至redis
        /// </summary>
        /// <param name="carCompany"></param>
        /// <param name="carType"></param>
        /// <param name="userToken"></param>
        /// <param name="carPlate"></param>
        /// <param name="endurance"></param>
        /// <param name="productionDate"></param>
        /// <returns></returns>
        public bool bindCar(string carCompany, string carType, string userToken, string carPlate, int endurance, string productionDate)
        {
            RedisHelper data = new RedisHelper((int)EnumUserRedisNum.WeiXin);
            bool bound = false;
            var openid = WechatUtility.GetOpenIDByUserToken(userToken);
            if (string.IsNullOrEmpty(openid))
            {
                throw new Exception("Token过期，请重新登陆");
            }
            var phoneNumber = data.HashGetString("UserAndPhone", openid) == null ? string.Empty : data.HashGetString("UserAndPhone", openid);
            var nickname = WechatUtility.GetNickName(openid);
            using (var conn = WechatUtility.CreateDBConnection())
            {
                var sql = @"IF NOT EXISTS(SELECT 1 FROM lco_wxcustomer WHERE openid = @openid)
                                         INSERT INTO lco_wxcustomer(openid, nickname, phone, avatarurl, gender, country, province, city, language, carType, plate, endurance,productionDate) VALUES(@openid, @nickname, @phoneNumber, NULL, NULL, NULL, NULL, NULL, NULL, @carName, @carPlate, @endurance, @productionDate)
                                         ELSE
                                         UPDATE lco_wxcustomer SET carType = @carName , plate = @carPlate , endurance = @endurance,productionDate = @productionDate  WHERE openid = @openid";
                int rows = conn.Execute(sql, new
                {
                    openid,
                    nickname,
                    phoneNumber,
                    carName = string.Format("{0}-{1}", carCompany, carType),
                    carPlate,
                    endurance,
                    productionDate
                });
                // The batch runs either the INSERT or the UPDATE for one openid, so success is
                // read as exactly one affected row. Any other count returns false.
                if (rows == 1)
                {
                    bound = true;
                }

            }
            return bound;
        }








        /// <summary>
        /// 按拼音排序
        /// </summary>
        /// <param name="cars"></param>
        /// <returns></returns>
        static SortedDictionary<string, List<CarsInfo>> GetCharSpellCode(List<CarsInfo> cars)
        {
            SortedDictionary<string, List<CarsInfo>> carsCompany = new SortedDictionary<string, List<CarsInfo>>();
            foreach (CarsInfo carName in cars)
            {
                long getValue = 0;
                // An empty itemname makes cnByte[0] throw, and a null one makes GetBytes throw.
                // GetTotalCarsCompany catches this and returns an empty dictionary.
                Byte[] cnByte = System.Text.Encoding.Default.GetBytes(carName.itemname);
                if (cnByte[0] < 128)
                {
                    // A name that starts with a Latin letter or a digit goes under that character, upper-cased.
                    PushToDic(carsCompany, carName.itemname.Substring(0, 1).ToUpper(), carName);
                    continue;
                }
                int highByte = cnByte[0];
                int lowByte = cnByte[1];
                // For example, bytes 200 and 100 give 200 * 256 + 100 = 51300, which falls in
                // 50906-51386 and is filed under "Q".
                getValue = highByte * 256 + lowByte;

                if (getValue >= 45217 && getValue <= 45252)
                {
                    PushToDic(carsCompany, "A", carName);
                }
                else if (getValue >= 45253 && getValue <= 45760)
                {
                    PushToDic(carsCompany, "B", carName);
                }
                else if (getValue >= 45761 && getValue <= 46317)
                {
                    PushToDic(carsCompany, "C", carName);
                }
                else if (getValue >= 46318 && getValue <= 46825)
                {
                    PushToDic(carsCompany, "D", carName);
                }
                else if ((getValue >= 46826 && getValue <= 47009))
                {
                    PushToDic(carsCompany, "E", carName);
                }
                else if (getValue >= 47010 && getValue <= 47296)
                {
                    PushToDic(carsCompany, "F", carName);
                }
                else if (getValue >= 47297 && getValue <= 47613)
                {
                    PushToDic(carsCompany, "G", carName);
                }
                else if (getValue >= 47614 && getValue <= 48118)
                {
                    PushToDic(carsCompany, "H", carName);
                }
                else if (getValue >= 48119 && getValue <= 49061)
                {
                    PushToDic(carsCompany, "J", carName);
                }
                else if (getValue >= 49062 && getValue <= 49323)
                {
                    PushToDic(carsCompany, "K", carName);
                }
                else if (getValue >= 49324 && getValue <= 49895)
                {
                    PushToDic(carsCompany, "L", carName);
                }
                else if (getValue >= 49896 && getValue <= 50370)
                {
                    PushToDic(carsCompany, "M", carName);
                }
                else if (getValue >= 50371 && getValue <= 50613)
                {
                    PushToDic(carsCompany, "N", carName);
                }
                else if (getValue >= 50614 && getValue <= 50621)
                {
                    PushToDic(carsCompany, "O", carName);
                }
                else if (getValue >= 50622 && getValue <= 50905)
                {
                    PushToDic(carsCompany, "P", carName);
                }
                else if (getValue >= 50906 && getValue <= 51386)
                {
                    PushToDic(carsCompany, "Q", carName);
                }
                else if (getValue >= 51387 && getValue <= 51445)
                {
                    PushToDic(carsCompany, "R", carName);
                }
                else if (getValue >= 51446 && getValue <= 52217)
                {
                    PushToDic(carsCompany, "S", carName);
                }
                else if (getValue >= 52218 && getValue <= 52697)
                {
                    PushToDic(carsCompany, "T", carName);
                }
                else if (getValue >= 52698 && getValue <= 52979)
                {
                    PushToDic(carsCompany, "W", carName);
                }
                else if (getValue >= 52980 && getValue <= 53688)
                {
                    PushToDic(carsCompany, "X", carName);
                }
                else if (getValue >= 53689 && getValue <= 54480)
                {
                    PushToDic(carsCompany, "Y", carName);
                }
                else if (getValue >= 54481 && getValue <= 55289)
                {
                    PushToDic(carsCompany, "Z", carName);
                }
            }
            return carsCompany;
        }


        /// <summary>
        /// 存入汽车字典
        /// </summary>
        /// <param name="carsCompany"></param>
        /// <param name="letter"></param>
        /// <param name="carsName"></param>
        public static void PushToDic(SortedDictionary<string, List<CarsInfo>> carsCompany, string letter, CarsInfo carsName)
        {
            if (carsCompany.ContainsKey(letter))
            {
                carsCompany[letter].Add(carsName);
            }
            else
            {
                List<CarsInfo> newcarsCompany = new List<CarsInfo>();
                newcarsCompany.Add(carsName);
                carsCompany.Add(letter, newcarsCompany);
            }
        }
        /// <summary>
        /// These three settings are read once, when the class's static fields are initialized. They
        /// stay strings until GetAlarmInfo parses the two times on each call.
        /// </summary>
        public static string TendMessage = System.Configuration.ConfigurationManager.AppSettings["TendMessage"];
        public static string messageStartTime = System.Configuration.ConfigurationManager.AppSettings["MessageStartTime"];
        public static string messageEndTime = System.Configuration.ConfigurationManager.AppSettings["MessageEndTime"];

        /// <summary>
        /// 获取系统公告信息
        /// </summary>
        /// <returns></returns>
        public object GetAlarmInfo()
        {
            if (DateTime.Parse(messageStartTime) < DateTime.Now && DateTime.Now < DateTime.Parse(messageEndTime))
            {
                return new { title = "通告", content = TendMessage };
            }
            return null;
        }
    }
}
