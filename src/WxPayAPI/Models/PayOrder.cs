/*
 * Holds one payment or refund order as a plain data carrier with no behaviour: identifiers for the
 * order, device, station, merchant and payer, the amounts, and the completion and refund times.
 * Both amounts are integers and the completion time is a decimal, and nothing here converts or
 * checks them, so callers own each value's meaning.
 */
using System;
using System.Web;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 支付模型
    /// </summary>
    public class PayOrder
    {
        public string orderid { get; set; }
        public string devicecode { get; set; }


        public string merOrderId { get; set; }
        //开始充电后，充电桩会上发账单编号
        //如果是银联交易会发UP加20位编号
        public string transaction_id { get; set; }
        //退款订单号，保留，目前使用金联盟退款接口给自己的订单退款，支付流水号使用主订单金联盟的支付订单流水号
        public string out_trade_no { get; set; }
        //退款时，存主订单的退款号
        public string targetOrderId { get; set; }
        ///代表本次充电订单总共电费是多少，
        //红黑名单支付失败顺延费用和正常充电费用。这个就是包含连个的总和,充值订单就是充值金额
        public int totalfee { get; set; }
        //退款金额
        public int refundfee { get; set; }
        //完成支付的时间。
        public decimal time_end { get; set; }

        public string openid { get; set; }
        public string stationid { get; set; }
        public string mch_id { get; set; }
        public string mid { get; set; }
        public string tid { get; set; }
        public string companyid { get; set; }
        /// <summary>
        /// This is a DateTime, so it is never null; an order whose refund time is never set keeps
        /// DateTime.MinValue.
        /// </summary>
        public DateTime refund_time { get; set; }

        public string nickname { get; set; }
        /// <summary>
        /// This is a plain int rather than an enum, so any integer is accepted.
        /// </summary>
        public int paymentType { get; set; }
        public string appname { get; set; }
    }
}
