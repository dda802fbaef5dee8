/*
 * What a mini-program sends to start a payment: its app id and name, the login code, the company
 * and device, the amount, the payer's nickname and phone, the client IP and the user token.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 小程序支付参数
    /// </summary>
    public class WXMINAPayParameter
    {
        public string APPID { get; set; }
        public string AppName { get; set; }
        public string code { get; set; }
        public string companyID { get; set; }
        public string deviceCode { get; set; }
        //支付金额（分）
        public int fee { get; set; }
        public string nickName { get; set; }
        public string phone { get; set; }
        public string spbillCreateIp { get; set; }
        public string userToken { get; set; }
    }
}
