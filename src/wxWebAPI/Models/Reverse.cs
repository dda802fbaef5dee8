using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Gun reservation request; the gun is identified by its MAC in unique_code, and usertoken ties
    /// the reservation to a user.
    /// </summary>
    public class Reverse
    {
        /// <summary>
        /// 枪mac
        /// </summary>
        public string unique_code { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string comments { get; set; }

        /// <summary>
        /// 用户token
        /// </summary>
        public string usertoken { get; set; }

        /// <summary>
        /// 用户昵称
        /// </summary>
        public string nickname { get; set; }

        /// <summary>
        /// 桩编号
        /// </summary>
        public string stationid { get; set; }
    }

    /// <summary>
    /// Cancels a reservation; a record is matched by user token, gun MAC and RecordTime, with the
    /// time passed as a string.
    /// </summary>
    public class deleteReverse
    {
        /// <summary>
        /// 用户token，也需要
        /// </summary>
        public string usertoken { get; set; }

        /// <summary>
        /// 数据的添加时间
        /// </summary>
        public string RecordTime { get; set; }

        /// <summary>
        /// 枪的mac地址
        /// </summary>
        public string unique_code { get; set; }
    }
}
