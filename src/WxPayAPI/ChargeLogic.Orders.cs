/*
 * Answers order and live-charging queries by reading station, token, device and order data from
 * RedisHelper hashes in several store indexes, and finished orders from the SQL table
 * histroy_order_cost through Dapper. History queries first resolve a user token to an openid; one
 * overload can widen that openid to every account that shares its phone, and results are paged by
 * id or filtered by month. Live queries take the user's device info, poll briefly for a finished
 * order, and fall back to an estimate built from the device counters. Fee lookups pick the
 * strategy or service-fee window that contains the current time. Several methods sleep for
 * seconds, so their callers block while the caches catch up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WxPayAPI.Models;
using System.Data;
using Dapper;

using Common;
using wxWebAPI.Common;
using System.Net.Http;
using TeldaTo.Xian.LogManager;
using static TeldaTo.Xian.LogManager.LogEvent;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RedisHelp;
using wxWebAPI.Models;
using LitJson;

namespace WxPayAPI
{
    public partial class ChargeLogic
    {
        /// <summary>
        /// GetOrderByOrderID compares the first 15 characters of a device code with this value and,
        /// on a match, returns a fabricated order instead of reading any store.
        /// </summary>
        public const string DemoQRCode = "888888888888888";
        public const string TestQRCode = "666666666666666";

        /// <summary>
        /// Returns the station's price windows for now, or a single all-day window when the station
        /// hash has no entry.
        /// </summary>
        private List<StrategyInfo> GetChargeStrategy(string stationID)
        {
            RedisHelper redisDB = new RedisHelper(15, RedisConnectionString);
            List<StrategyInfo> strategyInfo = null;
            // The station is read by stationID from the "Station" hash in store 15, but the
            // strategy overload below receives station.StationId from the cached record.
            LCO_Station station = redisDB.HashGet<LCO_Station>("Station", stationID);
            if (station == null)
            {
                WebAPILoger.Error(string.Format("stationID={0}，没有获取到局站信息。", stationID));
                // Fallback strategy: one valid window from 00:00:00 to 23:59:59 with price 10000,
                // so GetCurrentElectricityFee finds a match for almost the whole day.
                strategyInfo = new List<StrategyInfo>();
                StrategyInfo defaultStrategyInfo = new StrategyInfo();
                defaultStrategyInfo.StartTime = new STimeInfo(0, 0, 0, true);
                defaultStrategyInfo.EndTime = new STimeInfo(23, 59, 59, true);
                defaultStrategyInfo.Price = 10000;
                defaultStrategyInfo.Valid = true;
                strategyInfo.Add(defaultStrategyInfo);
                return strategyInfo;
            }
            strategyInfo = GetChargeStrategy(station.StationId, DateTime.Now);
            return strategyInfo;
        }


        /// <summary>
        /// 获取当前标准服务费
        /// </summary>
        /// <param name="stationID"></param>
        /// <returns></returns>
        private double GetServicePrice(string stationID)
        {
            // Stays 0 and is returned as 0 when the station is not cached, so callers cannot tell
            // an unknown station from a zero fee.
            double servicePrice = 0;

            RedisHelper redisDB = new RedisHelper(15, RedisConnectionString);
            LCO_Station station = redisDB.HashGet<LCO_Station>("Station", stationID);
            if (station == null)
            {
                WebAPILoger.Error(string.Format("stationID={0}，没有获取到局站信息。", stationID));
                return servicePrice;
            }
            // The service fee comes from today's fee list for the station, picked by the current
            // time through GetCurrentServiceFee.
            servicePrice = GetCurrentServiceFee(GetTodayServiceFeelist(station.StationId, DateTime.Now));
            return servicePrice;
        }

        /// <summary>
        /// Returns one page of the user's history orders that have id below minID, newest end time
        /// first; callers pass the smallest id of the previous page to get the next page.
        /// </summary>
        public IEnumerable<Order> GetHistoryOrder(string userToken, int minID)
        {
            IEnumerable<Order> historyOrders = new List<Order>();
            RedisHelper redisDB = new RedisHelper(15, RedisConnectionString);

            // Zero or a negative minID means "first page": Int32.MaxValue lets every id pass the
            // "id < minID" filter.
            if (minID <= 0)
            {
                minID = Int32.MaxValue;
            }

            string openid = GetOpenIDByUserToken(userToken);
            string sql = "";
            string openidPrefix = null;
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                // The phone bound to this openid comes from the "UserAndPhone" hash; an
                // 11-character openid is itself treated as a phone number and overrides that
                // lookup.
                string phone = redisDB.HashGetString("UserAndPhone", openid);
                if (openid.Length == 11)
                {
                    phone = openid;
                }
                var openids = new List<string>();
                if (!string.IsNullOrEmpty(phone))
                {
                    var sqlGetCustomers = "SELECT openid FROM lco_wxcustomer WHERE phone = @phone";
                    // Only the count of these openids is used below, to decide whether the phone
                    // links any accounts; the union query runs its own subquery on lco_wxcustomer.
                    openids = conn.Query<string>(sqlGetCustomers, new { phone }).ToList();
                }

                // When no linked accounts exist, neither of the next two queries has a TOP limit,
                // so the whole remainder below minID comes back in one page.
                if(openids.Count ==0)
                {
                    //如果没有关联账户，那就根据openid查询
                    if (openid.Length == 11)
                    {
                        sql = string.Format(@"SELECT    A.id,A.userid, A.orderid,A.stationid,A.stationname,A.deviceCode,A.starttime,A.endtime,A.paymenttype,
                                              A.power,A.chargecost AS ElectricityFee,A.servicecost AS ServiceFee, A.orderduration, A.endreasondesc,A.startsoc,A.endsoc,b.totalfee as PrepaidAmount,A.cardid
                                    FROM histroy_order_cost A LEFT JOIN lco_wxorder B ON A.orderid = B.orderid  
                                                WHERE  A.userid  = @openid and  A .id < {0}   ORDER BY  A.endtime desc ", minID);
                    }
                    else
                    {
                        // For a non-phone openid, rows are matched on its first 23 characters with
                        // a LIKE prefix, so ids that differ only after that point are merged.
                        openidPrefix = openid.Substring(0, 23) + "%";
                        sql = string.Format(@"SELECT  A.id,A.userid, A.orderid,A.stationid,A.stationname,A.deviceCode,A.starttime,A.endtime,A.paymenttype,
                                              A.power,A.chargecost AS ElectricityFee,A.servicecost AS ServiceFee, A.orderduration, A.endreasondesc,A.startsoc,A.endsoc,b.totalfee as PrepaidAmount,A.cardid
                                    FROM histroy_order_cost A LEFT JOIN lco_wxorder B ON A.orderid = B.orderid  
                                                WHERE  A.userid like @openidPrefix and  A.id < {0}  ORDER BY  A.endtime desc  ", minID);
                    }
                }
                else
                {
                    // With linked accounts, rows of every account under the phone are united with
                    // rows of this exact openid; DISTINCT and UNION drop duplicates, and TOP 20
                    // caps the page.
                    sql = string.Format(@"SELECT distinct TOP 20 * FROM(SELECT  A.id,A.userid, A.orderid,A.stationid,A.stationname,A.deviceCode,A.starttime,A.endtime,A.paymenttype,
                                                       A.power,A.chargecost AS ElectricityFee,A.servicecost AS ServiceFee, A.orderduration, A.endreasondesc,A.startsoc,A.endsoc,b.totalfee as PrepaidAmount,A.cardid
                                                FROM histroy_order_cost A LEFT JOIN lco_wxorder B ON A.orderid = B.orderid
                                                WHERE substring(A.userid,0,23) in ( SELECT substring(openid,0,23) FROM lco_wxcustomer WHERE phone =@phone) AND A.id < 9999999 
                                union               
                                               SELECT   A.id,A.userid, A.orderid,A.stationid,A.stationname,A.deviceCode,A.starttime,A.endtime,A.paymenttype,
                                               A.power,A.chargecost AS ElectricityFee,A.servicecost AS ServiceFee, A.orderduration, A.endreasondesc,A.startsoc,A.endsoc,b.totalfee as PrepaidAmount,A.cardid
        FROM histroy_order_cost A LEFT JOIN lco_wxorder B ON A.orderid = B.orderid
        WHERE A.userid = @openid AND A.id < {0}) C WHERE C.id<{1} ORDER BY C.endtime desc", minID, minID);
                }

                // One anonymous object binds all three parameters; each SQL text uses only the
                // names it contains, and minID is formatted into the text as an integer.
                historyOrders= conn.Query<Order>(sql, new { phone, openid, openidPrefix });
            }
            return historyOrders;
        }

        /// <summary>
        /// 通过用户令牌和时间查询历史订单
        /// </summary>
        /// <param name="userToken"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public IEnumerable<Order> GetHistoryOrder(string userToken, int year, int month)
        {
            string openid = GetOpenIDByUserToken(userToken);
            // Default to the first day of the current month; it is used when year or month cannot
            // form a valid date, and the error is logged.
            DateTime time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            try
            {
                time = new DateTime(year, month, 1);
            }
            catch (Exception ex)
            {
                WebAPILoger.Error(string.Format("GetHistoryOrder日期参数不对，year={0},month={1}", year, month), ex);
            }
            // The range is half-open, [first day, first day of next month); AddMonths turns month
            // 12 into January of the following year.
            DateTime nextmonth = time.AddMonths(1);

            IEnumerable<Order> histroyOrders = new List<Order>();
            using (IDbConnection conn = wxWebAPI.Common.WechatUtility.CreateDBConnection())
            {
                // Both bounds are written into the SQL as yyyy-MM-dd strings, which compare
                // against endtime at midnight of those days.
                string sql = string.Format(@"SELECT A.id,A.userid,A.orderid,A.stationid,A.stationname,A.starttime,A.endtime,A.power,
                        A.chargecost AS ElectricityFee,A.servicecost AS ServiceFee, A.orderduration, A.endreasondesc  
                        FROM histroy_order_cost A
                        WHERE A.userid = @openid AND endtime>='{0}' AND endtime<'{1}' ORDER BY id DESC ", time.ToString("yyyy-MM-dd"), nextmonth.ToString("yyyy-MM-dd"));
                histroyOrders = conn.Query<Order>(sql, new { openid });
            }

            return histroyOrders;
        }

        //线路查询历史订单
        public IEnumerable<Order> GetHistoryOrder(string userid)
        {

            IEnumerable<Order> histroyOrders = new List<Order>();
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                string sql = @"SELECT A.id,A.userid,A.orderid,A.stationid,A.stationname,A.starttime,A.endtime,A.power,
                        A.chargecost AS ElectricityFee,A.servicecost AS ServiceFee, A.orderduration, A.endreasondesc  
                        FROM histroy_order_cost A
                        WHERE A.userid = @userid  ORDER BY id DESC ";
                histroyOrders = conn.Query<Order>(sql, new { userid });
            }
            // Power and both fees are rounded to two decimals on the enumerated Order objects
            // before the sequence is returned.
            foreach (Order order in histroyOrders)
            {
                order.power = Math.Round(order.power, 2);
                order.ElectricityFee = Math.Round(order.ElectricityFee, 2);
                order.ServiceFee = Math.Round(order.ServiceFee, 2);
            }
            return histroyOrders;

        }

        /// <summary>
        /// Runs one of three monthly summaries, chosen by whether month and map are null, and
        /// returns the rows as untyped objects.
        /// </summary>
        public IEnumerable<object> GetMonthOrder(string userToken, string month = null, string map = null)
        {
            IEnumerable<object> monthOrderList = new List<object>();
            RedisHelper redisDB = new RedisHelper(15, RedisConnectionString);

            string openid = string.Empty;
            try
            {
                openid = GetOpenIDByUserToken(userToken);
                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    // No month: totals of power and charge cost for each calendar month whose
                    // start time lies fewer than six month boundaries before today.
                    if (month == null)
                    {
                        string sql = @"SELECT  sum(power) AS totalPower ,sum(chargecost) AS totalChargeCost,month(starttime) AS month 
                           FROM   histroy_order_cost 
                           WHERE userid = @openid and DATEDIFF(month,starttime,getdate())<6 
                           GROUP BY userid,month(starttime)";
                        monthOrderList = conn.Query<object>(sql, new { openid });
                    }
                    else if (month != null && map == null)
                    {
                        string sql = @"SELECT * FROM  (SELECT count(id) as TimesByDay, sum(power) AS power,sum(chargecost) AS chargecost,sum(orderduration) AS duration, day(starttime) AS day FROM histroy_order_cost WHERE userid = @openid AND month(starttime) = @month   GROUP BY day(starttime)) AS a ORDER BY a.day";
                        monthOrderList = conn.Query<sumDuration>(sql, new { openid, month });
                    }
                    else
                    {
                        // A month with map: per-station counts and totals, each enriched with the
                        // station's longitude and latitude from the "Station" hash.
                        List<MonthOrder> orderlist = new List<MonthOrder>();
                        string sql = @"SELECT stationid,stationname, count(*) AS num ,sum(power) AS TotalPower,sum(chargecost) AS TotalChargeCost FROM histroy_order_cost WHERE userid=@openid AND month(starttime) = @month GROUP BY stationname,stationid";
                        orderlist = conn.Query<MonthOrder>(sql, new { openid, month }).ToList();
                        if (monthOrderList != null)
                        {
                            foreach (MonthOrder item in orderlist)
                            {
                                item.Longitude = redisDB.HashGet<LCO_Station>("Station", item.stationid).Longitude;
                                item.Latitude = redisDB.HashGet<LCO_Station>("Station", item.stationid).Latitude;
                            }
                        }
                        return orderlist;
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with token, openid and month, then thrown again to the
                // caller.
                WebAPILoger.Error(string.Format("获取月账单异常usertoken={0},openid={1},month={2}", userToken, openid, month), ex);
                throw ex;
            }
            return monthOrderList;
        }

        /// <summary>
        /// Returns the user's unfinished orders: each charging device code is looked up in the
        /// "ActiveOrder" hash of store 3.
        /// </summary>
        public List<Order> GetActiveOrderByOpenId(string openId)
        {
            List<Order> rs = new List<Order>();
            List<string> chargingDevice = GetChargingDevices(openId);
            // A null device list gives an empty result, not null.
            if (chargingDevice == null)
                return rs;
            RedisHelper orderDB = new RedisHelper(3, RedisConnectionString);
            foreach (string chargingItem in chargingDevice)
            {
                Order order = orderDB.HashGet<Order>("ActiveOrder", chargingItem);
                // An order counts as active only when its endtime renders as an empty string;
                // cached orders with an end time set are skipped.
                if (order != null && string.IsNullOrEmpty(order.endtime.ToString()))
                {
                    rs.Add(order);
                }
            }
            if (rs != null)
            {
                // Power and fees are rounded to two decimals for display.
                foreach (Order item in rs)
                {
                    item.power = Math.Round(item.power, 2);
                    item.ElectricityFee = Math.Round(item.ElectricityFee, 2);
                    item.ServiceFee = Math.Round(item.ServiceFee, 2);
                }
            }
            return rs;
        }

        /// <summary>
        /// Wraps the device's active order in a JObject: code 1 with the serialized order while it
        /// is running, or code 0 with a text message when the order is missing or already ended.
        /// </summary>
        public JObject GetActiveOrderByDeviceCode(string deviceCode)
        {
            JObject result = new JObject();
            RedisHelper orderDB = new RedisHelper(3, RedisConnectionString);
            Order order = orderDB.HashGet<Order>("ActiveOrder", deviceCode);
            if (order == null)
            {
                result.Add("code", 0);
                result.Add("data", "订单不存在");
                return result;
            }
            else if (!string.IsNullOrEmpty(order.endtime.ToString()))
            {
                result.Add("code", 0);
                result.Add("data", "订单已结束");
                return result;
            }
            else
            {
                order.power = Math.Round(order.power, 2);
                order.ElectricityFee = Math.Round(order.ElectricityFee, 2);
                order.ServiceFee = Math.Round(order.ServiceFee, 2);
                result.Add("code", 1);
                result.Add("data", JToken.FromObject(order));
                return result;
            }
        }


        /// <summary>
        /// Returns the order for one device of the user, then trims the user's "ChargingDevice"
        /// list; if no device of the user matches deviceCode, a new empty Order is returned rather
        /// than null.
        /// </summary>
        public WxPayAPI.Models.Order GetCurrentOrder(string userToken, string deviceCode)
        {
            RedisHelper tokenDB = new RedisHelper(15, RedisConnectionString);
            // Fixed two-second wait before any lookup, giving the caches time to record the end of
            // the charge.
            System.Threading.Thread.Sleep(2000);
            WxPayAPI.Models.Order result = new WxPayAPI.Models.Order();
            // 根据userToken查询到所有的DeviceCode
            List<WXDeviceInfo> listWxDeviceInfo = NewGetDeviceInfoByUserToken(userToken);
            // 根据指定的DeviceCode获取订单号
            if (listWxDeviceInfo != null)
            {
                foreach (var deviceInfo in listWxDeviceInfo)
                {
                    if (deviceInfo.DeviceCode == deviceCode)
                    {
                        result = GetOrderByOrderID(deviceInfo);
                        break;
                    }
                }
                //移除掉正在充电的设备
                List<string> chargingDevice = new List<string>();
                List<string> chargedevice = new List<string>();
                var openid = tokenDB.HashGetString("Token", userToken);
                // The list is read from and written back to the "ChargingDevice" hash in store 15,
                // keyed by the openid that the "Token" hash gives for this token.
                chargingDevice = tokenDB.HashGet<List<string>>("ChargingDevice", openid);
                if (chargingDevice != null)
                {
                    // The queried device is dropped from the list, and so is any remaining device
                    // whose cached DeviceInfo now belongs to a different openid.
                    chargingDevice.Remove(deviceCode);

                    foreach (var item in chargingDevice)
                    {
                        WXDeviceInfo wxDeviceInfo = tokenDB.HashGet<WXDeviceInfo>("DeviceInfo", item);

                        if (wxDeviceInfo.Openid == openid)
                        {
                            chargedevice.Add(item);
                        }
                    }
                    // The trimmed list is written back; when it is empty, the hash field is
                    // removed instead of storing an empty list.
                    if (chargedevice != null && chargedevice.Any())
                    {
                        tokenDB.HashSet("ChargingDevice", openid, chargedevice);
                    }
                    else
                    {
                        tokenDB.HashDelete("ChargingDevice", openid);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Single-device variant: waits two seconds, then builds the order for the device bound to
        /// the token, and may return null.
        /// </summary>
        public WxPayAPI.Models.Order GetCurrentOrder(string userToken)
        {
            System.Threading.Thread.Sleep(2000);
            WxPayAPI.Models.WXDeviceInfo wxDeviceInfo = GetDeviceInfoByUserToken(userToken);
            // 根据指定的DeviceCode获取订单号
            WxPayAPI.Models.Order result = GetOrderByOrderID(wxDeviceInfo);
            return result;
        }

        /// <summary>
        /// Builds the order for a device's last charge: a fixed demo order for the demo code, the
        /// recorded history order if one shows up within three polls, and otherwise an estimate
        /// from device counters.
        /// </summary>
        private WxPayAPI.Models.Order GetOrderByOrderID(WXDeviceInfo wxDeviceInfo)
        {
            WxPayAPI.Models.Order result = null;
            // The length check guards Substring; only codes of at least 15 characters can match
            // DemoQRCode.
            if (wxDeviceInfo != null && wxDeviceInfo.DeviceCode.Length >= 15 && wxDeviceInfo.DeviceCode.Substring(0, 15).Equals(DemoQRCode))
            {//演示二维码模拟一个订单数据
                result = new WxPayAPI.Models.Order();
                result.orderid = wxDeviceInfo.OrderID;
                result.ServiceFee = 8;
                result.ElectricityFee = 8;
                result.endtime = DateTime.Now;
                result.power = 8;
                // Total_fee is divided by 100 here and in the other branches; a Total_fee of 5000,
                // for example, becomes a PrepaidAmount of 50.
                result.PrepaidAmount = (decimal)(wxDeviceInfo.Total_fee / 100.0);
                result.starttime = DateTime.Parse(wxDeviceInfo.StartTime);
                result.stationid = wxDeviceInfo.StationCode;
                result.stationname = "测试站点";
                result.userid = wxDeviceInfo.Openid;
                result.userName = "测试账户";
                return result;
            }
            if (wxDeviceInfo != null)
            {
                RedisHelper activeOrderDB = new RedisHelper(3, RedisConnectionString);
                // The active order is read once and is used only at the end, as the
                // OriginalOrderID fallback when no history record appears.
                wxWebAPI.Models.active_order order = activeOrderDB.HashGet<wxWebAPI.Models.active_order>("ActiveOrder", wxDeviceInfo.DeviceCode);
                RedisHelper devieInfoDB = new RedisHelper(15, RedisConnectionString);
                RedisHelper histroyOrderDB = new RedisHelper(10, RedisConnectionString);
                // Polls the "HisOrder" hash in store 10 up to three times, sleeping 1, 2 and 3
                // seconds after each miss, so a miss on all three costs six seconds.
                for (int i = 1; i <= 3; i++)
                {
                    //优先用上一个充电订单计算
                    EndOrderInfo hisOrder = histroyOrderDB.HashGet<EndOrderInfo>("HisOrder", wxDeviceInfo.OrderID);
                    if (hisOrder != null)
                    {
                        result = new WxPayAPI.Models.Order();
                        result.orderid = hisOrder.OrderID;
                        result.ElectricityFee = Math.Round(hisOrder.ChargeCost.HasValue?hisOrder.ChargeCost.Value:0,2);
                        result.endtime = hisOrder.EndTime;
                        result.power = Math.Round(hisOrder.Power, 2);
                        result.PrepaidAmount = (decimal)(wxDeviceInfo.Total_fee / 100.0);
                        result.ServiceFee = Math.Round(hisOrder.ServiceCost.HasValue ? hisOrder.ServiceCost.Value : 0, 2);
                        // The history start time is preferred; the device info's StartTime string
                        // is parsed only when it is absent.
                        result.starttime = hisOrder.StartTime.HasValue ? hisOrder.StartTime.Value : DateTime.Parse(wxDeviceInfo.StartTime);
                        result.stationid = hisOrder.StationId;
                        result.stationname = hisOrder.StationName;
                        result.userid = hisOrder.UserID;
                        result.userName = wxDeviceInfo.NickName;
                        result.OriginalOrderID = hisOrder.Guid;
                        break;
                    }//if (hisOrder != null)
                    System.Threading.Thread.Sleep(i * 1000);
                }// for (int i = 1; i <= 3; i++)
                // No history record after polling: unless the device state is already 充电结束 or
                // 退费完成, wait three more seconds and reread the device info, keeping the old copy
                // if the reread returns null.
                if (result == null)
                {
                    //没有订单的时候用WxDeviceInfo数据提示
                    if ((wxDeviceInfo.OrderState != EnumWXOrderState.充电结束) && (wxDeviceInfo.OrderState != EnumWXOrderState.退费完成))
                    {
                        System.Threading.Thread.Sleep(3000);
                        //再拿一次，可能刷新了
                        wxDeviceInfo = devieInfoDB.HashGet<WXDeviceInfo>("DeviceInfo", wxDeviceInfo.DeviceCode) ?? wxDeviceInfo;
                    }
                    PayLogic pay = new PayLogic();
                    // The service fee is priced with today's price model for the station from
                    // PayLogic, not with the device's own ServiceFee field.
                    List<Price> priceModel = pay.GetNewServiceFee(wxDeviceInfo.StationID);
                    result = new WxPayAPI.Models.Order();
                    result.orderid = wxDeviceInfo.OrderID;
                    //因为修改了iDatas的ServiceFee，该字段不适用
                    result.ServiceFee = (decimal)Math.Ceiling(GetCurrentServiceFee(priceModel) * wxDeviceInfo.PowerConsumption * 100) / 100;
                    // Spent amount minus service fee: Total_fee 5000 and RemainingFee 20000 give
                    // (50000 - 20000) / 10 = 3000, then 3000 / 100 = 30.00, and with a service fee
                    // of 9.88 the electricity fee is 20.12.
                    result.ElectricityFee = (decimal)Math.Ceiling((wxDeviceInfo.Total_fee * 10 - wxDeviceInfo.RemainingFee) / 10.0) / 100 - result.ServiceFee;
                    result.endtime = DateTime.Now;
                    result.power = (decimal)Math.Round(wxDeviceInfo.PowerConsumption, 2);
                    result.PrepaidAmount = (decimal)(wxDeviceInfo.Total_fee / 100.0);
                    result.starttime = DateTime.Parse(wxDeviceInfo.StartTime);
                    result.stationid = wxDeviceInfo.StationCode;
                    result.stationname = wxDeviceInfo.StationName;
                    result.userid = wxDeviceInfo.Openid;
                    result.userName = wxDeviceInfo.NickName;
                    result.OriginalOrderID = (order == null ? wxDeviceInfo.OrderID : order.orderid);
                }//if (result == null)
            }//if (wxDeviceInfo != null)
            return result;
        }
        /// <summary>
        /// 判断
        /// </summary>
        /// <param name="JKCode"></param>
        /// <returns></returns>
        private bool IsSystemInterface(string JKCode)
        {
            // True when the station's protocol entry equals "systeminterface", compared after
            // lowering its case.
            string protocol = GetJKProtocol(JKCode);
            return protocol.ToLower() == "systeminterface";
        }
        private bool Is104Protocol(string JKCode)
        {
            // True when the station's protocol entry equals "centralizedcontrol", compared after
            // lowering its case.
            string protocol = GetJKProtocol(JKCode);
            return protocol.ToLower() == "centralizedcontrol";
        }

        /// <summary>
        /// 获得局站协议
        /// </summary>
        /// <param name="JKCode"></param>
        /// <returns></returns>
        private string GetJKProtocol(string JKCode)
        {
            // Protocol names come from the "StationProtocol" hash in store 5, keyed by the JK
            // code.
            RedisHelper stationDB = new RedisHelper(5, RedisConnectionString);
            string protocol = stationDB.HashGetString("StationProtocol", JKCode);
            return protocol;
        }

        /// <summary>
        /// 查询设备的上次报文信息
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        public WxPayAPI.Models.Order GetDeviceLastOrder(string deviceCode)
        {
            IEnumerable<WxPayAPI.Models.Order> histroyOrders = new List<Order>();
            // Picks the most recent history row of the device by end time, skipping rows whose
            // chargeway is -1, and maps guid to OriginalOrderID.
            string sql = @"SELECT TOP 1 A.userid,A.orderid,A.stationid,A.stationname,A.deviceCode,A.starttime,A.endtime,
                        A.power,A.chargecost AS ElectricityFee,A.servicecost AS ServiceFee, A.orderduration, A.endreasondesc,A.startsoc,A.endsoc,
                        A.guid AS OriginalOrderID
                        FROM histroy_order_cost A
                        WHERE A.devicecode = @devicecode AND A.chargeway!=-1 ORDER BY endtime DESC ";
            DynamicParameters param = new DynamicParameters();
            param.Add("@devicecode", deviceCode);
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                histroyOrders = conn.Query<WxPayAPI.Models.Order>(sql, param);
            }
            // Returns null when the device has no matching history row.
            return histroyOrders != null && histroyOrders.Any() ? histroyOrders.First() : null;
        }

        /// <summary>
        /// Returns live charging data for the user's device with the given code; it stays null when
        /// no entry matches or the matching entry's state is 未知.
        /// </summary>
        public WxPayAPI.Models.ChargeData GetRealData(string userToken, string deviceCode)
        {
            // 根据userToken查询到所有的DeviceCode
            List<WxPayAPI.Models.WXDeviceInfo> listWxDeviceInfo = NewGetDeviceInfoByUserToken(userToken);
            WxPayAPI.Models.ChargeData result = null;
            if (listWxDeviceInfo != null && listWxDeviceInfo.Any())
            {
                //从所有的订单中找指定的充电
                foreach (var wdi in listWxDeviceInfo)
                {
                    if (wdi != null && wdi.OrderState != EnumWXOrderState.未知)
                    {
                        if (wdi.DeviceCode == deviceCode)
                        {
                            result = ConvertWXDeviceInfoToChargeData(wdi);
                            break;
                        }
                    }
                }//foreach (var wdi in listWxDeviceInfo)
            }//if(listWxDeviceInfo!=null && listWxDeviceInfo.Any())
            return result;
        }

        /// <summary>
        /// 获得某个用户的充电数据
        /// </summary>
        /// <param name="userToken"></param>
        /// <returns></returns>
        public WxPayAPI.Models.ChargeData GetRealData(string userToken)
        {
            // On a null device or state 未知, waits three seconds and tries once more, converting
            // whatever the retry returns, so a still-missing device yields an empty ChargeData
            // rather than null.
            WxPayAPI.Models.WXDeviceInfo wxDeviceInfo = GetDeviceInfoByUserToken(userToken);
            WxPayAPI.Models.ChargeData result = null;
            if (wxDeviceInfo != null && wxDeviceInfo.OrderState != EnumWXOrderState.未知)
            {
                result = ConvertWXDeviceInfoToChargeData(wxDeviceInfo);
            }
            else
            {
                System.Threading.Thread.Sleep(3000);
                wxDeviceInfo = GetDeviceInfoByUserToken(userToken);
                result = ConvertWXDeviceInfoToChargeData(wxDeviceInfo);
            }
            return result;
        }//public ChargeData GetRealData(string userToken)

        /// <summary>
        /// Maps cached device info onto ChargeData; a null input gives an empty ChargeData, and the
        /// gun status query is skipped in that case.
        /// </summary>
        private WxPayAPI.Models.ChargeData ConvertWXDeviceInfoToChargeData(WxPayAPI.Models.WXDeviceInfo deviceInfo)
        {
            int gunStatus = deviceInfo == null ? 0 : GetGunStatus(deviceInfo.DeviceCode);
            RedisHelper dbChargeProcessData = new RedisHelper(13, RedisConnectionString);

            WxPayAPI.Models.ChargeData result = new WxPayAPI.Models.ChargeData();
            if (deviceInfo != null)
            {
                result.Current = deviceInfo.Current;
                result.CurrentA = deviceInfo.CurrentA;
                result.CurrentB = deviceInfo.CurrentB;
                result.CurrentC = deviceInfo.CurrentC;
                // Spent amount to one decimal: Total_fee 5000 and RemainingFee 20000 give (50000 -
                // 20000) / 1000.0 = 30.0.
                result.FeeOfUse = double.Parse(((deviceInfo.Total_fee*10 - deviceInfo.RemainingFee) / 1000.0).ToString("F1"));
                result.DeviceType = deviceInfo.DeviceType;
                result.Power = deviceInfo.Power;
                result.Duration = deviceInfo.Duration;
                // Per-window fee lists are used only when both are present; otherwise the flat
                // ServiceFee and the charge strategy are used.
                if (deviceInfo.ServiceFeeList != null && deviceInfo.ElectricityFeeList != null)
                {
                    result.ServiceFee = GetCurrentServiceFee(deviceInfo.ServiceFeeList).ToString("F2");
                    result.CurrentElectricityFee = GetCurrentElectricityFee(deviceInfo.ElectricityFeeList).ToString("F2");
                }
                else
                {
                    result.ServiceFee = deviceInfo.ServiceFee.ToString("F2");
                    // Without fee lists, the strategy price is divided by 1000 and the service fee
                    // is subtracted from it. For example, a price of 10000 with a service fee of
                    // 0.80 gives 10.00 - 0.80 = 9.20. If no window matches, the price is 0 and the
                    // result is negative. With no strategy at all (int.MaxValue) the fee is 0.00.
                    int strategyPrice = GetCurrentElectricityFee(deviceInfo.ChargeStrategy);
                    result.CurrentElectricityFee = (strategyPrice == int.MaxValue ? 0 : strategyPrice / 1000.0 - deviceInfo.ServiceFee).ToString("F2");
                }
                result.SOC = deviceInfo.SOC;
                result.StartTime = deviceInfo.StartTime;
                result.StationID = deviceInfo.StationCode;
                result.StationName = deviceInfo.StationName;
                result.Voltage = deviceInfo.Voltage;
                result.VoltageA = deviceInfo.VoltageA;
                result.VoltageB = deviceInfo.VoltageB;
                result.VoltageC = deviceInfo.VoltageC;
                //因为没电压，所以就没电量...
                result.PowerConsumption = string.IsNullOrEmpty(deviceInfo.Voltage) ? "" : deviceInfo.PowerConsumption.ToString("F2");
                result.Total_fee = Math.Round(deviceInfo.Total_fee / 100.0, 2);
                result.LastUpdateTime = deviceInfo.LastUpdateTime.ToString("MM-dd HH:mm");
                // GunStatus comes from the separate GetGunStatus lookup, while GunStatusName is
                // taken from the cached GunState, so the two can disagree.
                result.GunStatus = (EnumGunStatus)(gunStatus);
                result.GunStatusName = Enum.GetName(typeof(EnumGunStatus), deviceInfo.GunState);
                result.OrderState = deviceInfo.OrderState;
                //计算出设备的剩余时间
                result.RemainingTime = calculateRemainTime(deviceInfo.DeviceCode);

                // Signal data from the "ChargeProcessData" hash in store 13 is attached only when
                // an entry exists for the device.
                wxWebAPI.Models.Gunsignal gunData = dbChargeProcessData.HashGet<wxWebAPI.Models.Gunsignal>(
                    "ChargeProcessData", deviceInfo.DeviceCode);
                if (gunData != null)
                {
                    result.gunsignal = gunData;
                }

            }//if(deviceInfo!=null)
            return result;
        }

        /// <summary>
        /// Fetches gun info for a device code from the charge API over HTTP; a non-1 code or any
        /// exception is logged, and an empty GunInfo is returned in that case.
        /// </summary>
        internal WxPayAPI.Models.GunInfo GetRealDataByDeviceAndSignal(string deviceCode, string[]signalIds = null)
        {
            WxPayAPI.Models.GunInfo result = new GunInfo();
            string uri = ChargeAPI + string.Format("GetGunInfo?index={0}&indexType={1}", deviceCode, (int)EnumIndexType.设备Code);
            string returnString = "";
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // The call blocks on the async request through Result, and the client is
                    // disposed after each call.
                    returnString = httpClient.GetStringAsync(uri).Result;
                }
                var responseJObject = JObject.Parse(returnString);
                // Success is a "code" field whose text is "1"; only then is the "result" member
                // deserialized into GunInfo.
                if ((responseJObject.GetValue("code")).ToString() == 1.ToString())
                {
                    result = JsonConvert.DeserializeObject<GunInfo>(responseJObject.GetValue("result").ToString(Formatting.None));
                }
                else
                {
                    WebAPILoger.Error(string.Format("GetRealDataByDeviceAndSignal Error = {0}，uri={1}。", responseJObject.GetValue("error").ToString(Formatting.None), uri));
                }
            }catch(Exception ex)
            {
                WebAPILoger.Error(string.Format("GetRealDataByDeviceAndSignal Exception ，uri={0}。", uri), ex);
            }
            
            return result;
        }

        /// <summary>
        /// 获得当前时间正在结算电费价格
        /// </summary>
        /// <param name="chargeStrategy">价格策略</param>
        /// <returns>返回价格，0表示无此时间策略，无策略时返回int.MaxValue</returns>
        public int GetCurrentElectricityFee(List<StrategyInfo> chargeStrategy)
        {
            // A null or empty strategy returns int.MaxValue, which callers read as "no strategy"
            // and distinguish from 0.
            if (chargeStrategy == null || chargeStrategy.Any() == false)
            {
                return int.MaxValue;
            }
            DateTime now = DateTime.Now;
            int h = now.Hour;
            int m = now.Minute;
            int s = now.Second;
            // The first valid window in list order wins; each window is rebuilt on today's date as
            // [start, end), so a window whose start is later than its end, one that wraps past
            // midnight, never matches.
            StrategyInfo info = chargeStrategy.FirstOrDefault(p => p.Valid && p.StartTime.Valid && p.EndTime.Valid && now >= new DateTime(now.Year, now.Month, now.Day, p.StartTime.Hour, p.StartTime.Minute, p.StartTime.Second) && now < new DateTime(now.Year, now.Month, now.Day, p.EndTime.Hour, p.EndTime.Minute, p.EndTime.Second));
            // No matching window gives 0; for example, at 23:59:59 or later, the default all-day
            // window ending at 23:59:59 matches nothing.
            int result = info == null ? 0 : info.Price;
            return result;
        }//public int GetCurrentElectricityFee(List<StrategyInfo> chargeStrategy)
    }//public class ChargeLogic
}
