/*
 * Request envelope for a refund. It uses the same four envelope strings as the other request
 * models, with a nested ReqData of order and refund fields, all of them strings.
 */
using System.Web;

namespace wxWebAPI.Models
{
    //退款参数
    public class RefundEntity
    {
        public string version { get; set; }
        public string charset { get; set; }
        public string sign { get; set; }
        public string signType { get; set; }
        public ReqData reqData { get; set; }

        public class ReqData
        {
            public string dateTime { get; set; }
            public string branchNo { get; set; }
            public string merchantNo { get; set; }
            public string date { get; set; }
            public string orderNo { get; set; }
            public string amount { get; set; }
            public string desc { get; set; }
            public string refundSerialNo { get; set; }
            public string operatorNo { get; set; }
            /// <summary>
            /// encrypType and pwd are plain strings. No encryption is applied in this class, so pwd
            /// holds whatever the caller assigns.
            /// </summary>
            public string encrypType { get; set; }
            public string pwd { get; set; }
        }

    }
}
