using System;
using System.Collections.Generic;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 故障
    /// </summary>
    public class Fault
    {
        /// <summary>
        /// 故障编号
        /// </summary>
        public string unique_code { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string userid { get; set; }
        /// <summary>
        /// 照片
        /// </summary>
        public List<string> Images { get; set; }
        /// <summary>
        /// 投诉内容
        /// </summary>
        public string Comments { get; set; }
        /// <summary>
        /// 处理状态
        /// </summary>
        public int State { get; set; }
        /// <summary>
        /// 评分
        /// </summary>
        public int Rate { get; set; }
        /// <summary>
        /// 支持数量
        /// </summary>
        public string support { get; set; }
        /// <summary>
        /// 故障信息的记录时间
        /// </summary>
        public DateTime RecordTime { get; set; }
        /// <summary>
        /// 公司编号
        /// </summary>
        public string CompanyID { get; set; }
        /// <summary>
        /// 部门编号
        /// </summary>
        public int DepartmentID { get; set; }
        /// <summary>
        /// 充电站编号
        /// </summary>
        public string stationid { get; set; }
        /// <summary>
        /// 充电站名称
        /// </summary>
        public string stationname { get; set; }

        /// <summary>
        /// 处理人
        /// </summary>
        public string initiators { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public string picture { get; set; }
        /// <summary>
        /// 图片数组
        /// </summary>
        public string image_path { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string Auditing { get; set; }

        /// <summary>
        /// Company flag.
        /// </summary>
        public int iscompany { get; set; }
        /// <summary>
        /// 是否存在审核人
        /// </summary>
        public int isexist { get; set; }
        /// <summary>
        /// 流程表
        /// </summary>
        public List<require> require { get; set; }
    }

    /// <summary>
    /// 流程
    /// </summary>
    public class require
    {
        /// <summary>
        /// 故障编号
        /// </summary>
        public string unique_code { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string comments { get; set; }
        /// <summary>
        /// 处理人
        /// </summary>
        public string initiators { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public DateTime RecordTime { get; set; }
        /// <summary>
        /// 用户编号
        /// </summary>
        public string userid { get; set; }
    }
}
