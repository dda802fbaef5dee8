/*
 * Pairs a refund-query request with its result type. The request reuses the four-string envelope,
 * with a nested ReqData naming a date range and an operator. The result carries rspData with the
 * paging fields hasNext, nextKeyValue and dataCount, and a dataList kept as one string.
 */
using System.Web;

namespace wxWebAPI.Models
{
    //退款查询请求
    public class RefundQueryEntity
    {
        public string version { get; set; }
        public string charset { get; set; }
        public string sign { get; set; }
        public string signType { get; set; }
        public ReqData reqData { get; set; }
        public class ReqData
        {
            public string dateTime { get; set; }
            public string branchNo { get; set; }
            public string merchantNo { get; set; }
            public string beginDate { get; set; }
            public string endDate { get; set; }
            public string operatorNo { get; set; }
            /// <summary>
            /// This is a plain string. The result type has a field of the same name, but nothing
            /// here copies one into the other.
            /// </summary>
            public string nextKeyValue { get; set; }
        }
    }

    public class RefundQueryResultEntity
    {
        public string version { get; set; }
        public string charset { get; set; }
        public RspData rspData { get; set; }
        public class RspData
        {
            public string rspCode { get; set; }
            public string rspMesg { get; set; }
            public string dateTime { get; set; }
            public string hasNext { get; set; }
            public string nextKeyValue { get; set; }
            public string dataCount { get; set; }
            /// <summary>
            /// dataList stays a single string; this model does not split it into records.
            /// </summary>
            public string dataList { get; set; }
            /// <summary>
            /// rspMsg and rspMesg are separate properties, and each is set independently.
            /// </summary>
            public string rspMsg { get; set; }
        }
    }
}
