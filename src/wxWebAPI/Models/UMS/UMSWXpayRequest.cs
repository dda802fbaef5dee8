/*
 * Holds a response with string status and identity fields, an int totalAmount and a nested
 * WXPayRequest. Its members match UnionPayMent's plus connectSys and targetStatus, with
 * WXPayRequest in place of AppPayRequest.
 */
using System.Web;

namespace wxWebAPI.Models.UMS
{
    public class UMSWXpayRequest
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
        /// <summary>
        /// Typed WXPayRequest here but AppPayRequest in UnionPayMent, so the same name carries
        /// different nested shapes. It is null until assigned.
        /// </summary>
        public WXPayRequest appPayRequest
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
        /// This is an int, so it reads as 0 when never set.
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
        /// Kept as received; no signing or checking happens in this class.
        /// </summary>
        public string sign
        {
            get;
            set;
        }
    }
}
