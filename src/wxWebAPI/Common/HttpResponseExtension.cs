/*
 * Wraps a JObject as the UTF-8 application/json body of a new HttpResponseMessage, which keeps
 * that type's default 200 OK status.
 */
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Text;

namespace wxWebAPI.Common
{
    public class HttpResponseExtension
    {
        public static HttpResponseMessage toResponse(JObject jObj)
        {

            HttpResponseMessage response = new HttpResponseMessage() {Content = new StringContent(jObj.ToString(), Encoding.GetEncoding("UTF-8"), "application/json")};
            return response;
        }

    }
}
