using System.Web;

namespace wxWebAPI.Models.cardapplet
{
    /// <summary>
    /// 实体卡申请接口
    /// </summary>
    public class CardOfApply
    {
        /// <summary>
        /// 充电桩编码
        /// </summary>
        public string deviceCode { get; set; }

        /// <summary>
        /// 用户token
        /// </summary>
        public string userToken { get; set; }

        /// <summary>
        /// 车牌号
        /// </summary>
        public string carPlate { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 卡类型
        /// </summary>
        public string cardType { get; set; }
    }
}
