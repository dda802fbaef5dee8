/*
 * Carries the fields returned for an app payment request and formats them as labelled lines.
 */
using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 微信返回接口类
    /// </summary>
    public class WXAppPayReq
    {
        public string appId { get; set; }     //应用ID
        public string partnerId { get; set; } //商家号
        public string prepayId { get; set; }  //预付款ID
        public string packageValue { get; set; }  //扩展字段 
        public string nonceStr { get; set; }  //随机字符串
        public string timeStamp { get; set; } //时间戳
        public string sign { get; set; }      //签名
        /// <summary>
        /// Lowercase toString is a separate method, not an override, so ToString() never calls it.
        /// A null field prints as an empty value after its label, e.g. "appId:\npartnerId:...".
        /// </summary>
        public string toString()
        {
            return "appId:" + appId + "\npartnerId:" + partnerId + "\nprepayId:" + prepayId + "\npackageValue:" + packageValue + "\nnonceStr:" + nonceStr + "\ntimeStamp:" + timeStamp + "\nsign:" + sign;
        }
    }
}
