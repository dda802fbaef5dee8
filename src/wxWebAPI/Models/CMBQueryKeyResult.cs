/*
 * Holds the parsed reply to a bank public-key query: the envelope strings version, charset,
 * signType and sign, plus an rspData body with the response code, message, time and key.
 */
using System.Web;
using System.Security.Cryptography;
using Common;

namespace wxWebAPI.Models
{
    //查询银行证书公钥
    public class CMBQueryKeyResult
    {
        public string version { get; set; }
        public string charset { get; set; }
        public string signType { get; set; }
        public string sign { get; set; }
        public ReqData rspData { get; set; }
    }

    /// <summary>
    /// This ReqData sits at namespace level. Other models declare their own nested ReqData, and
    /// inside those classes the nested type hides this one.
    /// </summary>
    public class ReqData
    {
        public string rspCode { get; set; }
        public string rspMsg { get; set; }
        public string dateTime { get; set; }
        public string fbPubKey { get; set; }
    }
}
