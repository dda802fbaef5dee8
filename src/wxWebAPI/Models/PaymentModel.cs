/*
 * Holds payment message models. ALIPayMent describes a device payment exchange with merchant,
 * terminal, amount, QR code, status and signature fields, and it nests an AppPayRequest that
 * carries its own QR code. ALIQuery holds a payment query result with buyer, amount, settlement,
 * order and status fields. Every member is a plain settable property with no logic. Amount fields
 * are ints; apart from ALIPayMent's appPayRequest, every other field is a string.
 */
using Common;
using System.ComponentModel.DataAnnotations;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 支付宝设备支付数据
    /// </summary>
    public class ALIPayMent
    {
        /// <summary>
        /// 消息类型 
        /// </summary>
        public string msgType { get; set; }
        /// <summary>
        /// 填写: SWIFT
        /// </summary>
        public string connectSys { get; set; }
        /// <summary>
        /// 填写：系统简称
        /// </summary>
        public string msgSrc { get; set; }
        /// <summary>
        /// 商户名称
        /// </summary>
        public string merName { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string mid { get; set; }
        /// <summary>
        /// This QR code sits inside appPayRequest, separate from the top-level qrCode below. Both
        /// can be set, and nothing here keeps them equal.
        /// </summary>
        public AppPayRequest appPayRequest { get; set; }
        public string settleRefId { get; set; }
        public string tid { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public int totalAmount { get; set; }
        /// <summary>
        /// 枪号
        /// </summary>
        public string qrCode { get; set; }
        /// <summary>
        /// targetMid, targetStatus and targetSys are free strings, and no fixed set of values is
        /// enforced here.
        /// </summary>
        public string targetMid { get; set; }
        public string responseTimestamp { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public string errCode { get; set; }
        public string targetStatus { get; set; }
        public string seqId { get; set; }
        /// <summary>
        /// 商户订单
        /// </summary>
        public string merOrderId { get; set; }
        public string status { get; set; }
        public string targetSys { get; set; }
        /// <summary>
        /// Nothing in this type computes or checks sign; it is stored as given.
        /// </summary>
        public string sign { get; set; }
    }
    /// <summary>
    /// Gives qrCode its own nested object inside ALIPayMent.
    /// </summary>
    public class AppPayRequest
    {
        public string qrCode { get; set; }
    }

    /// <summary>
    /// 支付宝支付查询
    /// </summary>
    public class ALIQuery
    {
        /// <summary>
        /// 支付宝用户名
        /// </summary>
        public string buyerUsername { get; set; }
        /// <summary>
        /// 消息名称
        /// </summary>
        public string msgType { get; set; }
        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTime { get; set; }
        /// <summary>
        /// 连接系统
        /// </summary>
        public string connectSys { get; set; }
        public string errMsg { get; set; }
        public string merName { get; set; }
        public string mid { get; set; }
        /// <summary>
        /// invoiceAmount, couponAmount, refundAmount, totalAmount and buyerPayAmount are all ints,
        /// so fractional amounts cannot be held.
        /// </summary>
        public int invoiceAmount { get; set; }
        /// <summary>
        /// settleDate, like payTime and responseTimestamp, is a string and is not parsed here.
        /// </summary>
        public string settleDate { get; set; }
        public string billFunds { get; set; }
        public string buyerId { get; set; }
        public string tid { get; set; }
        public int couponAmount { get; set; }
        /// <summary>
        /// 支付宝透传字段
        /// </summary>
        public string attachedData { get; set; }
        public string targetMid { get; set; }
        public string cardAttr { get; set; }
        public string targetOrderId { get; set; }
        public string billFundsDesc { get; set; }
        public string targetStatus { get; set; }
        public string seqId { get; set; }
        public string merOrderId { get; set; }
        public int refundAmount { get; set; }
        public string targetSys { get; set; }
        public string msgSrc { get; set; }
        public string settleRefId { get; set; }
        public int totalAmount { get; set; }
        public string responseTimestamp { get; set; }
        public string errCode { get; set; }
        public int buyerPayAmount { get; set; }
        public string goodsTradeNo { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Signature string, stored as received; no check is done in this type.
        /// </summary>
        public string sign { get; set; }
    }
}
