/*
 * Builds, signs and sends card-gateway requests for a charging-station payment service, and turns
 * the gateway's signed replies into result objects or log entries. Payment methods return a
 * transaction number (tn) or an auto-submitting HTML form. The notify handler re-queries the order
 * before it records success and creates the order through PayLogic. Redis database 15 holds the
 * shared state: the cached backend token under "Access_token", completion flags in "UnionPayData"
 * that payFinish reads and then removes, refund queues, and per-openid phone and contract records.
 * Cancel, refund and query calls derive their order ids from the original ones, and the bill
 * download path saves, unzips and parses fixed-width reconciliation files.
 */
using Common;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using RedisHelp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Union;
using WxPayAPI;
using WxPayAPI.Models;
using wxWebAPI.Common;
using wxWebAPI.Models;
using wxWebAPI.Models.UMS;
using LogEvent = TeldaTo.Xian.LogManager.LogEvent;

namespace wxWebAPI.business
{
    /// <summary>
    /// Has no constructor state of its own. Every gateway call builds a fresh dictionary, signs it
    /// and posts it, so instances can be created freely. All Redis access goes to database 15,
    /// either through the static field or through a local helper opened on the same database.
    /// </summary>
    public class UnionPayLogic
    {
        /// <summary>
        /// Shared PayLogic instance. UnionPayNotify declares a local variable with the same name,
        /// which hides this field inside that method.
        /// </summary>
        static PayLogic paylogic = new PayLogic();
        /// <summary>
        /// Static helper on database 15, used by SaveBackendToken, JoinNoPassword and
        /// CheckContractStatus. Methods that open their own RedisHelper(15) see the same keys, so a
        /// token written here is visible to getOpenid and GetPhone.
        /// </summary>
        static RedisHelper redis = new RedisHelper(15);

        /// <summary>
        /// 银联的wap接口
        /// </summary>
        /// <returns></returns>
        public Unionparam GetUnionPayParam()
        {
            // appId is left at whatever value a new Unionparam carries. Only timestamp, nonceStr
            // and signature are set here.
            Unionparam up = new Unionparam();

            // Int32.Parse throws if GenerateTimeStamp returns anything other than a decimal
            // integer within Int32 range. Seconds since the Unix epoch fit that range, so the
            // field stays an int.
            up.timestamp = Int32.Parse(new PayLogic().GenerateTimeStamp()); //精确到秒的时间戳
            up.nonceStr = Guid.NewGuid().ToString();

            Dictionary<string, object> pars = new Dictionary<string, object>();
            pars.Add("appId", up.appId);
            pars.Add("timestamp", up.timestamp);
            pars.Add("nonceStr", up.nonceStr);
            // The signature covers exactly these three entries. If a field is added to Unionparam
            // and the client must verify it, it has to be added to pars before this call.
            up.signature = SignUtil.getSign(pars);


            return up;
        }



        /// <summary>
        /// Decodes the incoming code, then makes sure a backend token younger than two hours is
        /// cached. Returns an empty string on every path, so the call's only lasting effect is the
        /// refreshed token in Redis.
        /// </summary>
        public object getOpenid(string code)
        {

            // Logs the raw code at Error level before decoding, so the value as it was received
            // still shows in the log.
            LogEvent.WebAPILoger.Error(string.Format("code1={0}", code));
            // code.ToString() throws NullReferenceException when code is null, before any Redis
            // access.
            code = UrlDecode(code.ToString(), System.Text.Encoding.UTF8);
            RedisHelper redis = new RedisHelper(15);
            var backendToken = redis.HashGet<backToken>("Access_token", "backendToken");
            // The token is refreshed when it is missing or when more than two hours have passed
            // since its stored time. With 2.5 hours elapsed, TotalHours is 2.5 > 2 and a refresh
            // happens; with exactly 2.0 hours elapsed, the cached token is still used.
            if (backendToken == null || DateTime.Now.Subtract(backendToken.time).TotalHours > 2)
            {
                SaveBackendToken();
                // Re-reads the token because SaveBackendToken writes it through the static helper
                // instead of returning it.
                backendToken = redis.HashGet<backToken>("Access_token", "backendToken");
            }

            return "";
        }
        /// <summary>
        /// Asks the open API for the user's mobile number and stores the raw reply under hash
        /// "UnionPayPhone", keyed by openid. It does nothing else with the reply.
        /// </summary>
        public void GetPhone(string accessToken, string openid)
        {
            RedisHelper redis = new RedisHelper(15);
            string url = "https://open.95516.com/open/access/1.0/user.mobile";
            WxPayData payData = new WxPayData();
            payData.SetValue("appid", "YOUR_APP_ID");
            payData.SetValue("accessToken", accessToken);
            payData.SetValue("openId", openid);
            // Reads the cached backend token without the null and age checks that getOpenid
            // performs, so a token must already have been stored by SaveBackendToken or getOpenid.
            payData.SetValue("backendToken", redis.HashGet<backToken>("Access_token", "backendToken").backendToken);

            string response = HttpService.Post(payData.ToJson(), url, false, 6);
            // Stores the whole response string unparsed. Readers of "UnionPayPhone" must parse it
            // themselves.
            redis.HashSet<string>("UnionPayPhone", openid, response);
        }
        /// <summary>
        /// Thin wrapper over HttpUtility.UrlDecode. For example "a%2Bb" decodes to "a+b", while a
        /// bare "+" decodes to a space.
        /// </summary>
        public static string UrlDecode(string url, System.Text.Encoding encoding)
        {
            return HttpUtility.UrlDecode(url, encoding);

        }
        /// <summary>
        /// Makes no gateway call. It only pushes the request onto the head of the Redis list
        /// "UnionRefund". Refunds pushed later sit nearer the head, so a reader that pops from the
        /// head gets the newest first.
        /// </summary>
        public void refundFuwushang(UnionRefund param)
        {
            RedisHelper redis = new RedisHelper(15);
            redis.ListLeftPush<UnionRefund>("UnionRefund", param);
        }
        /// <summary>
        /// 自己的账户退款
        /// </summary>
        /// <param name="param"></param>
        public void specialRefundFuwushang(UnionRefund param)
        {
            // Same as refundFuwushang, but uses the separate list "SpecialUnionRefund", so the two
            // kinds of refund requests never mix.
            RedisHelper redis = new RedisHelper(15);
            redis.ListLeftPush<UnionRefund>("SpecialUnionRefund", param);
        }



        /// <summary>
        /// Handles the gateway's asynchronous payment notification. It does not trust the
        /// notification: it re-queries the order through wapQuery, and only on a confirmed success
        /// does it record a completion flag and create the order. The XML success body is returned
        /// only when order creation succeeds; every other path returns an empty string.
        /// </summary>
        public string UnionPayNotify()
        {
            RedisHelper redis = new RedisHelper(15);

            // 接受服务商支付通知
            WXResultNotify result = new WXResultNotify();
            // Returns the parsed notification fields, or null, which falls through to the empty
            // reply at the end.
            SortedDictionary<string, string> response = result.UnionPaysGetNotifyData();
            if (response != null)
            {
                try
                {
                    // Verifies the payment with the orderId, merId and txnTime taken from the
                    // notification itself. A query that is pending, failed or unvalidated yields
                    // false, and the method replies with an empty string.
                    bool payResult = wapQuery(response["orderId"], response["merId"], response["txnTime"]);


                    if (payResult)
                    {
                        // Sets the flag that payFinish consumes, keyed by the second '~' segment
                        // of reqReserved. In requests built by UnionPay and specialPay that
                        // segment is the openid. The flag is written before the amount is parsed
                        // and before order creation, so it stays set even if a later step throws
                        // or the order is not created.
                        redis.HashSet<string>("UnionPayData", response["reqReserved"].Split('~')[1], "success");
                        var stationType = "APP";
                        // txnAmt is in fen. A non-numeric value throws FormatException, which the
                        // catch below turns into an empty reply.
                        var settleAccAmt = int.Parse(response["txnAmt"]); //支付总金额
                        var reqReserved = response["reqReserved"];//自定义参数(消费金额，设备编码)
                        // Reverses the layout built in UnionPay. For reqReserved
                        // "ST01|G2~oAbc~Tom|UMS000000000000", the parts are deviceCode "ST01|G2",
                        // terminalID "oAbc", nickname "Tom" and stationId "ST01". A nickname that
                        // contains '~' or '|' shifts or truncates these fields.
                        var paramData = reqReserved.Split('~');
                        var terminalID = paramData[1];
                        var nickname = paramData[2].Split('|')[0];
                        var deviceCode = paramData[0];
                        var stationId = deviceCode.Split('|')[0];
                        var queryId = response["queryId"];
                        var out_trade_no = response["orderId"];
                        // Parses the 14 digits of the yyyyMMddHHmmss transaction time as one
                        // Int64. The result is not an epoch value.
                        var timeEnd = Int64.Parse(response["txnTime"]);
                        var payMerI = response["merId"].ToString();

                        PayLogic paylogic = new PayLogic();
                        //创建线上订单 
                        if (paylogic.CreateRedisOrderFuwushang(payMerI, terminalID, settleAccAmt, nickname, deviceCode, stationId, queryId, out_trade_no, timeEnd, EnumPaymentType.银商云闪付, "APP", null, stationType, null))
                        {
                            // This exact XML body is returned only after PayLogic reports that the
                            // order was created.
                            string result1 = @"<xml><return_code><![CDATA[SUCCESS]]></return_code></xml>";
                            return result1;
                        }
                    }


                    return "";
                }
                catch (Exception ex)
                {
                    // Catches any failure here, including a missing key in response
                    // (KeyNotFoundException), a reqReserved with fewer than three '~' parts
                    // (IndexOutOfRangeException) and parse errors. It logs the failure and returns
                    // an empty reply.
                    LogEvent.WebAPILoger.Error("云闪付回调参数异常！！！", ex);
                    return "";
                }
            }
            return "";
        }



       
        /// <summary>
        /// Requests an app payment for totalfee fen and returns the gateway's fields, tn included,
        /// when the reply validates and respCode is "00". On any other outcome the returned object
        /// has all fields unset, so callers must check tn.
        /// </summary>
        public unionPayParam UnionPay(int totalfee, string devicecode, string usertoken, string nickname)
        {
            RedisHelper redis = new RedisHelper(15);
            // GetStation must find the device. A null station makes the CompanyID access throw
            // before any request is built.
            LCO_Station station = WechatUtility.GetStation(devicecode);
            var companyID = station.CompanyID;

            UnionMCH mch = redis.HashGet<UnionMCH>("UnionMCH", companyID);
            unionPayParam param = new unionPayParam();
            string openid = WechatUtility.GetOpenIDByUserToken(usertoken);
            string smsCode = "";

            //构造请求参数
            Dictionary<String, String> contentData = new Dictionary<String, String>();
            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["txnType"] = "01";
            contentData["txnSubType"] = "01";
            contentData["bizType"] = "000201";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;           //签名方法
            contentData["channelType"] = "08";

            //后台通知地址，后台通知参数详见open.unionpay.com帮助中心 “ 商户对接交易类接口说明”， “后台通知check_sign失败的原因查找”
            //否则容易出现后台通知收不到或者报错“erro_code:3014 msg:验签失败。” 
            contentData["accessType"] = "0";                                    //接入类型，商户接入填0 ，不需修改（0：直连商户， 1： 收单机构 2：平台商户）
            contentData["backUrl"] = Union.SDKConfig.BackUrl;

            //交易币种（境内商户一般是156 人民币）   *必填
            contentData["currencyCode"] = "156";

            //商户代码       *必填
            contentData["merId"] = "000000000000000";

            //商户订单号，8-40位数字字母，不能含“-”或“_” 可以自行定制规则     *必填
            contentData["orderId"] = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "UMS000000000000";

            //订单发送时间，格式为YYYYMMDDhhmmss，取北京时间
            contentData["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");

            //交易金额，单位分             *必填
            contentData["txnAmt"] = totalfee.ToString();

            //请求方保留域：设备编码~用户openid~昵称

            contentData["reqReserved"] = devicecode + '~' + openid + '~' + nickname + '|' + "UMS000000000000";

            // Sign returns nothing and works on contentData in place. Every field must be set
            // before this line, because a later change would no longer match the signature.
            AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string url = SDKConfig.AppRequestUrl;

            // An empty dictionary is treated below as a failed HTTP exchange. Otherwise fields are
            // read only after Validate succeeds.
            Dictionary<String, String> rspData = AcpService.Post(contentData, url, System.Text.Encoding.UTF8);
            DemoUtil.GetPrintResult(url, contentData, rspData);
            if (rspData.Count != 0)
            {
                if (AcpService.Validate(rspData, System.Text.Encoding.UTF8))
                {
                    Log.Info("商户端验证返回报文签名成功。");
                    String respCode = rspData["respCode"];
                    if ("00" == respCode)
                    {
                        //成功
                        Log.Info("成功接收tn：" + rspData["tn"]);
                        // Each indexer below throws KeyNotFoundException if the validated reply
                        // lacks that key. Nothing in this method catches it.
                        param.tn = rspData["tn"];
                        smsCode = rspData["tn"];


                        param.bizType = rspData["bizType"];
                        param.accessType = rspData["accessType"];
                        param.encoding = rspData["encoding"];
                        param.merId = rspData["merId"];
                        param.orderId = rspData["orderId"];
                        param.reqReserved = rspData["reqReserved"];
                        param.respCode = rspData["respCode"];
                        param.signMethod = rspData["signMethod"];
                        param.signPubKeyCert = rspData["signPubKeyCert"];
                        param.txnSubType = rspData["txnSubType"];
                        param.txnTime = rspData["txnTime"];
                        param.txnType = rspData["txnType"];
                        param.version = rspData["version"];
                    }
                    else
                    {
                        //其他应答码做以失败处理
                        Log.Info("失败：" + rspData["respMsg"] + "。");
                    }
                }
                else
                {
                    Log.Info("商户端验证返回报文签名失败。");
                }
            }
            else
            {
                //未返回正确的http状态
                Log.Error("请求失败");
            }

            return param;
        }

        /// <summary>
        /// Builds an 18-character id: 12 digits of yyMMddHHmmss, then 6 hex characters from 3
        /// random bytes. The bytes 0x1A, 0x2B, 0x3C become "1A-2B-3C" and then "1A2B3C", so the id
        /// is letters and digits only. Two ids made in the same second match with a chance of 1 in
        /// 16,777,216.
        /// </summary>
        private string GenerateOrderID()
        {
            var rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            var random = new byte[3];
            rng.GetBytes(random);
            var millisecond = BitConverter.ToString(random).Replace("-", "");
            string m_out_trade_no = string.Format("{0}{1}",
           (DateTime.Now.ToString("yyMMddHHmmss")),
           millisecond);
            return m_out_trade_no;
        }


        /// <summary>
        /// 撤销交易
        /// </summary>
        /// <returns></returns>
        public void cancel(UnionRefund para)
        {
            Dictionary<String, String> contentData = new Dictionary<String, String>();
            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["txnType"] = "31";
            contentData["txnSubType"] = "00";
            contentData["bizType"] = "000201";
            contentData["accessType"] = "0";
            contentData["channelType"] = "07";
            contentData["backUrl"] = Union.SDKConfig.BackUrl;
            // The derived id is the original orderId plus "1". For original "ABC" it is "ABC1".
            // specialCancel and specialRefund use the same suffix rule.
            contentData["orderId"] = para.orderId + "1";  //撤销交易上送的支付订单交易的订单号
            contentData["merId"] = para.merId;             //商户上送的支付订单交易的商户号                   
            contentData["origQryId"] = para.origQryId;     //原支付交易返回的queryId，可以从查询接口或者通知接口中取到   
            // The cancel's own send time is now. Only the original transaction is identified
            // through origQryId.
            contentData["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            contentData["txnAmt"] = para.txnAmt;              //笔单金额，处理全額撤銷，此處金額需與待撤銷交易的原始金額一致，否則會到導致撤銷失敗

            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string backUrl = Union.SDKConfig.BackTransUrl;

            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, backUrl, System.Text.Encoding.UTF8);

            Union.DemoUtil.GetPrintResult(backUrl, contentData, resultData);


            // A reply of "00" only means the request was accepted. The final state comes later
            // through the background notification to backUrl.
            if (resultData.Count != 0)
            {
                if (Union.AcpService.Validate(resultData, System.Text.Encoding.UTF8))
                {
                    Log.Info("商户端验证返回报文签名成功。<br>\n");
                    String respCode = resultData["respCode"];
                    if ("00" == respCode)
                    {
                        //成功
                        //交易已受理，等待接收后台通知更新订单状态  
                        Log.Info("撤销受理成功。<br>\n");
                    }
                    else if ("03" == respCode ||
                             "04" == respCode ||
                             "05" == respCode)
                    {
                        //请发起[查询交易]来获取正确的交易状态
                        Log.Error("处理超时，请稍后查询。<br>\n");
                    }
                    else
                    {
                        //其他应答码做以失败处理
                        Log.Error("失败：" + resultData["respMsg"] + "。<br>\n");


                    }
                }
                else
                {
                    Log.Error("商户端验证返回报文签名失败。<br>\n");
                }
            }
            else
            {
                //未返回正确的http状态
                Log.Error("请求失败<br>\n");
            }
        }



        /// <summary>
        /// 退货交易
        /// </summary>
        /// <returns></returns>
        public string refund(UnionRefund para)
        {
            Dictionary<String, String> contentData = new Dictionary<String, String>();

            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["txnType"] = "04";
            contentData["txnSubType"] = "00";
            contentData["bizType"] = "000201";
            contentData["accessType"] = "0";
            contentData["channelType"] = "07";
            contentData["backUrl"] = Union.SDKConfig.BackUrl;

            // The "2" suffix keeps a refund's orderId different from the "1" that cancel appends
            // to the same original id.
            contentData["orderId"] = para.orderId + "2"; //用原始订单的orderId +2
            contentData["merId"] = para.merId;
            contentData["origQryId"] = para.origQryId;
            contentData["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            contentData["txnAmt"] = para.txnAmt;

            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string backUrl = Union.SDKConfig.BackTransUrl;

            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, backUrl, System.Text.Encoding.UTF8);
            return LitJson.JsonMapper.ToJson(resultData);
        }




        /// <summary>
        /// 交易状态查询接口
        /// </summary>
        /// <returns></returns>
        public bool query(string orderId, string merId, string txnTime)
        {
            bool payResult = false;

            Dictionary<String, String> contentData = new Dictionary<String, String>();

            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            // Unlike wapQuery and GetPaymentType, this query sends the signing certificate id
            // explicitly.
            contentData["certId"] = CertUtil.GetSignCertId();
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["txnType"] = "00";
            contentData["txnSubType"] = "00";
            contentData["bizType"] = "000000";
            contentData["accessType"] = "0";
            contentData["channelType"] = "07";
            contentData["orderId"] = orderId;
            contentData["merId"] = merId;
            // The gateway finds the original transaction by orderId and txnTime together. txnTime
            // must be the original send time, not the time of the query.
            contentData["txnTime"] = txnTime;

            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string url = Union.SDKConfig.SingleQueryUrl;


            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, url, System.Text.Encoding.UTF8);

            // This query logs the printed exchange at Info level. wapQuery discards the same text.
            Log.Info(Union.DemoUtil.GetPrintResult(url, contentData, resultData));

            if (resultData.Count != 0)
            {
                // A reply that fails validation has no else branch here, so the method returns
                // false without logging anything.
                if (Union.AcpService.Validate(resultData, System.Text.Encoding.UTF8))
                {
                    Log.Info("商户端验证返回报文签名成功。<br>\n");
                    String respCode = resultData["respCode"];
                    if ("00" == respCode)
                    {
                        //查询成功，按原交易应答码判断交易状态
                        String origRespCode = resultData["origRespCode"];
                        if ("00" == origRespCode)
                        {
                            //交易成功，更新商户订单状态
                            Log.Info("交易成功。<br>\n");
                            payResult = true;

                        }
                        else if ("03" == origRespCode ||
                                 "04" == origRespCode ||
                                 "05" == origRespCode)
                        {
                            //需再次发起交易状态查询交易
                            Log.Info("稍后查询。<br>\n");


                        }
                        else
                        {
                            //其他应答码为失败请排查原因
                            Log.Error("交易失败：" + resultData["origRespMsg"] + "。<br>\n");
                        }



                    }
                    else if ("03" == respCode ||
                             "04" == respCode ||
                             "05" == respCode)
                    {
                        //请发起[查询交易]来获取正确的交易状态
                        Log.Error("处理超时，请稍后查询。<br>\n");


                    }
                    else
                    {
                        Log.Error("查询操作失败：" + resultData["respMsg"] + "。<br>\n");
                    }



                }

            }
            else
            {
                //未返回正确的http状态
                Log.Error("请求失败\n");
            }

            return payResult;
        }


        /// <summary>
        /// Requests a payment with txnType "02" that includes frontUrl, gets its orderId from
        /// GenerateOrderID and carries reqReserved without the '|' suffix. Otherwise it follows
        /// UnionPay: on "00" it returns the gateway's fields, and on failure it returns an empty
        /// object.
        /// </summary>
        public unionPayParam specialPay(int fee, string deviceCode, string userToken, string nickname)
        {
            unionPayParam param = new unionPayParam();
            string openid = WechatUtility.GetOpenIDByUserToken(userToken);
            Dictionary<String, String> contentData = new Dictionary<String, String>();


            //分账信息域位字符串类型的JSON数组。先分后退，即先对订单做分账后（可以是自动分账也可以人工调分账接口做分账）才能退货（退货分账也应遵守同样的规则）
            // 接受分账的所有分账商不应超过7；每笔接受消息的金额不应超过该笔原始交易的交易金额；接受分账方的会员或商户号必须入网开通分账权限
            accSplitData split = new accSplitData();
            split.accSplitType = "1";    //    分账类型2， 余额分账平台优惠补贴1
            List<AccSplitMchtsItem> list = new List<AccSplitMchtsItem>();
            AccSplitMchtsItem item = new AccSplitMchtsItem();


            item.accSplitAmt = "2000";
            item.accSplitMerId = "000000000000000";
            list.Add(item);


            split.accSplitMchts = list;//  接收分账分给谁


            LCO_Station station = WechatUtility.GetStation(deviceCode);

            string smsCode = "";

            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["txnType"] = "02";
            contentData["txnSubType"] = "01";
            contentData["bizType"] = "000201";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["channelType"] = "08";
            contentData["accessType"] = "0";
            contentData["frontUrl"] = Union.SDKConfig.FrontUrl;
            contentData["backUrl"] = Union.SDKConfig.BackUrl;
            contentData["currencyCode"] = "156";
            contentData["merId"] = "000000000000000";
            contentData["orderId"] = GenerateOrderID();
            contentData["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            contentData["txnAmt"] = fee.ToString();
            // Without the '|' suffix, UnionPayNotify's Split('|')[0] returns the whole nickname,
            // so the notify handler can parse both layouts.
            contentData["reqReserved"] = deviceCode + '~' + openid + '~' + nickname;

            /**对请求参数进行签名并发送http post请求，接收同步应答报文**/
            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string url = Union.SDKConfig.AppRequestUrl;
            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, url, System.Text.Encoding.UTF8);
            // The printed exchange is logged at Error level, so it shows up even when only errors
            // are recorded.
            Log.Error(Union.DemoUtil.GetPrintResult(url, contentData, resultData));

            if (resultData.Count != 0)
            {
                if (Union.AcpService.Validate(resultData, System.Text.Encoding.UTF8))
                {
                    Log.Info("商户端验证返回报文签名成功。");
                    String respCode = resultData["respCode"];
                    if ("00" == respCode)
                    {
                        //成功
                        Log.Info("成功接收tn：" + resultData["tn"]);
                        smsCode = resultData["tn"];

                        param.bizType = resultData["bizType"];
                        param.accessType = resultData["accessType"];
                        param.encoding = resultData["encoding"];
                        param.merId = resultData["merId"];
                        param.orderId = resultData["orderId"];
                        param.reqReserved = resultData["reqReserved"];
                        param.respCode = resultData["respCode"];
                        param.signMethod = resultData["signMethod"];
                        param.signPubKeyCert = resultData["signPubKeyCert"];
                        param.txnSubType = resultData["txnSubType"];
                        param.txnTime = resultData["txnTime"];
                        param.txnType = resultData["txnType"];
                        param.version = resultData["version"];
                        param.tn = resultData["tn"];
                    }
                    else
                    {
                        //其他应答码做以失败处理
                        Log.Error("失败：" + resultData["respMsg"]);
                    }
                }
                else
                {
                    Log.Error("商户端验证返回报文签名失败。");
                }
            }
            else
            {
                //未返回正确的http状态
                Log.Error("请求失败");
            }
            return param;
        }


        /// <summary>
        /// Same as cancel except for txnType "32". It uses the same "+1" orderId rule and a send
        /// time of now.
        /// </summary>
        public void specialCancel(UnionRefund para)
        {
            Dictionary<String, String> contentData = new Dictionary<String, String>();
            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["txnType"] = "32";
            contentData["txnSubType"] = "00";
            contentData["bizType"] = "000201";
            contentData["accessType"] = "0";
            contentData["channelType"] = "07";
            contentData["backUrl"] = Union.SDKConfig.BackUrl;
            contentData["orderId"] = para.orderId + "1";  //撤销交易上送的支付订单交易的订单号
            contentData["merId"] = para.merId;             //商户上送的支付订单交易的商户号                   
            contentData["origQryId"] = para.origQryId;     //原支付交易返回的queryId，可以从查询接口或者通知接口中取到   
            contentData["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            contentData["txnAmt"] = para.txnAmt;              //笔单金额，处理全額撤銷，此處金額需與待撤銷交易的原始金額一致，否則會到導致撤銷失敗

            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string backUrl = Union.SDKConfig.BackTransUrl;

            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, backUrl, System.Text.Encoding.UTF8);

            Union.DemoUtil.GetPrintResult(backUrl, contentData, resultData);


            if (resultData.Count != 0)
            {
                if (Union.AcpService.Validate(resultData, System.Text.Encoding.UTF8))
                {
                    Log.Info("商户端验证返回报文签名成功。<br>\n");
                    String respCode = resultData["respCode"];
                    if ("00" == respCode)
                    {
                        //成功
                        //交易已受理，等待接收后台通知更新订单状态  
                        Log.Info("受理成功。<br>\n");
                    }
                    else if ("03" == respCode ||
                             "04" == respCode ||
                             "05" == respCode)
                    {
                        //请发起[查询交易]来获取正确的交易状态
                        Log.Error("处理超时，请稍后查询。<br>\n");
                    }
                    else
                    {
                        //其他应答码做以失败处理
                        Log.Error("失败：" + resultData["respMsg"] + "。<br>\n");


                    }
                }
                else
                {
                    Log.Error("商户端验证返回报文签名失败。<br>\n");
                }
            }
            else
            {
                //未返回正确的http状态
                Log.Error("请求失败<br>\n");
            }
        }

        /// <summary>
        /// 退货交易
        /// </summary>
        /// <returns></returns>
        public void specialRefund(UnionRefund para)
        {
            Dictionary<String, String> contentData = new Dictionary<String, String>();

            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["txnType"] = "03";
            contentData["txnSubType"] = "00";
            contentData["bizType"] = "000201";
            contentData["accessType"] = "0";
            contentData["channelType"] = "07";
            contentData["backUrl"] = Union.SDKConfig.BackUrl;

            contentData["orderId"] = para.orderId + "1"; //用原始订单的orderId +1
            contentData["merId"] = para.merId;
            contentData["origQryId"] = para.origQryId;
            contentData["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            contentData["txnAmt"] = para.txnAmt;

            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string backUrl = Union.SDKConfig.BackTransUrl;

            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, backUrl, System.Text.Encoding.UTF8);

            Union.DemoUtil.GetPrintResult(backUrl, contentData, resultData);

            if (resultData.Count != 0)
            {
                if (Union.AcpService.Validate(resultData, System.Text.Encoding.UTF8))
                {
                    Log.Info("商户端验证返回报文签名成功。<br>\n");
                    String respCode = resultData["respCode"];
                    if ("00" == respCode)
                    {
                        //退货受理成功
                        //交易已受理，等待接收后台通知更新订单状态    
                        Log.Info("受理成功。<br>\n");

                    }
                    else if ("03" == respCode ||
                             "04" == respCode ||
                             "05" == respCode)
                    {
                        //请发起[查询交易]来获取正确的交易状态
                        Log.Error("处理超时，请稍后查询。<br>\n");

                    }
                    else
                    {
                        //其他应答码做以失败处理
                        Log.Error("失败：" + resultData["respMsg"] + "。<br>\n");


                    }
                }
                else
                {
                    Log.Error("商户端验证返回报文签名失败。<br>\n");
                }
            }
            else
            {
                //未返回正确的http状态
                Log.Error("请求失败<br>\n");
            }
        }

        /// <summary>
        /// Downloads the reconciliation file for one merchant and settleDate. It saves the file
        /// under a fixed folder and then unpacks and parses it through analyzeFile. Every outcome
        /// is only logged.
        /// </summary>
        public void dowmloadBill(string merId,
                                     string txnTime,
                                     string settleDate)
        {
            Dictionary<String, String> contentData = new Dictionary<String, String>();

            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["txnType"] = "76";
            contentData["txnSubType"] = "01";
            contentData["bizType"] = "000000";
            contentData["accessType"] = "0";
            contentData["channelType"] = "07";
            contentData["fileType"] = "00";
            contentData["merId"] = merId;
            contentData["txnTime"] = txnTime;
            contentData["settleDate"] = settleDate;

            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string url = Union.SDKConfig.FileTransUrl;

            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, url, System.Text.Encoding.UTF8);



            Log.Error(Union.DemoUtil.GetPrintResult(url, contentData, resultData));

            if (resultData.Count == 0)
            {
                //未返回正确的http状态
                Log.Error("请求失败<br>\n");

            }
            else
            {
                if (!Union.AcpService.Validate(resultData, System.Text.Encoding.UTF8))
                {
                    Log.Error("商户端验证返回报文签名失败。<br>\n");
                }
                else
                {
                    Log.Error("商户端验证返回报文签名成功。<br>\n");

                    String respCode = resultData["respCode"];
                    // "98" is checked before the general non-"00" branch so that a missing file
                    // gets its own log message.
                    if ("98" == respCode)
                    {
                        Log.Error("文件不存在。<br>\n");
                    }
                    else if ("00" != respCode)
                    {
                        Log.Error("失败：respcode=" + respCode + "。<br>\n");
                    }
                    else
                    {
                        //成功获取文件
                        Log.Error("返回成功。<br>\n");

                        // The indexer throws if the reply lacks "fileContent", even though the
                        // check below also covers an empty value.
                        String fileContent = resultData["fileContent"];

                        if (String.IsNullOrEmpty(fileContent))
                        {
                            Log.Error("fileContent为空，正常不会出现，请确定是否调错接口？<br>\n");
                        }
                        else
                        {
                            //解压文件内容
                            byte[] bytefileContentRAW = Convert.FromBase64String(fileContent);
                            byte[] bytefileContent = SecurityUtil.Inflater(bytefileContentRAW);



                            String filePath = "D:/file/";  //文件存储路径


                            //落地对账文件。内部会对文件名会处理掉路径遍历字符，以免对其他目录的文件造成覆盖。
                            if (AcpService.DeCodeFileContent(resultData, filePath))
                                Log.Error("文件成功保存到" + filePath + "目录下。<br>\n");
                            else
                                Log.Error("文件保存失败，请看下日志文件中的报错信息。<br>\n");

                            // Runs whether or not the save succeeded. If the file was not written,
                            // File.OpenRead in analyzeFile throws, and nothing here catches it.
                            analyzeFile(filePath, resultData["fileName"]);
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Extracts every entry of the downloaded zip into filePath. It then scans every file in
        /// that folder and parses only names that start with "INN" and have "ZM_" or "ZME_" at
        /// position 11. Matching rows are logged as an HTML table.
        /// </summary>
        private void analyzeFile(string filePath, string fileName)
        {
            ZipInputStream s = new ZipInputStream(File.OpenRead(filePath + "\\" + fileName));
            ZipEntry entry = null;

            while ((entry = s.GetNextEntry()) != null)
            {

                // For a path ending in a separator, GetDirectoryName returns the folder itself, so
                // CreateDirectory makes sure filePath exists before any entry is written.
                string directoryName = Path.GetDirectoryName(filePath);
                // Directory entries have an empty file name and are skipped. File entries are
                // written to filePath plus the entry's full name.
                fileName = Path.GetFileName(entry.Name);
                //生成目录
                Directory.CreateDirectory(directoryName);
                if (fileName != String.Empty)
                {
                    //创建文件
                    FileStream streamWriter = File.Create(filePath + entry.Name);
                    int size = 2048;
                    byte[] data = new byte[2048];

                    while (true)
                    {
                        // Copies in chunks of up to 2048 bytes until Read returns 0 at the end of
                        // the current entry.
                        size = s.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            streamWriter.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }

                    streamWriter.Close();
                }
            }

            s.Close();
            // Lists every file in the folder, including the zip itself and files left from earlier
            // downloads, so older files are parsed again each time.
            string[] filePathList = Directory.GetFiles(filePath);
            foreach (var file in filePathList)
            {
                // Strips the folder prefix. This works because Directory.GetFiles returns paths
                // that begin with the filePath string as given.
                fileName = file.Substring(filePath.Length);
                List<Dictionary<int, string>> deCodeFileContentTion = null;
                // For a name made of "INN", any 8 characters and then "ZM_", the first branch
                // applies. "ZME_" does not match here because index 13 is 'E' rather than '_'. A
                // name shorter than 3 characters makes Substring(0, 3) throw. So does an "INN"
                // name too short for the check at index 11.
                if (fileName.Substring(0, 3) == "INN" && fileName.Substring(11, 3) == "ZM_")
                {
                    deCodeFileContentTion = parseZMFile(file);
                }
                else if (fileName.Substring(0, 3) == "INN" && fileName.Substring(11, 4) == "ZME_")
                {
                    deCodeFileContentTion = parseZMEFile(file);
                }




                // Files that matched neither pattern stay null and are skipped.
                if (deCodeFileContentTion != null)
                {
                    Log.Info(fileName + "部分参数读取（读取方式请参考Form_7_2_FileTransfer的代码）:<br>\n");

                    Log.Info("<table border='1'>\n");

                    Log.Info(
                        "<tr><th>txnType</th><th>orderId</th><th>txnTime（MMDDhhmmss）</th></tr>");

                    foreach (Dictionary<int, string> item in deCodeFileContentTion)
                    {
                        Log.Info("<tr>\n");

                        // Keys are the 1-based field numbers assigned by parseFile. Fields 20, 12
                        // and 5 exist in both layouts, because ZM rows have 42 fields and ZME rows
                        // have 22.
                        Log.Info("<td>" + item[20] + "</td>\n");//交易类型 (txnType)
                        Log.Info("<td>" + item[12] + "</td>\n");//商户订单号 (orderId)
                        Log.Info("<td>" + item[5] + "</td>\n");//交易传输时间(txnTime)

                        Log.Info("</tr>\n");
                    }

                    Log.Info("</table>\n");
                }
            }
        }
        /// <summary>
        /// 42 fixed widths, in field order. Each width is a count of GBK bytes.
        /// </summary>
        private List<Dictionary<int, string>> parseZMFile(string filePath)
        {

            //每个域由分隔符固定方式分割, 按照规范读取定长字段.字段的描述信息按照编号一一对应,具体含义参考"附录-前台返回商户的交易对账单格式（UTF-8编码）"
            int[] fieldLengthAry = { 3, 11, 11, 6, 10, 19, 12, 4, 2, 21, 2, 32, 2, 6, 10, 13, 13, 4, 15, 2, 2, 6, 2, 4, 32, 1, 21, 15, 1, 15, 32, 13, 13, 8, 32, 13, 13, 12, 2, 1, 32, 98 };
            return parseFile(filePath, fieldLengthAry);
        }

        /// <summary>
        /// 22 fixed widths for the second layout, counted in GBK bytes the same way.
        /// </summary>
        private List<Dictionary<int, string>> parseZMEFile(string filePath)
        {
            //每个域由分隔符固定方式分割, 按照规范读取定长字段.字段的描述信息按照编号一一对应,具体含义参考"附录-扣款成功交易对账单（UTF-8 编码）"
            int[] fieldLengthAry = { 3, 11, 11, 6, 10, 19, 12, 4, 2, 2, 6, 10, 4, 12, 13, 13, 15, 15, 1, 12, 2, 135 };
            return parseFile(filePath, fieldLengthAry);
        }

        /// <summary>
        /// Splits each line of a GBK file into fixed-width fields and keys each row by 1-based
        /// field number. Returns null when the file does not exist, and analyzeFile treats that as
        /// "skip".
        /// </summary>
        private List<Dictionary<int, string>> parseFile(string filePath, int[] lengthArray)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            List<Dictionary<int, string>> deCodeFileContentTion = new List<Dictionary<int, string>>();
            // The stream is disposed when the StreamReader's using block ends, because disposing a
            // StreamReader closes its underlying stream.
            FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            {
                using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.GetEncoding("GBK")))
                {
                    String line = "";
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Widths are byte counts, so the decoded line is encoded back to GBK
                        // bytes. Each Chinese character then takes 2 bytes, as it did in the file.
                        byte[] lineByteAry = System.Text.Encoding.GetEncoding("GBK").GetBytes(line);
                        Dictionary<int, string> oneRowDictionary = new Dictionary<int, string>();

                        int beginIndex = 0;//开始截取位置
                        int endIndex = 0;
                        for (int indexOfItem = 0; indexOfItem < lengthArray.Length; indexOfItem++)
                        {
                            var length = lengthArray[indexOfItem];
                            endIndex = beginIndex + length;

                            byte[] tempByteAry = new byte[length];
                            // Array.Copy throws ArgumentException when a line is shorter than the
                            // layout needs. A ZM row needs the sum of its 42 widths plus 41
                            // separator bytes.
                            Array.Copy(lineByteAry, beginIndex, tempByteAry, 0, length);
                            string itemStr = System.Text.Encoding.GetEncoding("GBK").GetString(tempByteAry);

                            // Skips one separator byte after each field. With widths {3, 11},
                            // field 1 is bytes 0–2, byte 3 is skipped and field 2 is bytes 4–14.
                            beginIndex = endIndex + 1;
                            oneRowDictionary.Add(indexOfItem + 1, itemStr);
                        }


                        deCodeFileContentTion.Add(oneRowDictionary);
                    }
                }
            }
            return deCodeFileContentTion;
        }

        /// <summary>
        /// Makes no server-side gateway call. It signs the payment fields and returns an HTML page
        /// whose form posts them automatically from the user's browser to FrontTransUrl.
        /// </summary>
        public HttpResponseMessage wapPay(int fee, string deviceCode, string userToken, string nickname)
        {
            unionPayParam param = new unionPayParam();
            string openid = WechatUtility.GetOpenIDByUserToken(userToken);
            Dictionary<String, String> contentData = new Dictionary<String, String>();


            //分账信息域位字符串类型的JSON数组。先分后退，即先对订单做分账后（可以是自动分账也可以人工调分账接口做分账）才能退货（退货分账也应遵守同样的规则）
            // 接受分账的所有分账商不应超过7；每笔接受消息的金额不应超过该笔原始交易的交易金额；接受分账方的会员或商户号必须入网开通分账权限
            accSplitData split = new accSplitData();
            split.accSplitType = "1";    //    分账类型2， 余额分账平台优惠补贴1
            List<AccSplitMchtsItem> list = new List<AccSplitMchtsItem>();
            AccSplitMchtsItem item = new AccSplitMchtsItem();


            item.accSplitAmt = "2000";
            item.accSplitMerId = "000000000000000";
            list.Add(item);


            split.accSplitMchts = list;//  接收分账分给谁


            LCO_Station station = WechatUtility.GetStation(deviceCode);

            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["txnType"] = "02";
            contentData["txnSubType"] = "01";
            contentData["bizType"] = "000201";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["channelType"] = "08";
            contentData["accessType"] = "0";
            contentData["frontUrl"] = Union.SDKConfig.FrontUrl;
            contentData["backUrl"] = Union.SDKConfig.BackUrl;
            contentData["currencyCode"] = "156";
            //订单超时时间。
            //超过此时间后，除网银交易外，其他交易银联系统会拒绝受理，提示超时。
            contentData["payTimeout"] = DateTime.Now.AddMinutes(15).ToString("yyyyMMddHHmmss");
            contentData["merId"] = "000000000000000";
            contentData["orderId"] = GenerateOrderID();
            contentData["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            contentData["txnAmt"] = fee.ToString();
            contentData["reqReserved"] = deviceCode + '~' + openid + '~' + nickname;

            /**对请求参数进行签名并生成自动提交的表单**/
            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);
            // The HTML form carries the signed fields, so nothing may change contentData after
            // Sign.
            string html = Union.AcpService.CreateAutoFormHtml(Union.SDKConfig.FrontTransUrl,
                contentData, System.Text.Encoding.UTF8);

            HttpResponseMessage arg = new HttpResponseMessage();
            arg.Content = new StringContent(html, System.Text.Encoding.UTF8);
            arg.Content.Headers.ContentType = new MediaTypeHeaderValue("text/html");
            return arg;
        }
        /// <summary>
        /// 撤销交易
        /// </summary>
        /// <returns></returns>
        public HttpResponseMessage wapcancel(UnionRefund para)
        {
            Dictionary<String, String> contentData = new Dictionary<String, String>();
            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["txnType"] = "32";
            contentData["txnSubType"] = "00";
            contentData["bizType"] = "000201";
            contentData["accessType"] = "0";
            contentData["channelType"] = "07";
            contentData["backUrl"] = Union.SDKConfig.BackUrl;
            contentData["orderId"] = para.orderId;  //撤销交易上送的支付订单交易的订单号
            contentData["merId"] = para.merId;
            //商户上送的支付订单交易的商户号                   
            contentData["origQryId"] = para.origQryId;
            //原支付交易返回的queryId，可以从查询接口或者通知接口中取到   
            contentData["txnTime"] = para.txnTime;
            contentData["txnAmt"] = para.txnAmt;
            //笔单金额，处理全額撤銷，此處金額需與待撤銷交易的原始金額一致，否則會到導致撤銷失敗
            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string backUrl = Union.SDKConfig.BackTransUrl;

            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, backUrl, System.Text.Encoding.UTF8);
            string html = Union.DemoUtil.GetPrintResult(backUrl, contentData, resultData);
            HttpResponseMessage arg = new HttpResponseMessage();
            arg.Content = new StringContent(html, System.Text.Encoding.UTF8);
            arg.Content.Headers.ContentType = new MediaTypeHeaderValue("text/html");
            if (resultData.Count != 0)
            {
                if (Union.AcpService.Validate(resultData, System.Text.Encoding.UTF8))
                {
                    String respCode = resultData["respCode"];
                    if ("00" == respCode)
                    {
                        //成功
                        //交易已受理，等待接收后台通知更新订单状态  

                    }
                    else if ("03" == respCode ||
                             "04" == respCode ||
                             "05" == respCode)
                    {
                        //请发起[查询交易]来获取正确的交易状态
                    }
                    else
                    {
                        //其他应答码做以失败处理
                    }
                }
            }
            return arg;
        }



        /// <summary>
        /// 退货交易
        /// </summary>
        /// <returns></returns>
        public string wapRefund(UnionRefund para)
        {
            Dictionary<String, String> contentData = new Dictionary<String, String>();
            accSplitData split = new accSplitData();
            split.accSplitType = "1";    //    分账类型2， 余额分账平台优惠补贴1
            List<AccSplitMchtsItem> list = new List<AccSplitMchtsItem>();
            AccSplitMchtsItem item = new AccSplitMchtsItem();
            item.accSplitAmt = "2000";
            item.accSplitMerId = "000000000000000";
            list.Add(item);
            split.accSplitMchts = list;//  接收分账分给谁
            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["txnType"] = "03";
            contentData["txnSubType"] = "00";
            contentData["bizType"] = "000201";
            contentData["accessType"] = "0";
            contentData["channelType"] = "07";
            contentData["backUrl"] = Union.SDKConfig.BackUrl;
            contentData["orderId"] = GenerateOrderID();
            contentData["merId"] = para.merId;
            contentData["origQryId"] = para.origQryId;
            contentData["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            contentData["txnAmt"] = para.txnAmt;
            contentData["reqReserved"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("任意格式的信息都可以"));

            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string backUrl = Union.SDKConfig.BackTransUrl;

            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, backUrl, System.Text.Encoding.UTF8);
            return LitJson.JsonMapper.ToJson(resultData);
        }

        /// <summary>
        /// Reads the completion flag once and deletes it when it equals "success". A second call
        /// for the same key returns false. The key must be the one UnionPayNotify wrote, which is
        /// the second '~' segment of reqReserved.
        /// </summary>
        public bool payFinish(string phone)
        {
            bool result = false;
            RedisHelper redis = new RedisHelper(15);
            var str = redis.HashGetString("UnionPayData", phone);
            if (str == "success")
            {
                result = true;
                redis.HashDelete("UnionPayData", phone);
            }

            return result;

        }
        /// <summary>
        /// 交易状态查询接口
        /// </summary>
        /// <returns></returns>
        public bool wapQuery(string orderId, string merId, string txnTime)
        {
            bool payResult = false;

            Dictionary<String, String> contentData = new Dictionary<String, String>();

            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["txnType"] = "00";
            contentData["txnSubType"] = "00";
            contentData["bizType"] = "000000";
            contentData["accessType"] = "0";
            contentData["channelType"] = "07";
            contentData["orderId"] = orderId;
            contentData["merId"] = merId;
            contentData["txnTime"] = txnTime;

            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string url = Union.SDKConfig.SingleQueryUrl;


            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, url, System.Text.Encoding.UTF8);

            Union.DemoUtil.GetPrintResult(url, contentData, resultData);

            if (resultData.Count != 0)
            {
                if (Union.AcpService.Validate(resultData, System.Text.Encoding.UTF8))
                {
                    String respCode = resultData["respCode"];
                    if ("00" == respCode)
                    {
                        //查询成功，按原交易应答码判断交易状态
                        String origRespCode = resultData["origRespCode"];
                        if ("00" == origRespCode)
                        {
                            //交易成功
                            payResult = true;

                        }
                    }

                }

            }
            return payResult;
        }

        /// <summary>
        /// 获取后台token
        /// </summary>
        public void SaveBackendToken()
        {
            string url = "https://open.95516.com/open/access/1.0/backendToken";

            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("appId", "YOUR_APP_ID");
            param.Add("nonceStr", new PayLogic().GenerateNonceStr());
            param.Add("timestamp", new PayLogic().GenerateTimeStamp());
            param.Add("secret", "YOUR_APP_SECRET");

            // The signature is computed while "secret" is still in the map, so the secret is
            // covered by the signature. It is removed on the next line, so it is never sent.
            param.Add("signature", SignUtil.getSign(param));

            param.Remove("secret");
            string s = JsonConvert.SerializeObject(param);
            string response = HttpService.Post(s, url, false, 6);

            var backendTokenResult = WechatUtility.FromJSON<backendTokenResult>(response);
            // Stamps the time of receipt. If the reply has no "params" object, @params is null and
            // this line throws before anything is cached.
            backendTokenResult.@params.time = DateTime.Now;
            redis.HashSet<backToken>("Access_token", "backendToken", backendTokenResult.@params);
        }

        /// <summary>
        /// 加入使用免密支付
        /// </summary>
        /// <returns></returns>
        public bool JoinNoPassword(string accessToken)
        {
            string backendToken = redis.HashGet<backToken>("Access_token", "backendToken").backendToken;
            bool flag = false;

            string url = "https://open.95516.com/open/access/1.0/contract.apply";
            WxPayData payData = new WxPayData();
            string openid = WechatUtility.GetOpenIDByUserToken(accessToken);
            payData.SetValue("appId", "YOUR_APP_ID");
            payData.SetValue("accessToken", accessToken);
            payData.SetValue("openId", openid);
            payData.SetValue("backendToken", backendToken);
            payData.SetValue("plan_id", "YOUR_PLAN_ID");
            // The contract code is a 17-digit millisecond timestamp, so two sign-ups in the same
            // millisecond send the same code.
            payData.SetValue("contract_code", DateTime.Now.ToString("yyyyMMddHHmmssfff"));

            string response = HttpService.Post(payData.ToJson(), url, false, 6);

            var obj = WechatUtility.FromJSON<Contract>(response);
            // FromJSON must return an object. A reply it cannot map would make obj null, and this
            // check would throw.
            if (obj.contract_id != null)
            {
                redis.HashSet<string>("Contract", openid, obj.contract_code);
                flag = true;
            }



            return flag;


        }
        /// <summary>
        /// 取消签约关系
        /// </summary>
        /// <returns></returns>
        public string cancelContact(string accessToken, string contract_id)
        {
            string a;
            RedisHelper redis = new RedisHelper(15);
            string openid = WechatUtility.GetOpenIDByUserToken(accessToken);
            var list = redis.HashGet<List<string>>("ChargingDevice", openid);
            if (list != null)
            {
                LogEvent.WebAPILoger.Info($"取消免密支付权限，存在正在进行的订单 openid={openid},chargingdevice={list}");
                a = "取消免密支付权限，存在正在进行的订单";
                return a;

            }

            string url = "https://open.95516.com/open/access/1.0/contract.relieve";
            string backendToken = redis.HashGet<backToken>("Access_token", "backendToken").backendToken;
            WxPayData payData = new WxPayData();
            payData.SetValue("appId", "YOUR_APP_ID");

            payData.SetValue("openId", openid);
            payData.SetValue("backendToken", backendToken);
            payData.SetValue("contract_id", contract_id);
            payData.SetValue("plan_id", "YOUR_PLAN_ID");
            payData.SetValue("contract_code", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            string response = HttpService.Post(payData.ToJson(), url, false, 6);

            var obj = WechatUtility.FromJSON<CancelContract>(response);
            redis.HashDelete("Contract", openid);
            a = "取消成功";
            return a;
        }
        /// <summary>
        /// 查询签约状态
        /// </summary>
        /// <returns></returns>
        public bool CheckContractStatus(string accessToken)
        {
            bool flag = true;
            string url = "https://open.95516.com/open/access/1.0/contract.status";


            string openid = WechatUtility.GetOpenIDByUserToken(accessToken);
            string backendToken = redis.HashGet<backToken>("Access_token", "backendToken").backendToken;
            WXPayData payData = new WXPayData();
            payData.SetValue("appId", "YOUR_APP_ID");
            payData.SetValue("openId", openid);
            payData.SetValue("backendToken", backendToken);


            string response = HttpService.Post(payData.ToJson(), url, false, 6);

            return flag;
        }

        /// <summary>
        /// Charges a signed contract with txnSubType "10" and the given contractId. The method is
        /// void and keeps tn only in a local variable, so the result reaches no caller; it is only
        /// logged.
        /// </summary>
        public void NoPasswordPay(NoPasswordPayParam payParam)
        {
            RedisHelper redis = new RedisHelper(15);
            LCO_Station station = WechatUtility.GetStation(payParam.deviceCode);
            var companyID = station.CompanyID;

            UnionMCH mch = redis.HashGet<UnionMCH>("UnionMCH", companyID);
            unionPayParam param = new unionPayParam();

            var txnTime = DateTime.Now.ToString("yyyyMMddHHmmss");

            string smsCode = "";
            Dictionary<String, String> contentData = new Dictionary<String, String>();
            contentData["version"] = SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["txnType"] = "01";
            contentData["txnSubType"] = "10";
            contentData["bizType"] = "000201";
            contentData["signMethod"] = SDKConfig.SignMethod;           //签名方法
            contentData["channelType"] = "08";

            //后台通知地址，后台通知参数详见open.unionpay.com帮助中心 “ 商户对接交易类接口说明”， “后台通知check_sign失败的原因查找”
            //否则容易出现后台通知收不到或者报错“erro_code:3014 msg:验签失败。” 
            contentData["accessType"] = "0";                                    //接入类型，商户接入填0 ，不需修改（0：直连商户， 1： 收单机构 2：平台商户）
            contentData["backUrl"] = SDKConfig.BackUrl;

            //交易币种（境内商户一般是156 人民币）   *必填
            contentData["currencyCode"] = "156";
            contentData["contractId"] = payParam.contractId;
            //商户代码       *必填
            contentData["merId"] = "000000000000000";

            //商户订单号，8-40位数字字母，不能含“-”或“_” 可以自行定制规则     *必填
            contentData["orderId"] = payParam.orderId + "UMS000000000000";

            //订单发送时间，格式为YYYYMMDDhhmmss，取北京时间
            contentData["txnTime"] = txnTime;

            //交易金额，单位分             *必填
            contentData["txnAmt"] = payParam.txnAmt.ToString();

            // requestData is the same dictionary as contentData. Signing it signs the map that is
            // then posted.
            Dictionary<String, String> requestData = contentData;
            /**
             * 签名
             */
            AcpService.Sign(requestData, System.Text.Encoding.UTF8);


            string url = SDKConfig.AppRequestUrl;
            Dictionary<String, String> rspData = AcpService.Post(contentData, url, System.Text.Encoding.UTF8);
            DemoUtil.GetPrintResult(url, contentData, rspData);
            if (rspData.Count != 0)
            {
                if (AcpService.Validate(rspData, System.Text.Encoding.UTF8))
                {
                    Log.Info("商户端验证返回报文签名成功。");
                    String respCode = rspData["respCode"];
                    if ("00" == respCode)
                    {
                        //成功
                        smsCode = rspData["tn"];
                    }
                    else
                    {
                        //其他应答码做以失败处理
                        Log.Info("失败：" + rspData["respMsg"] + "。");
                    }
                }
                else
                {
                    Log.Info("商户端验证返回报文签名失败。");
                }
            }
            else
            {
                //未返回正确的http状态
                Log.Error("请求失败");
            }
        }

        /// <summary>
        /// Queries a transaction by orderId and its original send time. It returns true only when
        /// the query and the original transaction both report "00".
        /// </summary>
        public bool GetPaymentType(string deviceCode, DateTime txnTime, string orderId)
        {
            RedisHelper redis = new RedisHelper(15);
            LCO_Station station = WechatUtility.GetStation(deviceCode);
            var companyID = station.CompanyID;

            UnionMCH mch = redis.HashGet<UnionMCH>("UnionMCH", companyID);
            unionPayParam param = new unionPayParam();

            bool paymentResult = false;
            Dictionary<String, String> contentData = new Dictionary<String, String>();
            contentData["version"] = SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["txnType"] = "00";
            contentData["txnSubType"] = "00";
            contentData["bizType"] = "000201";
            contentData["signMethod"] = SDKConfig.SignMethod;           //签名方法
            contentData["channelType"] = "08";

            //后台通知地址，后台通知参数详见open.unionpay.com帮助中心 “ 商户对接交易类接口说明”， “后台通知check_sign失败的原因查找”
            //否则容易出现后台通知收不到或者报错“erro_code:3014 msg:验签失败。” 
            contentData["accessType"] = "0";                                    //接入类型，商户接入填0 ，不需修改（0：直连商户， 1： 收单机构 2：平台商户）
            contentData["backUrl"] = SDKConfig.BackUrl;

            //交易币种（境内商户一般是156 人民币）   *必填
            contentData["currencyCode"] = "156";
            //商户代码       *必填
            contentData["merId"] = "000000000000000";

            //商户订单号，8-40位数字字母，不能含“-”或“_” 可以自行定制规则     *必填
            contentData["orderId"] = orderId;

            //订单发送时间，格式为YYYYMMDDhhmmss，取北京时间
            contentData["txnTime"] = txnTime.ToString("yyyyMMddHHmmss");
            Dictionary<String, String> requestData = contentData;
            /**
             * 签名
             */
            AcpService.Sign(requestData, System.Text.Encoding.UTF8);


            string url = SDKConfig.SingleQueryUrl;
            Dictionary<String, String> rspData = AcpService.Post(contentData, url, System.Text.Encoding.UTF8);
            DemoUtil.GetPrintResult(url, contentData, rspData);
            if (rspData.Count != 0)
            {
                if (AcpService.Validate(rspData, System.Text.Encoding.UTF8))
                {
                    Log.Info("商户端验证返回报文签名成功。");
                    String respCode = rspData["respCode"];
                    // origRespCode is read only when respCode is "00", because && short-circuits.
                    // A "00" reply without that key throws KeyNotFoundException.
                    if ("00" == respCode && "00" == rspData["origRespCode"])
                    {
                        //查询成功，且原交易成功
                        paymentResult = true;
                    }
                    else
                    {
                        //其他应答码做以失败处理
                        Log.Info("失败：" + rspData["respMsg"] + "。");
                    }
                }
                else
                {
                    Log.Info("商户端验证返回报文签名失败。");
                }
            }
            else
            {
                //未返回正确的http状态
                Log.Error("请求失败");
            }
            return paymentResult;
        }


        /// <summary>
        /// 免密退货
        /// </summary>
        public void NoPasswordRefund(string origQryId, int txnAmt, DateTime txnTime, string merId)

        {
            Dictionary<String, String> contentData = new Dictionary<String, String>();

            contentData["version"] = Union.SDKConfig.Version;
            contentData["encoding"] = "UTF-8";
            contentData["signMethod"] = Union.SDKConfig.SignMethod;
            contentData["txnType"] = "04";
            contentData["txnSubType"] = "00";
            contentData["bizType"] = "000201";
            contentData["accessType"] = "0";
            contentData["channelType"] = "07";
            contentData["backUrl"] = Union.SDKConfig.BackUrl;

            // The new orderId is origQryId plus "2", built from the query id rather than the
            // merchant's orderId.
            contentData["orderId"] = origQryId + "2";
            contentData["merId"] = merId;
            contentData["origQryId"] = origQryId;
            contentData["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            contentData["txnAmt"] = txnAmt.ToString();

            Union.AcpService.Sign(contentData, System.Text.Encoding.UTF8);

            string backUrl = Union.SDKConfig.BackTransUrl;

            Dictionary<String, String> resultData = Union.AcpService.Post(contentData, backUrl, System.Text.Encoding.UTF8);
            // An empty reply becomes an empty respCode, which the next check logs as a failure.
            string respCode = resultData.Count == 0 ? "" : resultData["respCode"];
            if (respCode != "00")
            {
                LogEvent.WebAPILoger.Error($"退款失败，orderid={origQryId},respCode={respCode}");
            }

            else
            {
                LogEvent.WebAPILoger.Info($"退款成功，orderid={origQryId}");
            }

        }
    }

}
