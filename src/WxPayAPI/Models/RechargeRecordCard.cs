using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 电卡充值记录
    /// </summary>
    public class RechargeRecordCard
    {
        public RechargeRecordCard(int id, string cardid, string customerid, int record, DateTime recordtime, string type, string payer)
        {
            this.id = id;
            this.cardid = cardid;
            this.customerid = customerid;
            this.record = record;
            this.recordtime = recordtime;
            this.type = type;
            this.payer = payer;
        }

        public int id { get; }
        public string cardid { get; }
        public string customerid { get; }
        //充值金额
        public int record { get; }
        public DateTime recordtime { get; }
        //充值方式，如"电卡"
        public string type { get; }
        //充值的卡号
        public string payer { get; }
    }
}
