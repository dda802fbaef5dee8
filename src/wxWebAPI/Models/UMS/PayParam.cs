/*
 * Data holders for a payment request. PayParam carries order, merchant and callback values, and
 * SubOrdersItem holds per-merchant portions inside it. Both are plain auto-properties with no
 * validation or logic, so nothing here enforces required fields or amount rules.
 */
using System.Collections.Generic;
using System.Web;

namespace wxWebAPI.Models.UMS
{
    /// <summary>
    /// One entry of PayParam.subOrders: a mid string and an int totalAmount.
    /// </summary>
    public class SubOrdersItem
    {
        /// <summary>
        /// 子商户号
        /// </summary>
        public string mid
        {
            get;
            set;
        }
        /// <summary>
        /// 子订单的总金额
        /// </summary>
        public int totalAmount
        {
            get;
            set;
        }
    }
    /// <summary>
    /// 统一支付请求参数
    /// </summary>
    public class PayParam
    {
        /// <summary>
        /// 请求时间
        /// </summary>
        public string requestTimestamp
        {
            get;
            set;
        }
        /// <summary>
        /// 消息来源
        /// </summary>
        public string msgSrc
        {
            get;
            set;
        }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string merOrderId
        {
            get;
            set;
        }
        /// <summary>
        /// 商户号
        /// </summary>
        public string mid
        {
            get;
            set;
        }
        /// <summary>
        /// notifyUrl and returnUrl are plain strings with no format check.
        /// </summary>
        public string notifyUrl
        {
            get;
            set;
        }
        /// <summary>
        /// 终端号
        /// </summary>
        public string tid
        {
            get;
            set;
        }
        public string instMid
        {
            get;
            set;
        }
        /// <summary>
        /// 交易总金额
        /// </summary>
        public int totalAmount
        {
            get;
            set;
        }
        /// <summary>
        /// 消息类型
        /// </summary>
        public string msgType
        {
            get;
            set;
        }
        /// <summary>
        /// 附加数据
        /// </summary>
        public string attachedData
        {
            get;
            set;
        }
        /// <summary>
        /// 签名方式
        /// </summary>
        public string signType
        {
            get;
            set;
        }
        /// <summary>
        /// 子订单列表
        /// </summary>
        public List<SubOrdersItem> subOrders
        {
            get;
            set;
        }
        /// <summary>
        /// 子商户微信公众号用户标识
        /// </summary>
        public string subOpenId
        {
            get;
            set;
        }
        /// <summary>
        /// 分账标识
        /// </summary>
        public string divisionFlag
        {
            get;
            set;
        }
        /// <summary>
        /// 平台收款金额
        /// </summary>
        public int platformAmount
        {
            get;
            set;
        }
        public string returnUrl
        {
            get;
            set;
        }
    }
}
