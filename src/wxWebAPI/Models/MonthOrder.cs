namespace wxWebAPI.Models
{
    /// <summary>
    /// 当月充电最多的前三的充电站实体类
    /// </summary>
    public class MonthOrder
    {
        /// <summary>
        /// 充电站名称
        /// </summary>
        public string stationname { get; set; }
        /// <summary>
        /// 充电站ID
        /// </summary>
        public string stationid { get; set; }
        /// <summary>
        /// 充电次数
        /// </summary>
        public int num { get; set; }
        /// <summary>
        /// 经度
        /// </summary>
        public double Longitude { get; set; }
        /// <summary>
        /// 纬度
        /// </summary>
        public double Latitude { get; set; }
    }
}
