/*
 * Records, per device, how its current order is paid: payer openid, order ID, the Overmoney value,
 * the payment type and an optional card ID.
 */
using System;
using Common;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 设备支付方式（Redis "PaymentType"）
    /// </summary>
    public class DevicePaymentType
    {
        public string DeviceCode { get; set; }
        public string Openid { get; set; }
        public string OrderID { get; set; }
        public int Overmoney { get; set; }
        public EnumPaymentType PaymentType { get; set; }
        public string CardID { get; set; }
    }
}
