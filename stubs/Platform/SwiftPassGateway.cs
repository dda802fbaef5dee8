// Stand-in for the SwiftPass (威富通) payment gateway (app setting WFTPayURL = http://127.0.0.1:8090/wftpay/pay/gateway),
// as ChargeLogic.WFTMINAPay calls it: one XML address whose field "service" names the operation; only the mini-program
// unified order (pay.weixin.jspay) is served. It checks the request's MD5 sign with the merchant's key (setting
// WFTKeys:<mch_id>), places the order unpaid (trade_state NOTPAY) and answers in the gateway's XML (status and
// result_code "0" on success), signed with the same key, with token_id and pay_info: the JSON the mini-program pays
// with. GET /wftpay/orders?sub_openid=… lists the orders placed for a payer; nothing here pays an order.
using static Platform.SignedXml;
using System.Text.Json;

namespace Platform;

static class SwiftPassGateway
{
    class Order
    {
        public string out_trade_no { get; set; }
        public string sub_openid { get; set; }
        public string sub_appid { get; set; }
        public string total_fee { get; set; }
        public string token_id { get; set; }
        public string prepay_id { get; set; }
        public string trade_state { get; set; }
    }

    static readonly List<Order> Orders = new List<Order>();

    public static void Map(WebApplication app)
    {
        app.MapGet("/wftpay/orders", (string sub_openid) =>
        {
            lock (Orders)
                return Results.Json(Orders.Where(o => o.sub_openid == sub_openid).ToList());
        });

        app.MapPost("/wftpay/pay/gateway", async (HttpRequest request) =>
        {
            var query = await SignedXml.Read(request);
            if (query == null)
                return Xml(new SortedDictionary<string, string> { ["status"] = "400", ["message"] = "XML格式错误" });

            string key = query.TryGetValue("mch_id", out string mchId) ? app.Configuration["WFTKeys:" + mchId] : null;
            if (key == null)
                return Xml(new SortedDictionary<string, string> { ["status"] = "400", ["message"] = "商户不存在" });
            if (!query.TryGetValue("sign", out string sign) || sign != MakeSign(query, key))
                return Xml(new SortedDictionary<string, string> { ["status"] = "400", ["message"] = "验证签名失败" });
            if (query.GetValueOrDefault("service") != "pay.weixin.jspay")
                return Xml(new SortedDictionary<string, string> { ["status"] = "400", ["message"] = "不支持的服务" });

            var reply = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["status"] = "0",
                ["mch_id"] = mchId,
                ["nonce_str"] = Guid.NewGuid().ToString("N"),
                ["sign_type"] = "MD5"
            };
            string missing = new[] { "out_trade_no", "body", "total_fee", "mch_create_ip", "notify_url", "nonce_str", "sub_openid", "sub_appid" }
                .FirstOrDefault(name => string.IsNullOrEmpty(query.GetValueOrDefault(name)));
            Order order = null;
            lock (Orders)
            {
                if (missing == null && !Orders.Any(o => o.out_trade_no == query["out_trade_no"]))
                {
                    order = new Order
                    {
                        out_trade_no = query["out_trade_no"], sub_openid = query["sub_openid"], sub_appid = query["sub_appid"],
                        total_fee = query["total_fee"], token_id = Guid.NewGuid().ToString("N"), prepay_id = "wx" + Guid.NewGuid().ToString("N"), trade_state = "NOTPAY"
                    };
                    Orders.Add(order);
                }
            }
            if (order == null)
            {
                reply["result_code"] = "1";
                reply["err_code"] = missing == null ? "ORDERID_EXIST" : "PARAM_ERROR";
                reply["err_msg"] = missing == null ? "订单号重复" : "缺少参数" + missing;
            }
            else
            {
                // What the mini-program hands to wx.requestPayment.
                var payInfo = new SortedDictionary<string, string>(StringComparer.Ordinal)
                {
                    ["appId"] = order.sub_appid,
                    ["timeStamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
                    ["nonceStr"] = Guid.NewGuid().ToString("N"),
                    ["package"] = "prepay_id=" + order.prepay_id,
                    ["signType"] = "MD5"
                };
                payInfo["paySign"] = MakeSign(payInfo, key);
                reply["result_code"] = "0";
                reply["token_id"] = order.token_id;
                reply["pay_info"] = JsonSerializer.Serialize(payInfo);
            }
            reply["sign"] = MakeSign(reply, key);
            return Xml(reply);
        });
    }
}
