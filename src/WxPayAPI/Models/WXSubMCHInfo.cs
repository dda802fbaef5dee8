using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 微信子商户信息（Redis "SubMCH"）
    /// </summary>
    public class WXSubMCHInfo
    {
        //子商户号
        public string MCHID { get; set; }
        //小程序appid
        public string MINA_APPID { get; set; }
        public string MINA_APPSECRET { get; set; }
    }
}
