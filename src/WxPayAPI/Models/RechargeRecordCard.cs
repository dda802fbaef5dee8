/*
 * Adds a card ID to the immutable recharge entry; the other six values go straight to the base
 * constructor.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 电卡充值记录：充值记录加上卡号
    /// </summary>
    public class RechargeRecordCard : RechargeRecord
    {
        public RechargeRecordCard(int id, string cardid, string customerid, int record, DateTime recordtime, string type, string payer)
            : base(id, customerid, record, recordtime, type, payer)
        {
            this.cardid = cardid;
        }

        public string cardid { get; }
    }
}
