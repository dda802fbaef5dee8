/*
 * Holds the response to a payment request: string status and identity fields, an int totalAmount,
 * and a nested MiniPayRequest. UMSWXpayRequest has the same members except that it nests a
 * WXPayRequest named appPayRequest instead.
 */
using System.Web;

namespace wxWebAPI.Models.UMS
{
    /// <summary>
    /// 统一支付 支付的返回响应报文
    /// </summary>
    public class UMSPaymentResult
    {
        public string msgType
        {
            get;
            set;
        }

        public string connectSys
        {
            get;
            set;
        }
        public string msgSrc
        {
            get;
            set;
        }
        public string merName
        {
            get;
            set;
        }
        public string mid
        {
            get;
            set;
        }
        public string settleRefId
        {
            get;
            set;
        }
        public string tid
        {
            get;
            set;
        }
        /// <summary>
        /// This is an int, so an unset amount reads as 0.
        /// </summary>
        public int totalAmount
        {
            get;
            set;
        }
        public string targetMid
        {
            get;
            set;
        }
        public string responseTimestamp
        {
            get;
            set;
        }
        public string errCode
        {
            get;
            set;
        }
        /// <summary>
        /// Null unless assigned, so readers must check it before use; it carries the six values
        /// defined in MiniPayRequest.
        /// </summary>
        public MiniPayRequest miniPayRequest
        {
            get;
            set;
        }
        public string targetStatus
        {
            get;
            set;
        }
        public string seqId
        {
            get;
            set;
        }
        public string merOrderId
        {
            get;
            set;
        }
        public string status
        {
            get;
            set;
        }
        public string targetSys
        {
            get;
            set;
        }
        /// <summary>
        /// Stored as received and not checked in this class.
        /// </summary>
        public string sign
        {
            get;
            set;
        }
    }
}
