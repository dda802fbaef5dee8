/*
 * Queries one WeChat Pay order by the WeChat transaction id when one is given, and otherwise by
 * the merchant order number. The raw reply is logged as XML and returned in printable form.
 */
namespace WxPayAPI
{
    public class OrderQuery
    {


        public static string Run(string transaction_id, string out_trade_no)
        {
            Log.Info("OrderQuery", "OrderQuery is processing...");
            WxPayData data = new WxPayData();

            if (!string.IsNullOrEmpty(transaction_id))//如果微信订单号存在，则以微信订单号为准
            {
                data.SetValue("transaction_id", transaction_id);
            }
            else//微信订单号不存在，才根据商户订单号去查单
            {
                data.SetValue("out_trade_no", out_trade_no);
            }


            WxPayData result = WxPayApi.OrderQuery(data, 6);//提交订单查询请求给API，接收返回数据

            Log.Info("OrderQuery", "OrderQuery process complete, result : " + result.ToXml());

            return result.ToPrintStr();
        }

      
    }
}
