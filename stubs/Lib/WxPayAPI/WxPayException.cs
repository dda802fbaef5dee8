// Stand-in for the WeChat Pay SDK class WxPayAPI.WxPayException, written from its callers in this
// project: the exception thrown when a WeChat Pay call or reply is not usable.
using System;

namespace WxPayAPI
{
    public class WxPayException : Exception
    {
        public WxPayException(string msg) : base(msg)
        {
        }
    }
}
