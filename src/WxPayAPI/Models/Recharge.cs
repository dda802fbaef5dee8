/*
 * Holds one app recharge row with the columns SaveRechargeRecord inserts into app_recharge,
 * without the login, nickname, payer and user IDs.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 充值记录（存储过程APP_GetRecharge，表app_recharge）
    /// </summary>
    public class Recharge
    {
        public int id { get; set; }
        //充值金额（分）
        public int fee { get; set; }
        public string transaction_id { get; set; }
        public string out_trade_no { get; set; }
        //支付完成时间
        public string time_end { get; set; }
        //支付方式 EnumPaymentType
        public int paymenttype { get; set; }
    }
}
