/*
 * One refund to make: the paid order, named by its WeChat transaction id or merchant order number,
 * with the order total, the amount to refund, the payment channel and refund type, and the device,
 * company and app the order belongs to.
 */
using System;
using Common;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 退款模型
    /// </summary>
    public class WXRefund
    {
        public string Transaction_id { get; set; }
        public string Out_trade_no { get; set; }
        //订单总金额（分）
        public int Total_fee { get; set; }
        //退款金额（分）
        public int Refund_fee { get; set; }
        public EnumPaymentType PaymentType { get; set; }
        public EnumRefundType RefundType { get; set; }
        public string DeviceCode { get; set; }
        public string CompanyID { get; set; }
        public string appname { get; set; }
    }
}
