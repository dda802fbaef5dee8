/*
 * Gathers a request's parameters and produces the signing text and its uppercase MD5 for the open
 * interface. SetKey must be called before MakeSign so the secret is part of the hashed text.
 * ToString, ToUrl and ToJObject all read the same sorted dictionary, so they list the parameters
 * in the same order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using wxWebAPI.Common;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 开放接口的签名参数：参数按名称（ASCII）排序，除sign和空值外以name=value&amp;…连接，
    /// 末尾加&amp;key=密钥，UTF-8 MD5后取大写十六进制即为签名。
    /// 值的文字即它在JSON中的写法（字符串为其本身，日期不带引号）。
    /// </summary>
    public class Sign
    {
        /// <summary>
        /// Ordinal comparison gives ASCII name order, e.g. "Zeta" sorts before "alpha" because
        /// uppercase letters come first.
        /// </summary>
        private SortedDictionary<string, object> m_values = new SortedDictionary<string, object>(System.StringComparer.Ordinal);
        private string m_key;

        public Sign()
        {
        }

        /// <summary>
        /// 请求的参数；请求为空时没有参数
        /// </summary>
        public Sign(SortedDictionary<string, object> values)
        {
            // Copies the pairs in, so later SetValue calls do not change the caller's dictionary.
            if (values != null)
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    m_values[pair.Key] = pair.Value;
                }
            }
        }

        public void SetKey(string key)
        {
            m_key = key;
        }

        public void SetValue(string key, object value)
        {
            m_values[key] = value;
        }

        public bool IsSet(string key)
        {
            object value;
            // A key set to null counts as unset.
            return m_values.TryGetValue(key, out value) && value != null;
        }

        /// <summary>
        /// 参数的文字，没有时为null
        /// </summary>
        public string ToString(string key)
        {
            object value;
            m_values.TryGetValue(key, out value);
            return value == null ? null : Text(value);
        }

        /// <summary>
        /// 待签名的文字：name=value&amp;…，不含sign和空值
        /// </summary>
        public string ToUrl()
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                // Empty text is dropped along with null values and sign; e.g. {a:1, b:"",
                // sign:"X", c:"y"} gives a=1&c=y.
                string text = pair.Value == null ? "" : Text(pair.Value);
                if (pair.Key != "sign" && text != "")
                {
                    parts.Add(pair.Key + "=" + text);
                }
            }
            return string.Join("&", parts);
        }

        public string MakeSign()
        {
            // E.g. a ToUrl result of a=1&c=y with key K hashes the text a=1&c=y&key=K.
            return WechatUtility.ToMD5(ToUrl() + "&key=" + m_key).ToUpper();
        }

        public JObject ToJObject()
        {
            JObject result = new JObject();
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                // Null values become JSON null here instead of being left out as in ToUrl.
                result.Add(pair.Key, pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value));
            }
            return result;
        }

        private static string Text(object value)
        {
            // Trim removes every quote at either end, so a date serializes to its ISO text without
            // quotes, and a number such as 5 stays 5.
            return value as string ?? JsonConvert.SerializeObject(value).Trim('"');
        }
    }
}
