// Stand-in for WeChat Pay's refund query (app setting WXRefundQueryURL = http://127.0.0.1:8090/wxpay/pay/refundquery),
// as PayLogic.RefundQuery calls it. It checks the request's sign with the merchant's key (setting WxPayKeys:<mch_id>)
// and answers in WeChat's XML, signed with the same key. No refund exists (result_code FAIL, err_code REFUNDNOTEXIST)
// unless a test registered one with POST /wxpay/refunds
// {"out_trade_no":…,"transaction_id":…,"total_fee":…,"refund_fee":…,"out_refund_no":…,"refund_status":"SUCCESS"}.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Platform;

static class WxPayRefundQuery
{
    class Refund
    {
        public string out_trade_no { get; set; }
        public string transaction_id { get; set; }
        public int total_fee { get; set; }
        public int refund_fee { get; set; }
        public string out_refund_no { get; set; }
        public string refund_id { get; set; }
        public string refund_status { get; set; }
    }

    static readonly List<Refund> Refunds = new List<Refund>();

    public static void Map(WebApplication app)
    {
        app.MapPost("/wxpay/refunds", (Refund refund) =>
        {
            if (string.IsNullOrEmpty(refund.out_trade_no) && string.IsNullOrEmpty(refund.transaction_id))
                return Results.BadRequest("out_trade_no or transaction_id is required");
            refund.refund_id = Guid.NewGuid().ToString("N");
            refund.out_refund_no ??= refund.refund_id;
            refund.refund_status ??= "SUCCESS";
            lock (Refunds)
                Refunds.Add(refund);
            return Results.Ok();
        });

        app.MapPost("/wxpay/pay/refundquery", async (HttpRequest request) =>
        {
            var query = new SortedDictionary<string, string>(StringComparer.Ordinal);
            try
            {
                foreach (XElement element in XDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync()).Root.Elements())
                    query[element.Name.LocalName] = element.Value;
            }
            catch (System.Xml.XmlException)
            {
                return Xml(new SortedDictionary<string, string> { ["return_code"] = "FAIL", ["return_msg"] = "XML格式错误" });
            }

            string key = query.TryGetValue("mch_id", out string mchId) ? app.Configuration["WxPayKeys:" + mchId] : null;
            if (key == null)
                return Xml(new SortedDictionary<string, string> { ["return_code"] = "FAIL", ["return_msg"] = "mch_id参数格式错误" });
            query.TryGetValue("sign_type", out string signType);
            if (!query.TryGetValue("sign", out string sign) || sign != MakeSign(query, key, signType))
                return Xml(new SortedDictionary<string, string> { ["return_code"] = "FAIL", ["return_msg"] = "签名错误" });

            var reply = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["return_code"] = "SUCCESS",
                ["return_msg"] = "OK",
                ["nonce_str"] = Guid.NewGuid().ToString("N")
            };
            foreach (string name in new[] { "appid", "mch_id", "sub_appid", "sub_mch_id" })
                if (query.TryGetValue(name, out string value))
                    reply[name] = value;

            List<Refund> found;
            lock (Refunds)
                found = query.TryGetValue("transaction_id", out string transactionId)
                    ? Refunds.Where(r => r.transaction_id == transactionId).ToList()
                    : Refunds.Where(r => query.TryGetValue("out_trade_no", out string outTradeNo) && r.out_trade_no == outTradeNo).ToList();
            if (found.Count == 0)
            {
                reply["result_code"] = "FAIL";
                reply["err_code"] = "REFUNDNOTEXIST";
                reply["err_code_des"] = "not exist";
            }
            else
            {
                reply["result_code"] = "SUCCESS";
                reply["transaction_id"] = found[0].transaction_id;
                reply["out_trade_no"] = found[0].out_trade_no;
                reply["total_fee"] = found[0].total_fee.ToString();
                reply["cash_fee"] = found[0].total_fee.ToString();
                reply["refund_count"] = found.Count.ToString();
                for (int n = 0; n < found.Count; n++)
                {
                    reply["out_refund_no_" + n] = found[n].out_refund_no;
                    reply["refund_id_" + n] = found[n].refund_id;
                    reply["refund_fee_" + n] = found[n].refund_fee.ToString();
                    reply["refund_status_" + n] = found[n].refund_status;
                }
            }
            reply["sign"] = MakeSign(reply, key, signType);
            return Xml(reply);
        });
    }

    // WeChat Pay sign: non-empty fields but sign, sorted by name, as k=v&…&key=KEY; MD5 (or HMAC-SHA256 when
    // sign_type says so), upper-case hex.
    static string MakeSign(SortedDictionary<string, string> fields, string key, string signType)
    {
        string text = string.Join("&", fields.Where(f => f.Key != "sign" && !string.IsNullOrEmpty(f.Value)).Select(f => f.Key + "=" + f.Value)) + "&key=" + key;
        byte[] hash = signType == "HMAC-SHA256"
            ? HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(text))
            : MD5.HashData(Encoding.UTF8.GetBytes(text));
        return Convert.ToHexString(hash);
    }

    static IResult Xml(SortedDictionary<string, string> fields)
    {
        var xml = new XElement("xml", fields.Where(f => f.Value != null).Select(f => new XElement(f.Key, f.Value)));
        return Results.Content(xml.ToString(SaveOptions.DisableFormatting), "text/xml", Encoding.UTF8);
    }
}
