/*
 * Reads per-station pricing from Redis and turns it into current prices and device charge
 * strategies, and sends start and stop commands to the control API. Fees and strategies are cached
 * per station as lists of time-windowed entries in Redis hashes. The methods first pick the entry
 * whose window covers a time, then the price segment that covers the current time of day. Commands
 * go through SendControl, which posts JSON and counts a reply code of 1 as success. The stop paths
 * resolve the user's device from a token and handle reverse-gun mappings and a demo QR code by
 * ending the order or refunding instead of sending a command. Order closing runs a stored
 * procedure and mirrors the order into Redis, and the status methods filter a token's devices by
 * owner and gun state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using wxWebAPI.Models;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using WxPayAPI.Models;
using RedisHelp;
using wxWebAPI.Common;
using TeldaTo.Xian.LogManager;
using Dapper;

namespace WxPayAPI
{
    public partial class ChargeLogic
    {
        /// <summary>
        /// Returns the service-fee segments of the station's strategy whose window covers the
        /// current clock time. When the station ID is empty, nothing is cached or no window
        /// matches, it returns an empty list rather than null.
        /// </summary>
        public List<Price> GetTodayServiceFeelist(string stationID, DateTime date)
        {
            List<Price> todayServiceFee = null;
            PriceStrategy chargeStrategy = null;
            List<PriceStrategy> stationServices = null;   //新场站计费策略
            if (!string.IsNullOrEmpty(stationID))
            {
                DateTime nowTime = DateTime.Now;
                // Database 14, hash NewServiceFee, field = station ID, holds a list of strategies,
                // each valid from UseTime up to but not including EndUseTime.
                RedisHelper redis = new RedisHelper(14, RedisConnectionString);
                stationServices = redis.HashGet<List<PriceStrategy>>("NewServiceFee", stationID);    //读取场站计费策略 
                if (stationServices != null && stationServices.Any())
                {
                    // The first strategy in list order whose window contains now wins, so
                    // overlapping windows resolve to the earlier entry.
                    chargeStrategy = stationServices.FirstOrDefault(p => p.UseTime <= nowTime && p.EndUseTime > nowTime);
                }
            }
            if (chargeStrategy == null)
            {
                // Logs the raw cached list, or the text null, so a missing or expired strategy can
                // be traced; the call still completes and returns no segments.
                string stationServicesStr = stationServices == null ? "null" : JsonConvert.SerializeObject(stationServices);
                LogEvent.CMUServerLoger.Error($"stationID={stationID}，没有获取到有效的服务费策略，策略={stationServicesStr}。");
                todayServiceFee = new List<Price>();
            }
            else
            {
                // Rounds each price to two decimals by formatting and reparsing under the same
                // current culture, e.g. 0.8567 becomes 0.86. The Price objects are changed in
                // place, so the returned list holds the rounded values.
                chargeStrategy.Strategy.ForEach(p => p.price = double.Parse(p.price.ToString("F2")));
                todayServiceFee = chargeStrategy.Strategy;
            }
            return todayServiceFee;
        }

        /// <summary>
        /// Same lookup as GetTodayServiceFeelist but against hash NewElectricFee, and the window is
        /// tested against the date argument instead of the clock.
        /// </summary>
        public List<Price> GetTodayElectricityFee(string stationID, DateTime date)
        {
            List<Price> todayElectricityFee = null;
            PriceStrategy chargeStrategy = null;
            List<PriceStrategy> stationElectrics = null;
            if(!string.IsNullOrEmpty(stationID))
            {
                RedisHelper redis = new RedisHelper(14, RedisConnectionString);
                stationElectrics = redis.HashGet<List<PriceStrategy>>("NewElectricFee", stationID);
                if (stationElectrics != null && stationElectrics.Any())
                {
                    // UseTime is inclusive and EndUseTime exclusive, so a date exactly equal to
                    // one window's end falls into the window that starts there.
                    chargeStrategy = stationElectrics.FirstOrDefault(p => p.UseTime <= date && p.EndUseTime > date);
                }
            }
            if (chargeStrategy == null)
            {
                string stationElectricsStr = stationElectrics == null ? "null" : JsonConvert.SerializeObject(stationElectrics);
                LogEvent.CMUServerLoger.Error($"stationID={stationID}，没有获取到有效的电费策略，策略={stationElectricsStr}。");
                todayElectricityFee = new List<Price>();
            }
            else
            {
                // Same in-place two-decimal rounding as for the service-fee list.
                chargeStrategy.Strategy.ForEach(p => p.price = double.Parse(p.price.ToString("F2")));
                todayElectricityFee = chargeStrategy.Strategy;
            }
            return todayElectricityFee;
        }

        /// <summary>
        /// Each inner list is one tariff version, and the useTime of its first element is that
        /// version's effective time. Returns the latest version already in effect, or null when the
        /// list is empty or every version starts in the future.
        /// </summary>
        private List<Price> GetTodayElectricityFee(List<List<Price>> electricFeeList)
        {
            if (!electricFeeList.Any())
            {
                return null;
            }
            else
            {
                var todayElectricityFees = electricFeeList.Where(p => p.First().useTime <= DateTime.Now) .ToList();
                if (!todayElectricityFees.Any())
                {
                    return null;
                }

                // Example: versions effective on the 1st and the 10th, called on the 5th, leave
                // only the first after filtering, so it is returned.
                var todayElectricityFee = todayElectricityFees.OrderByDescending(p => p.First().useTime).First();
             
                return todayElectricityFee;
            }
        }

        /// <summary>
        /// Returns the price of the segment covering the current time of day, or 0 when the list is
        /// null, empty or has no covering segment. Both ends are inclusive, so at a boundary such
        /// as 08:00 shared by two segments, the earlier one in list order is used.
        /// </summary>
        public double GetCurrentElectricityFee(List<Price> todayElectricityFee)
        {
            if (todayElectricityFee == null || !todayElectricityFee.Any())
            {
                return 0;
            }

            var currentPrice = todayElectricityFee.FirstOrDefault(p => p.startTime <= DateTime.Now.TimeOfDay && p.endTime >= DateTime.Now.TimeOfDay);

            return currentPrice == null ? 0 : currentPrice.price;
        }

        /// <summary>
        /// Same inclusive time-of-day match as GetCurrentElectricityFee, applied to service-fee
        /// segments; 0 is returned when no segment matches.
        /// </summary>
        public double GetCurrentServiceFee(List<Price> todayServiceFee)
        {
            if (todayServiceFee == null || !todayServiceFee.Any())
            {
                return 0;
            }

            var currentPrice = todayServiceFee.FirstOrDefault(p => p.startTime <= DateTime.Now.TimeOfDay && p.endTime >= DateTime.Now.TimeOfDay);

            return currentPrice == null ? 0 : currentPrice.price;
        }

        /// <summary>
        /// Returns the price of the latest entry whose startTime is not in the future. int.MaxValue
        /// marks the no-price result for a null or empty list, or when every entry starts later.
        /// </summary>
        private double GetTodayServiceFee(List<ServicePrice> serviceFeeList)
        {
            if (serviceFeeList == null || !serviceFeeList.Any())
            {
                return int.MaxValue;
            }
            else
            {
                var todayServiceFee = serviceFeeList.Where(p => p.startTime <= DateTime.Now).ToList();
                if (todayServiceFee == null || !todayServiceFee.Any())
                {
                    return int.MaxValue;
                }
                // Example: entries starting on the 1st at 0.5 and on the 3rd at 0.6, called on the
                // 4th, sort with the 3rd first and return 0.6.
                todayServiceFee = todayServiceFee.OrderByDescending(p => p.startTime).ToList();
                return todayServiceFee.First().price;
            }
        }


        /// <summary>
        /// 生成充电策略
        /// </summary>
        /// <param name="electricityFee">电费策略</param>
        /// <param name="serviceFee">服务费（四舍五入：两位小数）</param>
        /// <returns></returns>
        private List<StrategyInfo> CreateChargeStrategy(List<Price> electricityFee, double serviceFee)
        {
            // Discounts of 1 keep both fees at full price, so each segment's value is electricity
            // plus service fee, times 1000. A null or empty fee list yields null.
            return CreateDiscountChargeStrategy(electricityFee, serviceFee, 1, 1);
        }
        /// <summary>
        /// Returns the cached device strategy list whose window contains date, from database 5,
        /// hash NewChargeStrategy. Unlike the fee lookups, both UseTime and EndUseTime are
        /// inclusive here. No cache entry or no match gives a new empty list, while Redis or
        /// deserialization errors are logged and rethrown.
        /// </summary>
        public List<StrategyInfo> GetChargeStrategy(string stationID, DateTime date)
        {
            List<StrategyInfo> result = new List<StrategyInfo>();
            RedisHelper redis = new RedisHelper(5, RedisConnectionString);
            try
            {
                // 获取场站对应当前时间的合适策略
                var stationStrategies = redis.HashGet<List<ChargeStrategy>>("NewChargeStrategy", stationID);
                if (stationStrategies != null)
                {
                    foreach (var item in stationStrategies)
                    {
                        if (item.UseTime <= date && item.EndUseTime >= date)
                        {
                            // The first matching entry in list order wins, and its Strategy list
                            // is returned as is.
                            result = item.Strategy;
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent.WebAPILoger.Error(string.Format("无法获取{0}场站对应策略", stationID), ex);
                throw;
            }
            return new List<StrategyInfo>();
        }

        /// <summary>
        /// 生成充电策略
        /// </summary>
        /// <param name="electricityFee">电费策略</param>
        /// <param name="serviceFee">服务费（四舍五入：两位小数）</param>
        /// <param name="electricityDiscount">电费的折扣系数</param>
        /// <param name="serviceDiscount">服务费的折扣系数</param>
        /// <returns></returns>
        private List<StrategyInfo> CreateDiscountChargeStrategy(List<Price> electricityFee, double serviceFee, double electricityDiscount, double serviceDiscount)
        {
            List<StrategyInfo> result = new List<StrategyInfo>();
            // Null, not an empty list, is the result when there are no electricity segments.
            if (electricityFee == null || !electricityFee.Any())
            {
                return null;
            }

            // Builds one StrategyInfo per electricity segment. The service fee is a single flat
            // value added to every segment, so the output keeps the electricity segments' time
            // boundaries.
            foreach (var fee in electricityFee)
            {
                StrategyInfo info = new StrategyInfo();
                // Only the Hours, Minutes and Seconds components are taken, so a TimeSpan of a day
                // or more loses its day part; for example, 24:00 becomes 0:00:00.
                STimeInfo startTime = new STimeInfo(fee.startTime.Hours, fee.startTime.Minutes, fee.startTime.Seconds, true);
                STimeInfo endTime = new STimeInfo(fee.endTime.Hours, fee.endTime.Minutes, fee.endTime.Seconds, true);
                info.StartTime = startTime;
                info.EndTime = endTime;
                // The combined price is scaled by 1000 and rounded to an int. For example,
                // electricity 0.85 and service 0.40 at discount 1 give 1.25 * 1000 = 1250, and a
                // float error such as 1249.9999 still gives 1250.
                info.Price = (int)Math.Round((fee.price * electricityDiscount + serviceFee * serviceDiscount) * 1000);
                info.Valid = true;
                result.Add(info);
            }
            return result;
        }

        /// <summary>
        /// 发送停止指令
        /// </summary>
        /// <returns></returns>
        private bool StopCharge(ControlRequest controlRequest)
        {
            // Posts the ControlRequest to the SetControl endpoint of the control API and returns
            // true only when the reply code is 1.
            string apiURL = ControlAPI + "SetControl";
            LogEvent.WebAPILoger.Debug($"StopCharge, 停止充电指令");
            return SendControl(controlRequest, apiURL);
        }

        /// <summary>
        /// This overload posts to the same StartCharge endpoint as StartCharge. What differs is the
        /// request contents, which StopCharge(WXDeviceInfo) fills with ControlID 5003, zero value
        /// and an empty discharge list.
        /// </summary>
        private bool StopCharge(ChargeApplyInfo apply)
        {
            string apiURL = ControlAPI + "StartCharge";
            LogEvent.WebAPILoger.Info("StopCharge 停止充电指令");
            return SendControl(apply, apiURL);
        }


        /// <summary>
        /// 发送控制
        /// </summary>
        /// <param name="postData"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        private bool SendControl(object postData, string uri)
        {
            bool result = false;
            string apiResult = "";

            // A new HttpClient is created per call, and the async calls are waited on with Result,
            // so the calling thread blocks until the control API answers.
            using (HttpClient httpClient = new HttpClient())
            {
                string jsonString = JsonConvert.SerializeObject(postData);
                LogEvent.WebAPILoger.Debug($"SendControl jsonString = {jsonString}");
                // The body is sent as UTF-8 JSON with a Content-Length equal to the byte count,
                // not the character count.
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(jsonString);
                using (StreamContent streamContent = new StreamContent(new System.IO.MemoryStream(buffer)))
                {
                    streamContent.Headers.ContentLength = buffer.LongLength;
                    streamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var responseMessage = httpClient.PostAsync(uri, streamContent).Result;
                    apiResult = responseMessage.Content.ReadAsStringAsync().Result;
                    LogEvent.WebAPILoger.Debug($"SendControl apiResult = {apiResult}");
                }
            }
            // A failure to reach the API or to parse its reply reaches the caller as an exception
            // rather than as false.
            JObject resultObj = JObject.Parse(apiResult);
            // The code token is compared as text against 1, so a code of 1 counts as success
            // whether it arrives as a number or a string. Any other code is logged with its error
            // field as compact JSON and gives false.
            if (resultObj.GetValue("code").ToString() == 1.ToString())
            {
                result = true;
            }
            else
            {
                LogEvent.WebAPILoger.Error($"SendControl ERROR, error message = {resultObj.GetValue("error").ToString(Formatting.None)}");
            }
            return result;
        }

        /// <summary>
        /// 向指定设备发送充电策略控制
        /// </summary>
        /// <param name="apply"></param>
        /// <returns></returns>
        private bool StartCharge(ChargeApplyInfo apply)
        {
            // Posts the apply record to the StartCharge endpoint through SendControl; the result
            // is true only for a reply code of 1.
            string apiURL = ControlAPI + "StartCharge";
            return SendControl(apply, apiURL);
        }

        /// <summary>
        /// 停止充电
        /// </summary>
        /// <param name="userToken"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        internal bool PostStop(string userToken, string deviceCode)
        {
            // The device record read here from database 15 is used only in the reverse-gun branch,
            // for its OrderID.
            RedisHelper deviceDB = new RedisHelper(15, RedisConnectionString);
            bool isStop = false;
            WXDeviceInfo wxDeviceInfo = deviceDB.HashGet<WXDeviceInfo>("DeviceInfo", deviceCode);
            //START    需求：处理反枪
            RedisHelper reverseGunDB = new RedisHelper(12);
            // A non-empty entry for this device code in the ReverseGunMap hash of database 12
            // selects the reverse-gun path.
            string reverseGun = reverseGunDB.HashGetString("ReverseGunMap", deviceCode);     //从redis12获取该字符串
            if (!string.IsNullOrEmpty(reverseGun))
            {
                // The device must be among those returned for the token; otherwise nothing is
                // stopped and false is returned.
                List<WXDeviceInfo> wxDeviceInfos = NewGetDeviceInfoByUserToken(userToken);      //新的UserToken
                WXDeviceInfo userDeviceInfo = wxDeviceInfos.FirstOrDefault(x => x.DeviceCode == deviceCode);
                // In the reverse-gun case, the order is ended through PayLogic.ChargeStop with the
                // OrderID from the database 15 record, and no command goes to the control API.
                if(userDeviceInfo != null)
                {
                    //没起充电的时候停止，不需要发送停止接口
                    isStop = new PayLogic().ChargeStop(deviceCode, wxDeviceInfo.OrderID);   //调用ChargeStop方法，结束订单
                }
            }
            //END
            else        //不是反枪
            {
                // For an ordinary gun, the stop request is built from the token's own device
                // record, not the one read from database 15, and sent through
                // StopCharge(WXDeviceInfo).
                List<WXDeviceInfo> wxDeviceInfos = NewGetDeviceInfoByUserToken(userToken);
                WXDeviceInfo userDeviceInfo = wxDeviceInfos.FirstOrDefault(x => x.DeviceCode == deviceCode);
                if (userDeviceInfo != null)
                {
                    isStop = StopCharge(userDeviceInfo);//发送请求
                }
            }
            return isStop;
        }

        /// <summary>
        /// Stops the single device resolved from the token; if the lookup returns null, StopCharge
        /// returns false.
        /// </summary>
        internal bool PostStop(string userToken)//结束
        {
            LogEvent.WebAPILoger.Debug($"ChargeLogic-PostStop, userToken={userToken}");
            WXDeviceInfo wxDeviceInfo = GetDeviceInfoByUserToken(userToken);

            return StopCharge(wxDeviceInfo);
        }

        /// <summary>
        /// Sets ordertype 3 and endtime to now on the passed object itself, so the caller sees
        /// these changes, then passes every field to the ManualCloseOrder stored procedure.
        /// </summary>
        public bool ManualCloseOrder(WxPayAPI.Models.HistoryOrder order)
        {
            bool result = false;
            order.ordertype = 3;
            order.endtime = DateTime.Now;
            DynamicParameters dp = new DynamicParameters();
            dp.Add("@devicecode", order.devicecode);
            dp.Add("@ordertype", order.ordertype);
            dp.Add("@orderid", order.orderid);
            dp.Add("@userid", order.userid);
            dp.Add("@connecttime", order.connecttime);
            dp.Add("@commandtime", order.commandtime);
            dp.Add("@starttime", order.starttime);
            dp.Add("@endtime", order.endtime);
            dp.Add("@startsoc", order.startsoc);
            dp.Add("@endsoc", order.endsoc);
            dp.Add("@forwardpower", order.forwardpower);
            dp.Add("@reversepower", order.reversepower);
            dp.Add("@stationcode", order.stationcode);
            dp.Add("@canid", order.canid);
            dp.Add("@cardid", order.cardid);
            dp.Add("@vin", order.vin);
            dp.Add("@chargetype", order.chargetype);
            dp.Add("@limitpower", order.limitpower);
            dp.Add("@chargeway", order.chargeway);
            dp.Add("@endreason", order.endreason);
            dp.Add("@power", order.power);
            dp.Add("@chargestrategy", order.chargestrategy);
            dp.Add("@chargepower", order.chargepower);
            dp.Add("@dischargestrategy", order.dischargestrategy);
            dp.Add("@dischargepower", order.dischargepower);
            dp.Add("@dispower", order.dispower);
            dp.Add("@chargecost", order.chargecost);
            dp.Add("@dischargecost", order.dischargecost);
            dp.Add("@servicecost", order.servicecost);
            using (var conn = WechatUtility.CreateDBConnection())
            {
                var cmdtxt = "ManualCloseOrder";    //存储过程
                var cnt = conn.Execute(cmdtxt, dp, commandType: System.Data.CommandType.StoredProcedure);
                // Success needs exactly two affected rows from the procedure; any other count,
                // including zero, returns false and leaves Redis unchanged.
                if (cnt == 2)
                {
                    // On success, the updated order is written to hash ActiveOrder in database 3
                    // under its device code, with ordertype 3 and the new end time.
                    RedisHelper redisHelper = new RedisHelper(3, RedisConnectionString);
                    redisHelper.HashSet("ActiveOrder", order.devicecode, order);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// 停止充电
        /// </summary>
        /// <param name="wxDeviceInfo"></param>
        /// <returns></returns>
        public bool StopCharge(WxPayAPI.Models.WXDeviceInfo wxDeviceInfo)
        {
            // A device counts as a demo device when the first 15 characters of its DeviceCode
            // equal DemoQRCode. For it, no control command is sent: the record is reset in
            // database 15, the full amount is refunded, and true is returned whatever the refund
            // outcome.
            if (wxDeviceInfo != null && wxDeviceInfo.DeviceCode.Substring(0, 15).Equals(DemoQRCode))        // 处理演示版客户不在重复用同一个二维码的问题
            {
                wxDeviceInfo.OrderState = Common.EnumWXOrderState.退费完成;
                wxDeviceInfo.GunState = Common.EnumGunStatus.连接;
                RedisHelper redis = new RedisHelper(15, RedisConnectionString);
                // Because the record is saved before the refund call, it already shows 退费完成 and 连接
                // even if the refund then throws.
                redis.HashSet("DeviceInfo", wxDeviceInfo.DeviceCode, wxDeviceInfo);

                WXRefund info = new WXRefund();
                info.Transaction_id = wxDeviceInfo.Transaction_id;
                info.Out_trade_no = wxDeviceInfo.Out_trade_no;
                info.Total_fee = wxDeviceInfo.Total_fee;
                // Refund_fee equals Total_fee, so the whole payment is refunded.
                info.Refund_fee = wxDeviceInfo.Total_fee;
                info.PaymentType = wxDeviceInfo.PaymentType;
                info.DeviceCode = wxDeviceInfo.DeviceCode;
                info.CompanyID = wxDeviceInfo.CompanyID;
                PayLogic payLogic = new PayLogic();
                payLogic.RefundFuwushang(info);
                return true;
            }


            bool result = false;
            // A null device, or one whose gun is 离线, gets no command and returns false.
            if (wxDeviceInfo != null && wxDeviceInfo.GunState != Common.EnumGunStatus.离线)
            {
                ChargeApplyInfo info = new ChargeApplyInfo();
                info.Arrearage = 0;
                // The request carries the device's current ChargeStrategy list together with its
                // count.
                info.ChargeCount = wxDeviceInfo.ChargeStrategy.Count;
                info.ChargeList = wxDeviceInfo.ChargeStrategy;
                info.ChargeType = 1;
                info.CommonBalance = 1d;
                info.ControlID = 5003;
                info.DeviceCode = wxDeviceInfo.DeviceCode;
                info.DischargeCount = 0;
                info.DischargeList = new List<StrategyInfo>();
                // MarkID and OrderID both take the device's OrderID, and UserID takes its Openid.
                info.MarkID = wxDeviceInfo.OrderID;
                info.OrderID = wxDeviceInfo.OrderID;
                info.StationCode = wxDeviceInfo.StationCode;
                info.UserID = wxDeviceInfo.Openid;
                info.UserName = wxDeviceInfo.NickName;
                info.Value = 0;
                info.ValueDes = "";
                result = StopCharge(info);
            }
            return result;
        }

        /// <summary>
        /// 根据用户token找到对应的充电设备信息
        /// </summary>
        /// <param name="userToken"></param>
        /// <returns></returns>
        public List<wxWebAPI.Models.ChargeState> NewGetDeviceStatusByUserToken(string userToken)
        {
            RedisHelper redis = new RedisHelper(15, RedisConnectionString);
            List<wxWebAPI.Models.ChargeState> chargeStates = new List<wxWebAPI.Models.ChargeState>();
            // The openid is read before the token check. An 11-character openid is treated as a
            // phone number itself.
            string openid = redis.HashGetString("Token", userToken);
            if (!string.IsNullOrEmpty(userToken))
            {
                try
                {
                    List<WXDeviceInfo> wxDeviceInfos = NewGetDeviceInfoByUserToken(userToken);
                    List<string> openIdList = new List<string>();
                    List<string> vipOpenIdList = new List<string>();
                    // The phone comes from hash UserAndPhone keyed by openid. An 11-character
                    // openid replaces it as the phone.
                    string phone = redis.HashGetString("UserAndPhone", openid);
                    if (openid.Length == 11)
                    {
                        phone = openid;
                    }
                    if (!string.IsNullOrEmpty(phone))
                    {
                        using (var conn = WechatUtility.CreateDBConnection())
                        {
                            string openidsSql = "SELECT openid FROM lco_wxcustomer WHERE phone = @phone";
                            // Collects every openid registered with that phone in lco_wxcustomer;
                            // the token's own openid is appended afterwards.
                            openIdList = conn.Query<string>(openidsSql, new { phone }).ToList();
                        }
                    }
                    openIdList.Add(openid);
                    openIdList.Distinct();
                    if (wxDeviceInfos != null)
                    {
                        foreach (var wxDevice in wxDeviceInfos)
                        {
                            // The gun-state part reads "not (neither 充电中 nor 暂停) or 离线", which
                            // holds exactly when the gun is 充电中, 暂停 or 离线; a device in 启动中 is
                            // skipped even if it is the user's. The owner part matches the last 28
                            // characters of the device Openid, or the collected openid list, or,
                            // for an 11-character openid, that openid itself.
                            if ((((wxDevice.Openid.Length >= 28 && openid == (wxDevice.Openid.Substring(wxDevice.Openid.Length - 28, 28))) || openIdList.Contains(openid))
                                || (openid.Length == 11 && (openid == wxDevice.Openid || openIdList.Contains(wxDevice.Openid)))) && (!(wxDevice.GunState != Common.EnumGunStatus.充电中 && wxDevice.GunState != Common.EnumGunStatus.暂停) || wxDevice.GunState == Common.EnumGunStatus.离线))
                                chargeStates.Add(ConvertWXDeviceInfoToChargeState(wxDevice));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the lookup is logged and swallowed, so the caller gets
                    // whatever states were collected before it, possibly none.
                    LogEvent.WebAPILoger.Error($"NewGetDeviceStatusByUserToken 无对应充电中设备！userToken={userToken},openid ={openid}", ex);
                }
            }
            return chargeStates;
        }

        /// <summary>
        /// 返回用户当前充电状态
        /// </summary>
        /// <param name="userToken"></param>
        /// <returns>-1无对应充电订单，99充电中，其他为充电枪状态</returns>
        internal int GetDeviceStatusByUserToken(string userToken)
        {
            // Result codes: 0 for an empty token, -1 when no device is found, 99 for an active
            // charge, and otherwise the gun state as an int.
            int result = 0;
            if (!string.IsNullOrEmpty(userToken))
            {
                WXDeviceInfo wxDeviceInfo = GetDeviceInfoByUserToken(userToken);
                if (wxDeviceInfo == null)
                {
                    result = -1;
                }
                else
                if (wxDeviceInfo.OrderState == Common.EnumWXOrderState.充电中 && wxDeviceInfo.GunState == Common.EnumGunStatus.充电中)
                {
                    result = 99;
                }
                else
                if (wxDeviceInfo.OrderState == Common.EnumWXOrderState.充电中 && wxDeviceInfo.GunState == Common.EnumGunStatus.启动中 && DateTime.Now.Subtract(wxDeviceInfo.LastUpdateTime).TotalMinutes <= 3)
                {
                    // A gun still in 启动中 counts as charging only while the record was updated
                    // within the last 3 minutes. For example, an update 2 minutes ago gives 99,
                    // while one 5 minutes ago gives the 启动中 value.
                    result = 99;
                }
                else
                {
                    result = (int)wxDeviceInfo.GunState;
                }
            }
            return result;
        }


    }
}
