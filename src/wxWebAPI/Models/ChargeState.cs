using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Live charging snapshot.
    /// </summary>
    public class ChargeState
    {
        /// <summary>
        /// 电量
        /// </summary>
        public double SOC { get; set; }
        /// <summary>
        /// 枪号
        /// </summary>
        public int GunState { get; set; }
        /// <summary>
        /// 设备处于充电状态
        /// </summary>
        public string DeviceCode { get; set; }

        /// <summary>
        /// Name of the station the device sits at.
        /// </summary>
        public string stationname { get; set; }

        /// <summary>
        /// 剩余时间
        /// </summary>
        public string remainingTime { get; set; }

    }
}
