// Stand-in for WeChat Pay's refund query (app setting WXRefundQueryURL = http://127.0.0.1:8090/wxpay/pay/refundquery),
// as PayLogic.RefundQuery calls it. It checks the request's sign with the merchant's key (setting WxPayKeys:<mch_id>)
// and answers in WeChat's XML, signed with the same key. No refund is made here, so none exists:
// result_code FAIL, err_code REFUNDNOTEXIST.
using static Platform.SignedXml;

namespace Platform;

static class WxPayRefundQuery
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/wxpay/pay/refundquery", async (HttpRequest request) =>
        {
            var query = await SignedXml.Read(request);
            if (query == null)
                return Xml(new SortedDictionary<string, string> { ["return_code"] = "FAIL", ["return_msg"] = "XML格式错误" });

            string key = query.TryGetValue("mch_id", out string mchId) ? app.Configuration["WxPayKeys:" + mchId] : null;
            if (key == null)
                return Xml(new SortedDictionary<string, string> { ["return_code"] = "FAIL", ["return_msg"] = "mch_id参数格式错误" });
            if (!query.TryGetValue("sign", out string sign) || sign != MakeSign(query, key))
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

            reply["result_code"] = "FAIL";
            reply["err_code"] = "REFUNDNOTEXIST";
            reply["err_code_des"] = "not exist";
            reply["sign"] = MakeSign(reply, key);
            return Xml(reply);
        });
    }
}
