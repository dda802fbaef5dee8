// Stand-in for the WeChat Pay SDK class WxPayAPI.HttpService, written from its callers in this
// project: HTTP GET and POST with HttpWebRequest, returning the reply body as UTF-8 text.
// No client certificate is available here: a request that asks for one is sent without it and
// this is logged.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace WxPayAPI
{
    public static class HttpService
    {
        /// <summary>
        /// POST an XML body; timeout is in seconds. appname chose the client certificate.
        /// </summary>
        public static string Post(string xml, string url, bool isUseCert, int timeout, string appname = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = timeout * 1000;
            request.ContentType = "text/xml";
            if (isUseCert)
            {
                Log.Info("HttpService", string.Format("no client certificate available (appname={0}), {1} is sent without one", appname, url));
            }
            return Send(request, xml);
        }

        /// <summary>
        /// POST a JSON body with extra headers; timeout is in milliseconds. Returns null when the
        /// request fails (the caller retries on null).
        /// </summary>
        public static string Post(string data, string url, Dictionary<string, string> headers, int timeout)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Timeout = timeout;
                request.ContentType = "application/json";
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }
                }
                return Send(request, data);
            }
            catch (WebException e)
            {
                Log.Error("HttpService", string.Format("POST {0} failed: {1}", url, e.Message));
                return null;
            }
        }

        public static string Get(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            return Send(request, null);
        }

        private static string Send(HttpWebRequest request, string body)
        {
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
