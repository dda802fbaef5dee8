/*
 * Serves both as the send-code request (phone number, request time and hash) and as the record
 * stored for each phone in Redis "PIN".
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 验证码（发送请求，及Redis "PIN"中保存的验证码）
    /// </summary>
    public class PINInfo
    {
        public string PhoneNum { get; set; }
        public string RequestTime { get; set; }
        public string MD5 { get; set; }
        //验证码
        public string PIN { get; set; }
        //最后一次发送时间
        public DateTime? LastSendTime { get; set; }
        //当天已发送次数
        public int SendCount { get; set; }
    }
}
