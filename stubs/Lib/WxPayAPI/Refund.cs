// Stand-in for the WeChat Pay SDK class WxPayAPI.Refund, written from its caller in this project:
// a refund request (secapi/pay/refund) for the merchant in appSettings WxPayAppId, WxPayMchId and
// WxPayKey. The client certificate that call asks for is not available (see HttpService).
namespace WxPayAPI
{
    public class Refund
    {
        internal const string RefundUrl = "https://api.mch.weixin.qq.com/secapi/pay/refund";

        /// <summary>
        /// Refunds refund_fee (fen) of the order, named by transaction_id or, when that is empty,
        /// by out_trade_no. Returns WeChat Pay's reply.
        /// </summary>
        public static WxPayData Run(string transaction_id, string out_trade_no, int total_fee, int refund_fee)
        {
            WxPayData data = new WxPayData();
            if (!string.IsNullOrEmpty(transaction_id))
            {
                data.SetValue("transaction_id", transaction_id);
            }
            else
            {
                data.SetValue("out_trade_no", out_trade_no);
            }
            data.SetValue("total_fee", total_fee);
            data.SetValue("refund_fee", refund_fee);
            data.SetValue("out_refund_no", WxPayApi.GenerateOutTradeNo());
            return WxPayApi.Call(RefundUrl, data, WxPayApi.Key, true, 6);
        }
    }
}
