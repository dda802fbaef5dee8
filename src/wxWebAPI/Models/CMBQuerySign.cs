/*
 * Request envelope for the key query: the strings version, charset, sign and signType wrap a
 * reqData body of four strings.
 */
using System.Web;

namespace wxWebAPI.Models
{
    public class CMBQuerySign
    {
        public string version { get; set; }
        public string charset { get; set; }
        public string sign { get; set; }
        public string signType { get; set; }
        public ReqData reqData { get; set; }

        /// <summary>
        /// Inside CMBQuerySign the name ReqData means this nested type, not the namespace-level
        /// class used by CMBQueryKeyResult.
        /// </summary>
        public class ReqData
        {
            public string dateTime { get; set; }
            public string branchNo { get; set; }
            public string merchantNo { get; set; }
            public string txCode { get; set; }
        }

    }
}
