/*
 * Serves signed POST endpoints that report a charging device's status or live data, send start and
 * stop commands, and look up an order. Each endpoint wraps the sorted body in a Sign, logs it, and
 * rejects an empty body. It then calls Filter, which checks required parameters, then the
 * signature, then a per-app permission held in Redis. An empty JObject from Filter means the
 * request passed. The ChargeLogic result, the echoed ids and a fresh random string go into a new
 * Sign, which is signed and returned; exceptions become FAIL with SYSTEM_ERROR.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RedisHelp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Http;
using TeldaTo.Xian.LogManager;
using wxWebAPI.Filters;
using Common;
using WxPayAPI.Models;
using static TeldaTo.Xian.LogManager.LogEvent;
using static WxPayAPI.Models.ChargeData;

namespace WxPayAPI
{
    public class OperateController : ApiController
    {
        /// <summary>
        /// 查询是否空闲状态
        /// </summary>
        /// <returns></returns>

        [HttpPost]
        [HttpOptions]
        public JObject StatusQuery([FromBody] SortedDictionary<string, object> request)
        {
            JObject result = new JObject();

            // This function id is what CheckAuthority looks for in the app's permission list. The
            // five endpoints use 100001 to 100005, one each.
            int apiFunction = 100001;

            // Wrapping the body in a Sign lets parameters be read by name, logged through ToUrl
            // and checked against the sign field.
            Models.Sign paramSign = new Models.Sign(request);

            WebAPILoger.Info(string.Format("OperateController - StatusQuery, parameter: {0}", paramSign.ToUrl()));

            //验证请求数据
            if (request == null || request.Count == 0)
            {
                // This reply is sent before the try block, so an empty body gets POST_DATA_EMPTY
                // and never reaches Filter or Redis.
                result.Add("return_code", "FAIL");
                result.Add("return_msg", ErrorCode.POST_DATA_EMPTY);
                return result;
            }

            try
            {
                string[] param = new string[] { "deviceID" };
                result = Filter(paramSign, param, apiFunction);
                // Filter returns an empty object when every check passes. Any content is a FAIL
                // reply, which goes back to the caller unchanged.
                if (result.HasValues)
                {
                    return result;
                }

                // This read is safe to place here because Filter has already confirmed that
                // deviceID is present.
                string deviceID = paramSign.ToString("deviceID");

                ChargeLogic logic = new ChargeLogic();

                // The status string from ChargeLogic goes into the response without conversion.
                string status = logic.GetDeviceStatus(deviceID);

                result.RemoveAll();

                Sign response = new Sign();
                // The reply is signed with the same key that CheckSign uses to verify incoming
                // requests.
                response.SetKey("YOUR_SIGN_KEY");

                // A new 32-character string from GenerateCheckCode is put into every response
                // before it is signed.
                string randomStr = GenerateCheckCode();

                response.SetValue("return_code", "SUCCESS");
                response.SetValue("return_msg", null);
                response.SetValue("result_code", "SUCCESS");
                // These ids are echoed from the request. CheckParam has already required companyID
                // and appID to be set.
                response.SetValue("companyID", paramSign.ToString("companyID"));
                response.SetValue("appID", paramSign.ToString("appID"));
                response.SetValue("deviceID", paramSign.ToString("deviceID"));
                response.SetValue("status", status);
                response.SetValue("randomStr", randomStr);
                // MakeSign runs only after every other field is set, and its result is then stored
                // as sign.
                response.SetValue("sign", response.MakeSign());
                result = response.ToJObject();
            }
            catch (Exception err)
            {
                string log = string.Format("OperateController - StatusQuery Error, parameter: {0}", paramSign.ToUrl());
                WebAPILoger.Error(log, err);
                result.RemoveAll();
                result.Add("return_code", "FAIL");
                result.Add("return_msg", ErrorCode.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 实时充电信息请求
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpOptions]
        public JObject RealDataQuery([FromBody] SortedDictionary<string, object> request)
        {
            JObject result = new JObject();

            // Identifies the live-data endpoint in the app's permission list.
            int apiFunction = 100002;

            Models.Sign paramSign = new Models.Sign(request);

            WebAPILoger.Info(string.Format("OperateController - RealDataQuery, parameter: {0}", paramSign.ToUrl()));

            //验证请求数据
            if (request == null || request.Count == 0)
            {
                result.Add("return_code", "FAIL");
                result.Add("return_msg", ErrorCode.POST_DATA_EMPTY);
                return result;
            }

            try
            {
                string[] param = new string[] { "deviceID" };
                result = Filter(paramSign, param, apiFunction);
                if (result.HasValues)
                {
                    return result;
                }

                string deviceID = paramSign.ToString("deviceID");

                ChargeLogic logic = new ChargeLogic();

                // Returns null when no data exists for the device. That case is handled below
                // rather than thrown.
                ChargeData chargeData = logic.GetRealDataByDeviceCode(deviceID);

                result.RemoveAll();

                Sign response = new Sign();
                response.SetKey("YOUR_SIGN_KEY");

                string randomStr = GenerateCheckCode();

                response.SetValue("return_code", "SUCCESS");
                response.SetValue("return_msg", null);

                response.SetValue("companyID", paramSign.ToString("companyID"));
                response.SetValue("appID", paramSign.ToString("appID"));
                response.SetValue("deviceID", paramSign.ToString("deviceID"));

                // A missing device still gets return_code SUCCESS; only result_code FAIL together
                // with DEVICE_NOT_EXIST reports the problem.
                if (chargeData == null)
                {
                    response.SetValue("result_code", "FAIL");
                    response.SetValue("error_code", ErrorCode.DEVICE_NOT_EXIST);
                    response.SetValue("error_desc", ErrorDesc.DEVICE_NOT_EXIST);
                }
                else
                {
                    response.SetValue("result_code", "SUCCESS");
                    // These values arrive as strings and are parsed with double.Parse; any value
                    // it cannot read throws into the SYSTEM_ERROR branch. The two fees below are
                    // multiplied by 100 and rounded to whole numbers with Math.Round's default
                    // round-half-to-even rule. For example, a fee of "0.125" becomes 12.5 and then
                    // 12.
                    response.SetValue("current", double.Parse(chargeData.Current));
                    response.SetValue("voltage", double.Parse(chargeData.Voltage));
                    response.SetValue("power", double.Parse(chargeData.Power));
                    response.SetValue("SOC", chargeData.SOC);
                    response.SetValue("consumption", double.Parse(chargeData.PowerConsumption));
                    response.SetValue("startTime", chargeData.StartTime);
                    response.SetValue("duration", chargeData.Duration);
                    response.SetValue("status", chargeData.GunStatusName);
                    // Sends the name of the enum member rather than its number. Enum.GetName gives
                    // null for a value that has no named member.
                    response.SetValue("orderStatus", Enum.GetName(typeof(EnumWXOrderState), chargeData.OrderState));

                    //应收服务费
                    response.SetValue("serviceFee", Math.Round(double.Parse(chargeData.ServiceFee) * 100, 0));
                    //电费
                    response.SetValue("electricityFee", Math.Round(double.Parse(chargeData.CurrentElectricityFee) * 100, 0));

                    // Remaining time and last update time are passed through as ChargeData holds
                    // them.
                    response.SetValue("remaining", chargeData.RemainingTime);
                    response.SetValue("updateTime", chargeData.LastUpdateTime);
                }
                response.SetValue("randomStr", randomStr);
                response.SetValue("sign", response.MakeSign());
                result = response.ToJObject();
            }
            catch (Exception err)
            {
                string log = string.Format("OperateController - RealDataQuery Error, parameter: {0}", paramSign.ToUrl());
                WebAPILoger.Error(log, err);
                result.RemoveAll();
                result.Add("return_code", "FAIL");
                result.Add("return_msg", ErrorCode.SYSTEM_ERROR);
            }
            return result;
        }
        
        /// <summary>
        /// 下发启动充电指令
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpOptions]
        public JObject Start([FromBody] SortedDictionary<string, object> request)
        {
            JObject result = new JObject();

            // Identifies the start endpoint. An app needs this id in its Redis list to start
            // charging.
            int apiFunction = 100003;

            Models.Sign paramSign = new Models.Sign(request);

            WebAPILoger.Info(string.Format("OperateController - Start, parameter: {0}", paramSign.ToUrl()));

            //验证请求数据
            if (request == null || request.Count == 0)
            {
                result.Add("return_code", "FAIL");
                result.Add("return_msg", ErrorCode.POST_DATA_EMPTY);
                return result;
            }

            try
            {
                // Start needs outTradeID as well as deviceID, on top of the common parameters.
                string[] param = new string[] { "deviceID", "outTradeID" };
                result = Filter(paramSign, param, apiFunction);
                if (result.HasValues)
                {
                    return result;
                }

                string companyID = paramSign.ToString("companyID");
                string appid = paramSign.ToString("appID");
                string deviceID = paramSign.ToString("deviceID");
                string outTradeID = paramSign.ToString("outTradeID");
                // Accepts 0 to 31 letters, digits, underscores, hyphens, pipes or hashes. For
                // example, T_001#2 passes, but a 32-character id or one containing a space is
                // rejected.
                Regex regex = new Regex("^[a-zA-Z0-9_\\-\\|#]{0,31}$");
                if (!regex.IsMatch(outTradeID))
                {
                    // At this point result is still the empty object Filter returned, so these
                    // Adds do not clash with existing keys.
                    result.Add("return_code", "FAIL");
                    result.Add("return_msg", ErrorCode.PARAM_ERROR);
                    return result;
                }
                ChargeLogic logic = new ChargeLogic();

                // Unlike Stop, starting passes companyID and appID to ChargeLogic as well as the
                // device and trade ids.
                EnumAPIStart start = logic.APIStartCharge(companyID, appid, deviceID, outTradeID);

                result.RemoveAll();

                Sign response = new Sign();
                response.SetKey("YOUR_SIGN_KEY");

                string randomStr = GenerateCheckCode();

                response.SetValue("return_code", "SUCCESS");
                response.SetValue("return_msg", null);

                response.SetValue("companyID", paramSign.ToString("companyID"));
                response.SetValue("appID", paramSign.ToString("appID"));
                response.SetValue("deviceID", paramSign.ToString("deviceID"));
                response.SetValue("outTradeID", paramSign.ToString("outTradeID"));

                // 成功 gives result_code SUCCESS. 设备未连接 gives DEVICE_UNUSABLE and 其他原因失败 gives
                // SYSTEM_ERROR, both with result_code FAIL. In every case return_code is SUCCESS.
                switch (start)
                {
                    case EnumAPIStart.成功:
                        response.SetValue("result_code", "SUCCESS");
                        response.SetValue("status", "指令已下发");
                        break;
                    case EnumAPIStart.设备未连接:
                        response.SetValue("result_code", "FAIL");
                        response.SetValue("status", "指令未下发");
                        response.SetValue("error_code", ErrorCode.DEVICE_UNUSABLE);
                        response.SetValue("error_desc", ErrorDesc.DEVICE_UNUSABLE);
                        break;
                    case EnumAPIStart.其他原因失败:
                        response.SetValue("result_code", "FAIL");
                        response.SetValue("status", "指令未下发");
                        response.SetValue("error_code", ErrorCode.SYSTEM_ERROR);
                        response.SetValue("error_desc", ErrorDesc.SYSTEM_ERROR);
                        break;
                }

                // The random string and the signature come last, so the signature is made after
                // the outcome fields are set.
                response.SetValue("randomStr", randomStr);
                response.SetValue("sign", response.MakeSign());
                result = response.ToJObject();
            }
            catch (Exception err)
            {
                string log = string.Format("OperateController - Start Error, parameter: {0}", paramSign.ToUrl());
                WebAPILoger.Error(log, err);
                result.RemoveAll();
                result.Add("return_code", "FAIL");
                result.Add("return_msg", ErrorCode.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 下发停止充电指令
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpOptions]
        public JObject Stop([FromBody] SortedDictionary<string, object> request)
        {
            JObject result = new JObject();

            // Identifies the stop endpoint in the app's permission list.
            int apiFunction = 100004;

            Models.Sign paramSign = new Models.Sign(request);

            WebAPILoger.Info(string.Format("OperateController - Stop, parameter: {0}", paramSign.ToUrl()));

            //验证数据
            if (request == null || request.Count == 0)
            {
                result.Add("return_code", "FAIL");
                result.Add("return_msg", ErrorCode.POST_DATA_EMPTY);
                return result;
            }

            try
            {
                string[] param = new string[] { "deviceID" };
                result = Filter(paramSign, param, apiFunction);
                if (result.HasValues)
                {
                    return result;
                }

                string deviceID = paramSign.ToString("deviceID");
                ChargeLogic logic = new ChargeLogic();

                // Stopping needs only the device id. companyID and appID are echoed in the reply
                // but not passed to ChargeLogic.
                EnumAPIStop stop = logic.APIStopCharge(deviceID);

                result.RemoveAll();

                Sign response = new Sign();
                response.SetKey("YOUR_SIGN_KEY");

                string randomStr = GenerateCheckCode();

                response.SetValue("return_code", "SUCCESS");
                response.SetValue("return_msg", null);

                response.SetValue("companyID", paramSign.ToString("companyID"));
                response.SetValue("appID", paramSign.ToString("appID"));
                response.SetValue("deviceID", paramSign.ToString("deviceID"));

                // 成功 gives SUCCESS. 设备不存在, 设备已离线 and 其他原因失败 give DEVICE_NOT_EXIST, DEVICE_OFFLINE
                // and SYSTEM_ERROR in that order, each with result_code FAIL.
                switch (stop)
                {
                    case EnumAPIStop.成功:
                        response.SetValue("result_code", "SUCCESS");
                        response.SetValue("status", "指令已下发");
                        break;
                    case EnumAPIStop.设备不存在:
                        response.SetValue("result_code", "FAIL");
                        response.SetValue("status", "指令未下发");
                        response.SetValue("error_code", ErrorCode.DEVICE_NOT_EXIST);
                        response.SetValue("error_desc", ErrorDesc.DEVICE_NOT_EXIST);
                        break;
                    case EnumAPIStop.设备已离线:
                        response.SetValue("result_code", "FAIL");
                        response.SetValue("status", "指令未下发");
                        response.SetValue("error_code", ErrorCode.DEVICE_OFFLINE);
                        response.SetValue("error_desc", ErrorDesc.DEVICE_OFFLINE);
                        break;
                    case EnumAPIStop.其他原因失败:
                        response.SetValue("result_code", "FAIL");
                        response.SetValue("status", "指令未下发");
                        response.SetValue("error_code", ErrorCode.SYSTEM_ERROR);
                        response.SetValue("error_desc", ErrorDesc.SYSTEM_ERROR);
                        break;
                }

                response.SetValue("randomStr", randomStr);
                response.SetValue("sign", response.MakeSign());
                result = response.ToJObject();
            }
            catch (Exception err)
            {
                string log = string.Format("OperateController - Stop Error, parameter: {0}", paramSign.ToUrl());
                WebAPILoger.Error(log, err);
                result.RemoveAll();
                result.Add("return_code", "FAIL");
                result.Add("return_msg", ErrorCode.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// 订单查询
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpOptions]
        public JObject OrderQuery([FromBody] SortedDictionary<string, object> request)
        {
            JObject result = new JObject();

            // Identifies the order lookup endpoint in the app's permission list.
            int apiFunction = 100005;

            Models.Sign paramSign = new Models.Sign(request);

            WebAPILoger.Info(string.Format("OperateController - OrderQuery, parameter: {0}", paramSign.ToUrl()));

            //验证数据
            if (request == null || request.Count == 0)
            {
                result.Add("return_code", "FAIL");
                result.Add("return_msg", ErrorCode.POST_DATA_EMPTY);
                return result;
            }

            try
            {
                // Only outTradeID is required beyond the common parameters. deviceID is echoed
                // below but is never checked.
                string[] param = new string[] { "outTradeID" };
                result = Filter(paramSign, param, apiFunction);
                if (result.HasValues)
                {
                    return result;
                }

                string companyID = paramSign.ToString("companyID");
                string appID = paramSign.ToString("appID");
                string outTradeID = paramSign.ToString("outTradeID");

                ChargeLogic logic = new ChargeLogic();

                // Orders are keyed by companyID, appID and outTradeID joined with underscores; for
                // example c1, a1 and T001 give c1_a1_T001. ToList lets the result be counted and
                // its first item read.
                var orders = logic.GetHistoryOrder(companyID + "_" + appID + "_" + outTradeID).ToList();

                result.RemoveAll();

                Sign response = new Sign();
                response.SetKey("YOUR_SIGN_KEY");

                string randomStr = GenerateCheckCode();

                response.SetValue("return_code", "SUCCESS");
                response.SetValue("return_msg", null);

                response.SetValue("companyID", paramSign.ToString("companyID"));
                response.SetValue("appID", paramSign.ToString("appID"));
                response.SetValue("deviceID", paramSign.ToString("deviceID"));
                response.SetValue("outTradeID", paramSign.ToString("outTradeID"));

                // If no order matches, the reply carries ORDER_NOT_EXIST. If several match, only
                // the first is reported.
                if (orders == null || orders.Count == 0)
                {
                    response.SetValue("result_code", "FAIL");
                    response.SetValue("error_code", ErrorCode.ORDER_NOT_EXIST);
                    response.SetValue("error_desc", ErrorDesc.ORDER_NOT_EXIST);
                }
                else
                {
                    // Each field is copied from the stored order as is, with no unit or format
                    // conversion.
                    Order order = orders.First();
                    response.SetValue("result_code", "SUCCESS");
                    response.SetValue("orderID", order.orderid);
                    response.SetValue("station", order.stationname);
                    response.SetValue("startTime", order.starttime);
                    response.SetValue("endTime", order.endtime);
                    response.SetValue("startSOC", order.startsoc);
                    response.SetValue("endSOC", order.endsoc);
                    response.SetValue("consumption", order.power);
                    response.SetValue("piecewise", order.chargepower);
                    response.SetValue("endReason", order.endReasondesc);
                }
                response.SetValue("randomStr", randomStr);
                response.SetValue("sign", response.MakeSign());
                result = response.ToJObject();
            }
            catch (Exception err)
            {
                string log = string.Format("OperateController - OrderQuery Error, parameter: {0}", paramSign.ToUrl());
                WebAPILoger.Error(log, err);
                result.RemoveAll();
                result.Add("return_code", "FAIL");
                result.Add("return_msg", ErrorCode.SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// Every endpoint must send these parameters. CheckParam checks them before the endpoint's
        /// own list.
        /// </summary>
        private string[] paramCommon = new string[] { "companyID", "appID", "randomStr", "sign" };

        /// <summary>
        /// 请求参数合法性、签名和权限验证
        /// </summary>
        /// <param name="paramSign">请求签名</param>
        /// <param name="paramController">请求控制器参数</param>
        /// <param name="functionID">接口功能ID</param>
        /// <returns></returns>
        private JObject Filter(Models.Sign paramSign, string[] paramController, int functionID)
        {
            // Stops at the first check that fails, so a request missing sign never reaches
            // CheckSign. A request with a wrong signature never queries Redis.
            JObject jResult = new JObject();

            //请求参数合法性验证
            jResult = CheckParam(paramSign, paramController);
            if (jResult.HasValues)
            {
                return jResult;
            }

            //签名验证
            jResult = CheckSign(paramSign);
            if (jResult.HasValues)
            {
                return jResult;
            }

            //授权验证
            string companyID = paramSign.ToString("companyID");
            string appID = paramSign.ToString("appID");
            // companyID and appID are known to be set here because CheckParam has passed.
            jResult = CheckAuthority(paramSign, companyID, appID, functionID);
            if (jResult.HasValues)
            {
                return jResult;
            }

            // Reaching this line means all three checks passed, so the object is empty.
            return jResult;
        }

        /// <summary>
        /// 请求参数合法性和签名验证
        /// </summary>
        /// <param name="paramSign">请求签名</param>
        /// <param name="paramController">请求控制器参数</param>
        /// <returns></returns>
        private JObject Filter(Models.Sign paramSign, string[] paramController)
        {
            // Runs the same checks as the three-argument overload but skips the Redis authority
            // lookup.
            JObject jResult = new JObject();

            //请求参数合法性验证
            jResult = CheckParam(paramSign, paramController);
            if (jResult.HasValues)
            {
                return jResult;
            }

            //签名验证
            jResult = CheckSign(paramSign);
            if (jResult.HasValues)
            {
                return jResult;
            }
            return jResult;
        }

        /// <summary>
        /// 请求参数合法性验证
        /// </summary>
        /// <param name="paramSign">请求签名</param>
        /// <param name="paramController">请求控制器参数</param>
        /// <returns></returns>
        private JObject CheckParam(Models.Sign paramSign, string[] paramController)
        {
            JObject jResult = new JObject();

            //校验公共参数
            for (int i = 0; i < paramCommon.Length; i++)
            {
                // Returns at the first missing name with a general LACK_PARAMS, without saying
                // which parameter was missing.
                if (!paramSign.IsSet(paramCommon[i]))
                {
                    jResult.Add("return_code", "FAIL");
                    jResult.Add("return_msg", ErrorCode.LACK_PARAMS);
                    return jResult;
                }
            }

            //校验控制器参数
            for (int i = 0; i < paramController.Length; i++)
            {
                // The endpoint's own parameters are checked only after all of paramCommon is
                // present.
                if (!paramSign.IsSet(paramController[i]))
                {
                    jResult.Add("return_code", "FAIL");
                    jResult.Add("return_msg", ErrorCode.LACK_PARAMS);
                    return jResult;
                }
            }
            return jResult;
        }

        /// <summary>
        /// 签名验证
        /// </summary>
        /// <param name="paramSign">请求签名</param>
        /// <returns></returns>
        private JObject CheckSign(Models.Sign paramSign)
        {
            JObject jResult = new JObject();

            //校验签名
            paramSign.SetKey("YOUR_SIGN_KEY");
            // The key is set on the request's Sign before MakeSign, so the signature is recomputed
            // from the received parameters. Any mismatch with the sign that was sent gives
            // SIGN_ERROR.
            if (paramSign.MakeSign() != paramSign.ToString("sign"))
            {
                jResult.Add("return_code", "FAIL");
                jResult.Add("return_msg", ErrorCode.SIGN_ERROR);
                return jResult;
            }
            return jResult;
        }

        /// <summary>
        /// 根据公司ID、APPID、接口ID验证授权
        /// </summary>
        /// <param name="paramSign">请求签名</param>
        /// <param name="companyID">公司ID</param>
        /// <param name="appID">APPID</param>
        /// <param name="functionID">接口ID</param>
        /// <returns></returns>
        private JObject CheckAuthority(Models.Sign paramSign, string companyID, string appID, int functionID)
        {
            JObject jResult = new JObject();

            //验证授权
            RedisHelper redisHelper = new RedisHelper((int)EnumUserRedisNum.WeiXin);

            // The field name puts appID before companyID, the reverse of the order key. For
            // example, appID a1 and companyID c1 read field a1_c1 of hash APP in the database
            // chosen by EnumUserRedisNum.WeiXin.
            string key = appID + "_" + companyID;
            int[] appFunctions = redisHelper.HashGet<int[]>("APP", key);
            // A missing entry, an empty list, or a list without this endpoint's id each give
            // NOAUTH. For example, a list holding 100001 and 100005 allows StatusQuery and
            // OrderQuery but not Start or Stop.
            if (appFunctions == null || appFunctions.Count() == 0 || !appFunctions.Contains(functionID))
            {
                jResult.Add("return_code", "FAIL");
                jResult.Add("return_msg", ErrorCode.NOAUTH);
                return jResult;
            }
            return jResult;
        }
        /// <summary>
        /// 产生随机字符串，产生一个32位的随机字符串
        /// </summary>
        /// <returns></returns>
        private string GenerateCheckCode()
        {
            string checkCode = String.Empty;

            long tick = DateTime.Now.Ticks;
            // Both operands keep only the low 32 bits of the tick count, so the seed is those bits
            // read as an int.
            System.Random random = new Random((int)(tick & 0xffffffffL) | (int)tick);

            for (int i = 0; i < 32; i++)
            {
                char code;
                int randomNumber = random.Next();

                // An even draw becomes a digit and an odd draw becomes a letter. Because 10 and 26
                // are even, even draws give only even digits and odd draws give letters at odd
                // offsets from A. For example, 1234 gives '4', and 1235 gives 1235 % 26 = 13,
                // which is 'N'.
                if (randomNumber % 2 == 0)
                {
                    code = (char)('0' + (char)(randomNumber % 10));
                }
                else
                {
                    code = (char)('A' + (char)(randomNumber % 26));
                }

                // Each pass appends exactly one character, so the loop yields 32 characters.
                checkCode += code.ToString();
            }

            // Lowercasing makes the letters small, so 'N' comes back as 'n'; digits are unchanged.
            return checkCode.ToLower();
        }
    }
}
