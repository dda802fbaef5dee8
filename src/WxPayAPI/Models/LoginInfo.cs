/*
 * Carries a mini-program login: the code, operator ID and app name sent in, plus the token and
 * login time.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 小程序登录信息
    /// </summary>
    public class LoginInfo
    {
        //小程序登录code
        public string Code { get; set; }
        public string CompanyID { get; set; }
        public string appName { get; set; }

        public string Token { get; set; }
        //登录时间
        public DateTime Timestamp { get; set; }
    }
}
