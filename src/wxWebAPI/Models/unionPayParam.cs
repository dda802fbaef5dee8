/*
 * Holds a flat set of transaction strings: tn, business and transaction types, order id, encoding,
 * version, access type, reserved data, time, merchant id, sign method, response code and signing
 * certificate.
 */
namespace wxWebAPI.Models
{
    public class unionPayParam
    {

        public string tn { get; set; }

        public string bizType { get; set; }

        public string txnSubType { get; set; }

        public string orderId { get; set; }

        public string txnType { get; set; }

        public string encoding { get; set; }

        public string version { get; set; }

        public string accessType { get; set; }

        public string reqReserved { get; set; }

        /// <summary>
        /// txnTime is a string, so its format is not checked here.
        /// </summary>
        public string txnTime { get; set; }

        public string merId { get; set; }

        public string signMethod { get; set; }

        public string respCode { get; set; }

        public string signPubKeyCert { get; set; }
    }
}
