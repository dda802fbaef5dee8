/*
 * Shapes an orders query request: version, charset, sign and signType wrap a nested ReqData
 * payload with date, branch, merchant, operator and next-key fields.
 */
namespace wxWebAPI.Models
{
    public class OrdersQueryEntity
    {

        public string version { get; set; }

        public string charset { get; set; }


        public ReqData reqData { get; set; }


        public string sign { get; set; }

        public string signType { get; set; }


        /// <summary>
        /// Nested type, so outside code names it OrdersQueryEntity.ReqData. All its fields, dates
        /// included, are strings, and reqData stays null until assigned.
        /// </summary>
        public class ReqData
        {
            public string dateTime { get; set; }

            public string branchNo { get; set; }

            public string merchantNo { get; set; }

            public string beginDate { get; set; }

            public string endDate { get; set; }

            public string operatorNo { get; set; }

            public string nextKeyValue { get; set; }

        }
    }
}
