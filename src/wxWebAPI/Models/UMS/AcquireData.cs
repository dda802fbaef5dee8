/*
 * Holds the fields of a notification as strings, even the amounts, unlike the int amounts in the
 * other UMS models. It can render them as one query-style string.
 */
using System.Web;

namespace wxWebAPI.Models.UMS
{
    /// <summary>
    /// 银联通知的数据实体对象
    /// </summary>
    public class AcquireData
    {
        public string targetOrderId
        {
            get;
            set;
        }
        public string status { get; set; }
        public string orderDesc { get; set; }
        public string billFundsDesc { get; set; }
        public string invoiceAmount { get; set; }
        public string refId { get; set; }
        public string notifyId { get; set; }
        public string subInst { get; set; }
        public string VM { get; set; }
        public string settleDate { get; set; }
        public string targetSys { get; set; }
        public string seqId { get; set; }
        public string payTime { get; set; }
        public string bankCardNo { get; set; }
        public string sign { get; set; }
        public string billFunds { get; set; }
        public string totalAmount { get; set; }
        public string mid { get; set; }
        public string tid { get; set; }
        public string merOrderId { get; set; }
        public string attachedData { get; set; }

        /// <summary>
        /// 重写ToString方法
        /// </summary>
        public override string ToString()
        {
            // Joins twenty fields as key=value pairs with &, with keys in ordinal order, so the
            // upper-case VM comes before the lower-case names. sign is the only property left out.
            // Null values print as empty text and no value is escaped. For example, with only
            // status set to S the result reads VM=&attachedData=&...&status=S&subInst=&... and so
            // on to totalAmount=.
            return string.Format("VM={0}&attachedData={1}&bankCardNo={2}&billFunds={3}&billFundsDesc={4}&invoiceAmount={5}&merOrderId={6}&mid={7}&notifyId={8}&orderDesc={9}&payTime={10}&refId={11}&seqId={12}&settleDate={13}&status={14}&subInst={15}&targetOrderId={16}&targetSys={17}&tid={18}&totalAmount={19}",this.VM,this.attachedData,this.bankCardNo,this.billFunds,this.billFundsDesc,this.invoiceAmount,this.merOrderId,this.mid,this.notifyId,this.orderDesc,this.payTime,this.refId,this.seqId,this.settleDate,this.status,this.subInst,this.targetOrderId,this.targetSys,this.tid,this.totalAmount);
        }
    }
}
