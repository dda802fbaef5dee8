/*
 * Calls the operators' API as a partner whose company and app ids are new for each test instance
 * and listed in the "APP" hash of Redis db 15. Call adds companyID, appID, a random string and the
 * given fields, signs them with Signature, posts the request and checks any signature on the
 * answer with the same routine. Device state is set up in Redis or on the platform service, and
 * the control commands the program sends are read back from the platform's control/commands list.
 * OrderQuery and Start tie a partner's outTradeID to the user id company_app_outTradeID.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace wxWebAPI.Tests
{
    /// <summary>
    /// The operators' open API (api/Operate/*) as a new partner calls it: requests signed by the test,
    /// answers whose signature the test checks.
    /// </summary>
    public class OperateTests
    {
        readonly string company = "C" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string app = "A" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public OperateTests()
        {
            // The hash key is app_company; RequestsAreCheckedBeforeTheJob registers an app listing
            // only 100002 and gets NOAUTH on StatusQuery.
            Api.HashSet(15, "APP", app + "_" + company, new[] { 100001, 100002, 100003, 100004, 100005 });
        }

        /// <summary>
        /// The hash is masked non-negative and padded to 12 digits, e.g. 42 gives
        /// "9000000000042|201".
        /// </summary>
        static string NewDevice() => "9" + (Guid.NewGuid().GetHashCode() & 0x7fffffff).ToString("D12") + "|201";

        // Fields in name order, without sign and empty values, as name=value&...&key=YOUR_SIGN_KEY, MD5 in upper-case hex.
        static string Signature(JObject o)
        {
            // Strings go in as they are; other values as compact JSON with quotes trimmed, so
            // 12.35 reads "12.35".
            Func<JToken, string> text = v => v.Type == JTokenType.String ? (string)v : v.ToString(Formatting.None).Trim('"');
            // For {appID:"A1", companyID:"C1", randomStr:"r"} the text is
            // "appID=A1&companyID=C1&randomStr=r", ordered by ordinal name.
            string s = string.Join("&", o.Properties().Where(p => p.Name != "sign" && p.Value.Type != JTokenType.Null && text(p.Value) != "")
                .OrderBy(p => p.Name, StringComparer.Ordinal).Select(p => p.Name + "=" + text(p.Value)));
            return string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s + "&key=YOUR_SIGN_KEY")).Select(b => b.ToString("X2")));
        }

        JObject Call(string action, string deviceID = null, string outTradeID = null, string appID = null, string sign = null)
        {
            // The random string makes each request, and so each signature, differ.
            var request = new JObject { ["companyID"] = company, ["appID"] = appID ?? app, ["randomStr"] = Guid.NewGuid().ToString("N") };
            if (deviceID != null) request["deviceID"] = deviceID;
            if (outTradeID != null) request["outTradeID"] = outTradeID;
            // Signing after the optional fields covers them too; a given sign goes out unchanged
            // to provoke SIGN_ERROR.
            request["sign"] = sign ?? Signature(request);
            var answer = (JObject)Api.Post("Operate/" + action, request);
            // Answers without a sign are returned unchecked.
            if (answer["sign"] != null) Assert.Equal(Signature(answer), (string)answer["sign"]);
            return answer;
        }

        /// <summary>
        /// The last command for the device is taken, so a new command is seen over any earlier one.
        /// </summary>
        static JToken Command(string device) => Api.PlatformGet("control/commands").Last(c => (string)c["Body"]["DeviceCode"] == device)["Body"];

        [Fact]
        public void StatusQueryAnswersTheGunStatus()
        {
            string device = NewDevice();
            Api.PlatformPost("charge/guns?index=" + Uri.EscapeDataString(device), new { GunStatus = 2 });
            var answer = Call("StatusQuery", device);
            Assert.Equal("SUCCESS", (string)answer["result_code"]);
            Assert.Equal("连接", (string)answer["status"]);
        }

        [Fact]
        public void RealDataQueryAnswersTheDeviceReadings()
        {
            string device = NewDevice();
            Api.HashSet(15, "DeviceInfo", device, new { DeviceCode = device, GunState = 1, OrderState = 1, StartTime = "2026-01-02 08:00:00", Current = "100.5", Voltage = "380", Power = "38.2",
                PowerConsumption = 12.345, SOC = 55, ServiceFee = 0.8, ChargeStrategy = new[] { new { StartTime = new { Valid = true }, EndTime = new { Hour = 23, Minute = 59, Second = 59, Valid = true }, Price = 10000, Valid = true } } });
            // The BMS signals: SOC 40 %, 400 V, 50 A, capacity 20: 400 * 50 / 1000 * 0.6 / 20 = 0.6 hours.
            Api.HashSet(13, "ChargeProcessData", device, new { signalList = new[] { 5702, 5710, 5711, 5306 }.Zip(new[] { 40.0, 400, 50, 20 }, (id, v) => new { signalid = id, signalvalue = new[] { v } }) });
            var answer = Call("RealDataQuery", device);
            Assert.Equal("SUCCESS", (string)answer["result_code"]);
            // Consumption 12.345 is answered as 12.35.
            Assert.Equal(new[] { 100.5, 380, 38.2, 55, 12.35, 80, 920 }, new[] { "current", "voltage", "power", "SOC", "consumption", "serviceFee", "electricityFee" }.Select(k => (double)answer[k]));
            Assert.Equal("充电中", (string)answer["status"]);
            Assert.Equal("充电中", (string)answer["orderStatus"]);
            // The 0.6 hours of the comment above read as 36 minutes.
            Assert.Equal("0时36分", (string)answer["remaining"]);
            // No fee lists and no strategy: no electricity price to show.
            string bare = NewDevice();
            Api.HashSet(15, "DeviceInfo", bare, new { DeviceCode = bare, Current = "1", Voltage = "1", Power = "1", ServiceFee = 0.8 });
            // A device with no charge strategy is answered with an electricity fee of 0.
            Assert.Equal(0, (double)Call("RealDataQuery", bare)["electricityFee"]);
        }

        [Fact]
        public void StartSendsTheStartCommandAsThePartnersOrder()
        {
            string device = NewDevice();
            // Device type 3 with gun and order state 2 lets the start go through.
            Api.HashSet(5, "DeviceByDeviceCode", device, new { deviceid = device, devicetype = 3 });
            Api.HashSet(15, "DeviceInfo", device, new { DeviceCode = device, GunState = 2, OrderState = 2 });
            Assert.Equal("SUCCESS", (string)Call("Start", device, "T-1")["result_code"]);
            var command = Command(device);
            Assert.Equal(5001, (int)command["ControlID"]);
            // The start is made in the name company_app_outTradeID.
            Assert.Equal(company + "_" + app + "_T-1", (string)command["UserID"]);
            Assert.Equal(6, (int)JObject.Parse(Api.Redis(15).HashGet("DeviceInfo", device))["PaymentType"]);   // EnumPaymentType.接口
            // The gun is now starting, so a second start is refused.
            Assert.Equal("DEVICE_UNUSABLE", (string)Call("Start", device, "T-2")["error_code"]);
        }

        [Fact]
        public void StopSendsTheStopCommand()
        {
            string device = NewDevice();
            // The stop command must carry the stored OrderID.
            Api.HashSet(15, "DeviceInfo", device, new { DeviceCode = device, GunState = 1, OrderID = "O" + device, ChargeStrategy = new object[0] });
            var answer = Call("Stop", device);
            Assert.Equal("SUCCESS", (string)answer["result_code"]);
            Assert.Equal(5003, (int)Command(device)["ControlID"]);
            Assert.Equal("O" + device, (string)Command(device)["OrderID"]);
        }

        [Fact]
        public void OrderQueryAnswersThePartnersHistoryOrder()
        {
            string order = Guid.NewGuid().ToString("N");
            // The user id is built in the form Start uses, so OrderQuery finds it by outTradeID
            // T-9; power 12.3456 is answered as 12.35.
            Api.Execute("INSERT INTO histroy_order_cost(userid,orderid,stationname,starttime,endtime,power,chargecost,servicecost,endreasondesc) VALUES(@userid,@order,'S1','2026-01-02 08:00:00','2026-01-02 09:00:00',12.3456,10,2,'充满')",
                new { userid = company + "_" + app + "_T-9", order });
            var answer = Call("OrderQuery", outTradeID: "T-9");
            Assert.Equal("SUCCESS", (string)answer["result_code"]);
            Assert.Equal(order, (string)answer["orderID"]);
            Assert.Equal("S1", (string)answer["station"]);
            Assert.Equal(new DateTime(2026, 1, 2, 9, 0, 0), (DateTime)answer["endTime"]);
            Assert.Equal(12.35, (double)answer["consumption"]);
            Assert.Equal("充满", (string)answer["endReason"]);
        }

        [Fact]
        public void RequestsAreCheckedBeforeTheJob()
        {
            // An empty body is refused before any field or signature is checked.
            Assert.Equal("POST_DATA_EMPTY", (string)Api.Post("Operate/StatusQuery", new { })["return_msg"]);
            // Without deviceID, StatusQuery lacks parameters even though the request is signed.
            Assert.Equal("LACK_PARAMS", (string)Call("StatusQuery")["return_msg"]);
            Assert.Equal("SIGN_ERROR", (string)Call("StatusQuery", NewDevice(), sign: "0123456789ABCDEF0123456789ABCDEF")["return_msg"]);
            Api.HashSet(15, "APP", app + "x_" + company, new[] { 100002 });
            Assert.Equal("NOAUTH", (string)Call("StatusQuery", NewDevice(), appID: app + "x")["return_msg"]);
        }

        [Fact]
        public void UnknownDataIsRefused()
        {
            // An outTradeID with a space is refused as a parameter error.
            Assert.Equal("PARAM_ERROR", (string)Call("Start", NewDevice(), "T 1")["return_msg"]);
            Assert.Equal("DEVICE_NOT_EXIST", (string)Call("RealDataQuery", NewDevice())["error_code"]);
            Assert.Equal("DEVICE_NOT_EXIST", (string)Call("Stop", NewDevice())["error_code"]);
            Assert.Equal("ORDER_NOT_EXIST", (string)Call("OrderQuery", outTradeID: Guid.NewGuid().ToString("N"))["error_code"]);
            string offline = NewDevice();
            // GunState 5 makes Stop answer DEVICE_OFFLINE.
            Api.HashSet(15, "DeviceInfo", offline, new { DeviceCode = offline, GunState = 5 });
            Assert.Equal("DEVICE_OFFLINE", (string)Call("Stop", offline)["error_code"]);
        }
    }
}
