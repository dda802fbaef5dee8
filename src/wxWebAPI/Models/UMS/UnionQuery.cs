/*
 * Holds the fields of a query response as strings plus five int amounts, with no logic. Compared
 * with Query it lacks connectSys, secureStatus, buyerId, cardAttr, subBuyerId and bankInfo, and it
 * adds bankCardNo and goodsTradeNo.
 */
using System.Web;

namespace wxWebAPI.Models.UMS
{
    public class UnionQuery
    {

        public string msgType
        {
            get;
            set;
        }
        public string payTime
        {
            get;
            set;
        }
        /// <summary>
        /// errMsg and errCode are independent strings; nothing here ties them to status or
        /// targetStatus.
        /// </summary>
        public string errMsg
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
        /// invoiceAmount, couponAmount, refundAmount, totalAmount and buyerPayAmount are int, so a
        /// missing amount reads as 0 and can't be told from a real zero.
        /// </summary>
        public int invoiceAmount
        {
            get;
            set;
        }
        public string settleDate
        {
            get;
            set;
        }
        public string billFunds
        {
            get;
            set;
        }

        public string tid
        {
            get;
            set;
        }
        public int couponAmount
        {
            get;
            set;
        }
        public string attachedData
        {
            get;
            set;
        }
        public string targetMid
        {
            get;
            set;
        }
        public string targetOrderId
        {
            get;
            set;
        }
        public string billFundsDesc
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
        public int refundAmount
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
        /// One of two members absent from Query and WXQuery; AcquireData has a string of the same
        /// name.
        /// </summary>
        public string bankCardNo
        {
            get;
            set;
        }
        public string msgSrc
        {
            get;
            set;
        }
        public string settleRefId
        {
            get;
            set;
        }
        public int totalAmount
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
        public int buyerPayAmount
        {
            get;
            set;
        }
        /// <summary>
        /// Present only in this class among the query holders.
        /// </summary>
        public string goodsTradeNo
        {
            get;
            set;
        }
        public string status
        {
            get;
            set;
        }
        /// <summary>
        /// Held as received; nothing in this class computes or checks it.
        /// </summary>
        public string sign
        {
            get;
            set;
        }
    }
}
