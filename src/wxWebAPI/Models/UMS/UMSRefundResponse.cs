/*
 * Maps a refund or refund-query response into string properties and checks its signature. Every
 * field is a string, so JSON values load without conversion. CheckSign rebuilds the signed text by
 * round-tripping the object itself through JSON, so any property added to the class joins the
 * signature automatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace wxWebAPI.Models.UMS
{
    public  class UMSRefundResponse
    {
        public string errCode { get; set; }
        public string errMsg { get; set; }
        public string msgId { get; set; }
        public string msgType { get; set; }
        public string msgSrc { get; set; }
        public string srcReserve { get; set; }
        /// <summary>
        ///退款查询则返回此参数
        /// </summary>
        public string refundStatus { get; set; }
        public string refundOrderId { get; set; }
        public string refundTargetOrderId { get; set; }
        public string responseTimestamp { get; set; }
        public string mid { get; set; }
        public string tid { get; set; }
        public string seqId { get; set; }
        public string settleRefId { get; set; }
        public string status { get; set; }
        public string totalAmount { get; set; }
        public string merName { get; set; }
        public string merOrderId { get; set; }
        /// <summary>
        /// 退款时为原订单号。
        /// </summary>
        public string targetOrderId { get; set; }
        public string targetSys { get; set; }
        public string targetStatus { get; set; }
        public string targetMid { get; set; }
        public string bankCardNo { get; set; }
        public string bankInfo { get; set; }
        public string refundFunds { get; set; }
        public string refundFundsDesc { get; set; }
        public string payTime { get; set; }
        public string settleDate { get; set; }
        public string sign { get; set; }
        /// <summary>
        /// True when sign is the MD5, in upper-case hex, of the non-empty fields but sign, in ASCII order of
        /// name as name=value joined by &amp;, followed by the key.
        /// </summary>
        public bool CheckSign(string key)
        {
            // Serializing and then reading back as a string dictionary gives each property name
            // paired with its value; unset properties come back as null and are removed by the
            // next filter.
            var fields = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(this));
            // Ordinal ordering compares character codes regardless of culture. For example,
            // errCode=0, msgId=x and mid=1 become errCode=0&mid=1&msgId=x, because 'i' sorts
            // before 's'.
            string text = string.Join("&", fields.Where(f => f.Key != "sign" && !string.IsNullOrEmpty(f.Value)).OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value));
            // The key is appended straight after the last value with no & between them, and the
            // UTF-8 bytes are hashed.
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text + key));
            // BitConverter gives upper-case hex pairs joined by dashes, such as 0A-FF, which
            // become 0AFF here. The comparison is exact, so a lower-case sign does not match.
            return sign == BitConverter.ToString(hash).Replace("-", "");
        }
    }

}
