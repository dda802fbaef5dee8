using System.Collections.Generic;
using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Gun counts per station, broken down by gun type.
    /// </summary>
    public class StationGunState
    {
        public string stationId { get; set; }
        public string stationName { get; set; }
        public int gunNum { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime { get; set; }
        public List<gunState> gunState { get; set; }
        
    }
    /// <summary>
    /// 枪的状态信号
    /// </summary>
    public class gunState
    {
        /// <summary>
        /// 枪的类型1.直流,2.交流
        /// </summary>
        public string GunType { get; set; }
        /// <summary>
        /// 枪数
        /// </summary>
        public int GunNum { get; set; }
        /// <summary>
        /// 充电中的枪数
        /// </summary>
        public int chargeingGun { get; set; }
        /// <summary>
        /// 已连接枪数
        /// </summary>
        public int connetGun { get; set; }
        /// <summary>
        /// 故障枪数
        /// </summary>
        public int breakdownGun { get; set; }
        /// <summary>
        /// 空闲枪数
        /// </summary>
        public int idleGun { get; set; }
        /// <summary>
        /// 离线枪数
        /// </summary>
        public int offlineGun { get; set; }
    }
    
}
