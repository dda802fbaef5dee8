/*
 * Plain holder for six string values, all with camel-case names; UMSPaymentResult nests it as
 * miniPayRequest.
 */
using System.Web;

namespace wxWebAPI.Models.UMS
{
    public class MiniPayRequest
    {
        /// <summary>
        /// time_stamp
        /// </summary>
        public string timeStamp
        {
            get;
            set;
        }
        public string package
        {
            get;
            set;
        }
        /// <summary>
        /// paySign and signType sit beside the other values; nothing in this class computes or
        /// checks them.
        /// </summary>
        public string paySign
        {
            get;
            set;
        }
        public string appId
        {
            get;
            set;
        }
        public string signType
        {
            get;
            set;
        }
        public string nonceStr
        {
            get;
            set;
        }
    }
}
