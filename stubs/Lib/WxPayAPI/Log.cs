// Stand-in for the WeChat Pay SDK class WxPayAPI.Log, written from its callers in this project:
// appends "time LEVEL [type] content" lines to App_Data/logs/WxPay_yyyyMMdd.log under the
// application's base directory.
using System;
using System.IO;

namespace WxPayAPI
{
    public static class Log
    {
        private static readonly object locker = new object();

        public static void Debug(string type, string content)
        {
            Write("DEBUG", type, content);
        }

        public static void Info(string type, string content)
        {
            Write("INFO", type, content);
        }

        public static void Error(string type, string content)
        {
            Write("ERROR", type, content);
        }

        private static void Write(string level, string type, string content)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "logs");
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}{4}", DateTime.Now, level, type, content, Environment.NewLine);
            lock (locker)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "WxPay_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), line);
            }
        }
    }
}
