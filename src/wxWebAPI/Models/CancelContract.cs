using Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 无密支付服务解约信息
    /// </summary>
    public class CancelContract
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
    }
}
