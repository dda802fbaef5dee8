/*
 * Defines AppPayRequest, which holds one string tn, and UnionPayMent, a response holder.
 * UnionPayMent has string status and identity fields, an int totalAmount and a nested
 * AppPayRequest. Neither class has any logic.
 */
using System.Web;

namespace wxWebAPI.Models.UMS
{
    /// <summary>
    /// 触发银联支付所需要的参数
    /// </summary>
    public class AppPayRequest
    {
        public string tn { get; set; }
    }
    /// <summary>
    /// 银联支付需要的参数集合
    /// </summary>
    public class UnionPayMent
    {
         /// <summary>
         /// Unlike UMSWXpayRequest and UMSPaymentResult, this class has no connectSys or
         /// targetStatus member.
         /// </summary>
         public string msgType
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
         /// Null until assigned, so code reading appPayRequest.tn must check it first.
         /// </summary>
         public AppPayRequest appPayRequest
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
         /// This is an int, so only whole numbers are held and an absent value reads as 0.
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
         /// Stored as received; nothing here verifies it.
         /// </summary>
         public string sign
         {
             get;
             set;
         }
    }
}
