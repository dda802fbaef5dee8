/*
 * Request envelope for a payment: the four envelope strings wrap a nested ReqData body. Every
 * field is a string, so amounts, dates, times and coordinates travel as text, and nothing here
 * checks their format or fills defaults.
 */
namespace wxWebAPI.Models
{
    public class PayEntity
    {
        public string version { get; set; }
        public string charset { get; set; }
        public string sign { get; set; }
        public string signType { get; set; }
        public ReqData reqData { get; set; }

        /// <summary>
        /// Nested body type. Within PayEntity it hides the namespace-level ReqData.
        /// </summary>
        public class ReqData
        {
            public string dateTime { get; set; }
            public string branchNo { get; set; }
            public string merchantNo { get; set; }
            public string date { get; set; }
            public string orderNo { get; set; }
            public string amount { get; set; }
            public string expireTimeSpan { get; set; }
            public string payNoticeUrl { get; set; }
            public string payNoticePara { get; set; }
            public string returnUrl { get; set; }
            public string clientIP { get; set; }

            /// <summary>
            /// The fields from here down form a second group, set apart from the order fields above
            /// by a blank line. Any field left unset stays null.
            /// </summary>
            public string agrNo { get; set; }
            public string cardType { get; set; }
            public string merchantSerialNo { get; set; }
            public string userID { get; set; }
            public string mobile { get; set; }
            public string lon { get; set; }
            public string lat { get; set; }
            public string riskLevel { get; set; }
            public string signNoticeUrl { get; set; }
            public string signNoticePara { get; set; }
        }

    }
}
