using System;
using System.Web;
using Common;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 测试退款 模拟远程退款
    /// </summary>
    public class TestRefund
    {
        /// <summary>
        /// 充电桩编码
        /// </summary>
        public string DeviceCode { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        public int Expense { get; set; }

        /// <summary>
        /// 第三方支付ID
        /// </summary>
        public System.String Transaction_id { get; set; }

        /// <summary>
        /// 订单流水号
        /// </summary>
        public System.String Out_trade_no { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public EnumPaymentType PaymentType { set; get; }

        /// <summary>
        /// 退款
        /// </summary>
        public int RefundFee { get; set; }

        /// <summary>
        /// 公司ID
        /// </summary>
        public string CompanyID { get; set; }
    }
}
