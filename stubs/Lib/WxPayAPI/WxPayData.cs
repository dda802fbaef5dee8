// Stand-in for the WeChat Pay SDK class WxPayAPI.WxPayData, written from its callers in this
// project: a parameter set sorted by name (ASCII order, as WeChat Pay signs it), with its XML,
// URL and JSON forms and its MD5 signature (URL form + "&key=" + key, UTF-8, upper-case hex).
// The key-taking variant the project uses is WXPayData (src/WxPayAPI/WXPayData.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace WxPayAPI
{
    public class WxPayData
    {
        private SortedDictionary<string, object> m_values = new SortedDictionary<string, object>(StringComparer.Ordinal);

        public void SetValue(string key, object value)
        {
            m_values[key] = value;
        }

        public object GetValue(string key)
        {
            object value;
            m_values.TryGetValue(key, out value);
            return value;
        }

        public bool IsSet(string key)
        {
            return GetValue(key) != null;
        }

        /// <summary>
        /// &lt;xml&gt;&lt;name&gt;&lt;![CDATA[text]]&gt;&lt;/name&gt;…&lt;/xml&gt;; numbers are written plain.
        /// </summary>
        public string ToXml()
        {
            StringBuilder xml = new StringBuilder("<xml>");
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                if (pair.Value == null)
                {
                    throw new WxPayException("WxPayData field " + pair.Key + " is null");
                }
                if (pair.Value is string)
                {
                    xml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", pair.Key, pair.Value);
                }
                else
                {
                    xml.AppendFormat("<{0}>{1}</{0}>", pair.Key, Text(pair.Value));
                }
            }
            return xml.Append("</xml>").ToString();
        }

        /// <summary>
        /// name=value&amp;… in name order, leaving out sign and empty values (the text that is signed).
        /// </summary>
        public string ToUrl()
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                if (pair.Value == null)
                {
                    throw new WxPayException("WxPayData field " + pair.Key + " is null");
                }
                string text = Text(pair.Value);
                if (pair.Key != "sign" && text != "")
                {
                    parts.Add(pair.Key + "=" + text);
                }
            }
            return string.Join("&", parts);
        }

        public string ToJson()
        {
            return LitJson.JsonMapper.ToJson(m_values);
        }

        public string ToPrintStr()
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                parts.Add(pair.Key + "=" + Text(pair.Value));
            }
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Signature with the key from appSettings WxPayKey.
        /// </summary>
        public string MakeSign()
        {
            return Sign(WxPayApi.Key);
        }

        public string MakeSign_APP(string key)
        {
            return Sign(key);
        }

        internal string Sign(string key)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(ToUrl() + "&key=" + key));
                StringBuilder sign = new StringBuilder();
                foreach (byte b in hash)
                {
                    sign.Append(b.ToString("X2"));
                }
                return sign.ToString();
            }
        }

        /// <summary>
        /// Takes the fields of a WeChat Pay XML message (all as text). When return_code is SUCCESS
        /// the message must carry a sign made with key, else WxPayException.
        /// </summary>
        internal SortedDictionary<string, object> Parse(string xml, string key)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node is XmlElement)
                {
                    m_values[node.Name] = node.InnerText;
                }
            }
            if (Text(GetValue("return_code")) == "SUCCESS")
            {
                if (!IsSet("sign"))
                {
                    throw new WxPayException("WxPayData sign is missing");
                }
                if (GetValue("sign").ToString() != Sign(key))
                {
                    throw new WxPayException("WxPayData sign is wrong");
                }
            }
            return m_values;
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
