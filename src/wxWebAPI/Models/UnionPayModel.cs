using System.Collections.Generic;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 监控中心无密支付参数
    /// </summary>
    public class NoPasswordPayParam
    {
        /// <summary>
        /// 签约号
        /// </summary>
        public string contractId { get; set; }

        /// <summary>
        /// 设备编号
        /// </summary>
        public string deviceCode { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public int txnAmt { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string orderId { get; set; }
    }

    /// <summary>
    /// 银联支付退款信息
    /// </summary>
    public class UnionRefund
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderId { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        public string merId { get; set; }

        /// <summary>
        /// 原消费时返回的交易查询流水号
        /// </summary>
        public string origQryId { get; set; }

        /// <summary>
        /// 订单退货时间
        /// </summary>
        public string txnTime { get; set; }

        /// <summary>
        /// 退货交易金额
        /// </summary>
        public string txnAmt { get; set; }

        /// <summary>
        /// 分账数据
        /// </summary>
        public accSplitData accSplitData { get; set; }
    }

    /// <summary>
    /// 退款分账数据
    /// </summary>
    public class accSplitData
    {
        /// <summary>
        /// 账户分账类型
        /// </summary>
        public string accSplitType { get; set; }

        /// <summary>
        /// 退货详情
        /// </summary>
        public List<AccSplitMchtsItem> accSplitMchts { get; set; }
    }

    /// <summary>
    /// One merchant's share of the refund, identified by accSplitMerId.
    /// </summary>
    public class AccSplitMchtsItem
    {
        /// <summary>
        /// 银联商户号
        /// </summary>
        public string accSplitMerId { get; set; }

        /// <summary>
        /// 退款分账金额
        /// </summary>
        public string accSplitAmt { get; set; }
    }
}
