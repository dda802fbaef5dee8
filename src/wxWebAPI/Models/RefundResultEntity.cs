/*
 * Result of a refund: version and charset plus an rspData body whose amount, currency, dates,
 * times and serial numbers all arrive as unparsed strings.
 */
using System.Web;

namespace wxWebAPI.Models
{
    //退款返回
    public class RefundResultEntity
    {
        public string version { get; set; }
        public string charset { get; set; }
        public RspData rspData { get; set; }
        public class RspData
        {
            public string rspCode { get; set; }
            /// <summary>
            /// rspMesg and the rspMsg property further down are two independent properties.
            /// </summary>
            public string rspMesg { get; set; }
            public string dateTime { get; set; }
            public string bankSerialNo { get; set; }
            public string currency { get; set; }
            public string amount { get; set; }
            public string refundRefNo { get; set; }
            public string bankDate { get; set; }
            public string bankTime { get; set; }
            public string rspMsg { get; set; }
        }
    }
}
