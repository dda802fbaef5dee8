/*
 * Provides JSON helpers: DataContract-based conversion between objects and strings, and a signing
 * routine for order requests. makeOrderRequest turns a JObject into a key map, sortdic flattens it
 * into a key=value& string in ordinal key order, leaving out "sign" and empty values, and then
 * appends a fixed key string. The MD5 of that text is returned as 32 uppercase hex characters.
 * ComparerString supplies the ordinal ordering that sortdic relies on.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace wxWebAPI.Common
{
    /// <summary>
    /// 针对JSON相关的工具类
    /// </summary>
    public class JsonUtil
    {
        /// <summary>
        /// 序列化对象为json 
        /// </summary>
        /// <typeparam name="T">序列化对象类型</typeparam>
        /// <param name="obj">序列化对象值</param>
        /// <returns>json</returns>
        public static string ObjectToJson<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                // The serializer writes UTF-8 JSON bytes into the stream, so decoding them with
                // UTF8 gives back the text.
                serializer.WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// json转对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public static T JsonToObject<T>(String jsonStr)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            // The serializer reads bytes, so the text is encoded as UTF-8 first; JSON that does
            // not fit T's contract makes ReadObject throw.
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr)))
            {
                T jsonObject = (T)serializer.ReadObject(ms);
                return jsonObject;
            }
        }

        /// <summary>
        /// md5摘要算法
        /// </summary>
        /// <param name="json">待摘要的json字符串</param>
        /// <param name="md5Key">密钥</param>
        /// <returns>摘要值</returns>
        public static String makeOrderRequest(JObject json, String md5Key)
        {
            // 对json串排序
            SortedDictionary<String, Object> paramsMap = new SortedDictionary<String, Object>();

            // This replaces the empty map created above; Json.NET fills a new map from the
            // JObject's text. For example, {"b":"2","a":"1","sign":"x","c":""} is signed as
            // "a=1&b=2" followed by the key string.
            paramsMap = JsonConvert.DeserializeObject<SortedDictionary<String, Object>>(json.ToString());
            String urlParamSource = sortdic(paramsMap);
           
            // 使用MD5加密
            MD5 md5 = MD5.Create();
            byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(urlParamSource));
            StringBuilder sb = new StringBuilder();
            
            foreach (byte item in data)
            {
                // "x2" always gives two digits per byte, and the later ToUpper turns, for example,
                // "0a" into "0A".
                sb.Append(item.ToString("x2"));
            }
            
            String result = sb.ToString().ToUpper();
            return result;
        }

        /// <summary>
        /// json转换为字典类型数据
        /// </summary>
        /// <param name="jsonData">json字符串</param>
        /// <returns>sortdic</returns>
        private static SortedDictionary<String, Object> JsonToDictionary(String jsonData)
        {

            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            try
            {
                return jsonSerializer.Deserialize<SortedDictionary<String, Object>>(jsonData);
            }
            catch (Exception e)
            {

                // Any deserialization failure is rethrown as a plain Exception that carries only
                // the original message, so the original exception type and stack trace are lost.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// 根据sort签名字符
        /// </summary>
        /// <param name="paramsMap">待加密参数串</param>
        /// <returns>排序后的字符串</returns>
        public static String sortdic(SortedDictionary<String, Object> paramsMap)
        {
            // 按key进行排序
           
            Dictionary<String, Object> sortedParams = paramsMap.OrderBy(x => x.Key, new ComparerString()).ToDictionary(x => x.Key, y => y.Value);

            // The entries above were re-sorted with an ordinal comparison because
            // SortedDictionary's default string comparer follows the current culture; in ordinal
            // order "B" (66) comes before "a" (97).
            StringBuilder original = new StringBuilder();
            // 拼接时，不包括最后一个&字符
           
            foreach (KeyValuePair<string, object> param in sortedParams)
            {
                // The sign field is never part of the text that gets signed.
                if (param.Key == "sign")
                {
                    continue;
                }

                // 如果值为空，则跳过
                if (param.Value == null || string.IsNullOrEmpty(param.Value.ToString()))
                {
                    continue;
                }

                String value = param.Value.ToString();

                // With the example {b:2, a:1, sign:x, c:""}, the builder holds "a=1&b=2&" after
                // the loop.
                original.Append(param.Key + "=" + value + "&");
            }

            // 去掉最后一个&
            String urlParamSource = original.ToString().Substring(0, original.ToString().Length - 1) + "YOUR_SIGN_SECRET_KEY";
            // At least one entry must pass the filters; if none does, the Substring above gets
            // length -1 and throws ArgumentOutOfRangeException.
            return urlParamSource;
        }

        public class ComparerString : IComparer<String>
        {
            public int Compare(String x,String y)
             {

                // Ordinal comparison orders strings by UTF-16 code unit values, regardless of
                // culture, so the same keys always produce the same order on every machine.
                return String.CompareOrdinal(x, y);
             }

        }
    }
}
