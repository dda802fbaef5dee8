using System;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 设备与类型映射表
    /// </summary>
    public class device_model
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 设备编号
        /// </summary>
        public string JKID { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string JKName { get; set; }

        /// <summary>
        /// 站点编号
        /// </summary>
        public string stationId { get; set; }

        /// <summary>
        /// 站点名称
        /// </summary>
        public string stationName { get; set; }

        /// <summary>
        /// 设备型号
        /// </summary>
        public string model { get; set; }

        /// <summary>
        /// 设备型号名称
        /// </summary>
        public string modelName { get; set; }

        /// <summary>
        /// 公司
        /// </summary>
        public string companyId { get; set; }

        /// <summary>
        /// 记录时间
        /// </summary>
        public DateTime recordTime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string notes { get; set; }
        /// <summary>
        /// Specification of the pile model, matched by model.
        /// </summary>
        public lco_pile deviceModel { get; set; }
    }
}
