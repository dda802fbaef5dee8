/*
 * Holds a card payment's card id, user token, nickname, app id and int fee, with no logic.
 */
using System.Web;

namespace wxWebAPI.Models.cardapplet
{
    public class cardPayParam
    {
        /// <summary>
        /// 会员卡id
        /// </summary>
        public string cardid { get; set; }
        public string userToken { get; set; }
        public string nickname { get; set; }
        public string APPID { get; set; }
        public int fee { get; set; }
    }
}
