using System.Web;

namespace wxWebAPI.Models.cardapplet
{
    /// <summary>
    /// 卡片充值
    /// </summary>
    public class CardCharge
    {
        /// <summary>
        /// 卡ID
        /// </summary>
        public string cardid { get; set; }

        /// <summary>
        /// 充电桩编码
        /// </summary>
        public string deviceCode { get; set; }

        /// <summary>
        /// 充值金额(分)
        /// </summary>
        public int overmoney { get; set; }

        /// <summary>
        /// 用户token
        /// </summary>
        public string userToken { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string nickName { get; set; }

        /// <summary>
        /// Log line for a top-up; overmoney is shown as raw fen, so 1000 means 10 yuan, and
        /// userToken is left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("cardid = {0} devicecode={1} overmoney = {2} nickname = {3}", this.cardid, this.deviceCode, this.overmoney, this.nickName);
        }
    }
}
