namespace wxWebAPI.Models
{
    /// <summary>
    /// 设备表（Redis "DeviceByDeviceCode"）
    /// </summary>
    public class cfg_device
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public string deviceid { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public int devicetype { get; set; }
        /// <summary>
        /// 子设备类型
        /// </summary>
        public int subdevicetype { get; set; }
    }
}
