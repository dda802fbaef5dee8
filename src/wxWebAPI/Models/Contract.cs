using System;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Sign or cancel notification for a deduction contract. It has the same fields as
    /// CancelContract plus contract_id.
    /// </summary>
    public class Contract
    {
        /// <summary>
        /// 用户与微信服务商签约的、产生代扣关系的唯一标识
        /// </summary>
        public string contract_code { get; set; }
        /// <summary>
        /// 银行分行预先分配给各合作方的唯一标识
        /// </summary>
        public string plan_id { get; set; }
        /// <summary>
        /// 用户openid
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 签约或解约时间
        /// </summary>
        public DateTime operate_time { get; set; }
        /// <summary>
        /// 用户微信支付代扣协议ID
        /// </summary>
        public string contract_id { get; set; }
    }
}
