/*
 * Carries the phone number, device ID and client hash that APPLogin checks against the stored
 * code.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// APP会员登录请求
    /// </summary>
    public class APP_Login
    {
        public string PhoneNum { get; set; }
        public string DeviceID { get; set; }
        public string MD5 { get; set; }
    }
}
