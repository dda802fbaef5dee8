using System.Collections.Generic;

namespace WxPayAPI
{
    /// <summary>
    /// WxPayData for the service-provider (服务商) calls: the signing key is passed by the caller.
    /// </summary>
    public class WXPayData : WxPayData
    {
        /// <summary>
        /// MD5 signature of the fields (sign and empty values left out) with key.
        /// </summary>
        public string MakeSign(string key)
        {
            return Sign(key);
        }

        /// <summary>
        /// Takes the fields of a WeChat Pay XML reply or notify; a SUCCESS message whose sign
        /// does not match key throws WxPayException.
        /// </summary>
        public SortedDictionary<string, object> FromXml(string xml, string key)
        {
            return Parse(xml, key);
        }
    }
}
