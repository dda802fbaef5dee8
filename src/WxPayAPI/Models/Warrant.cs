/*
 * A ChinaUMS refund request; UMSPayLogic.refund only logs its merOrderId and refundAmount.
 * PaymentType is a plain int here, not EnumPaymentType.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 银联商务退款请求
    /// </summary>
    public class Warrant
    {
        public string merOrderId { get; set; }
        public string mid { get; set; }
        public string tid { get; set; }
        public int PaymentType { get; set; }
        public string deviceCode { get; set; }
        public string companyid { get; set; }
        //退款金额（分）
        public int refundAmount { get; set; }
    }
}
