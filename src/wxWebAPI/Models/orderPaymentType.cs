/*
 * Links a device code and an order id to an EnumPaymentType value from Common.
 */
using Common;

namespace wxWebAPI.Models
{
    public class orderPaymentType
    {
        public string DeviceCode { get; set; }

        public string OrderID { get; set; }

        public EnumPaymentType PaymentType { get; set; }
    }
}
