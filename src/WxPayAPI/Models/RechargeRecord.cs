using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 充值记录
    /// </summary>
    public class RechargeRecord
    {
        /// <summary>
        /// An immutable recharge entry: the constructor sets every field once, and the get-only
        /// properties cannot change afterwards. RechargeRecordCard builds on it by adding a card ID
        /// through this constructor.
        /// </summary>
        public RechargeRecord(int id, string customerid, int record, DateTime recordtime, string type, string payer)
        {
            this.id = id;
            this.customerid = customerid;
            this.record = record;
            this.recordtime = recordtime;
            this.type = type;
            this.payer = payer;
        }

        public int id { get; }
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
