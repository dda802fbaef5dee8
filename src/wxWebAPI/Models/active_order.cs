using System;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 充电中订单表（实时订单）
    /// </summary>
    public class active_order
    {
        public int id { get; set; }

        /// <summary>
        /// 设备编号
        /// </summary>
        public string devicecode { get; set; }

        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderid { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public string userid { get; set; }

        /// <summary>
        /// 连接时间
        /// </summary>
        public DateTime? connecttime { get; set; }

        /// <summary>
        /// 命令时间
        /// </summary>
        public DateTime? commandtime { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? starttime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? endtime { get; set; }

        /// <summary>
        /// 开始SOC
        /// </summary>
        public int? startsoc { get; set; }

        /// <summary>
        /// 结束SOC
        /// </summary>
        public int? endsoc { get; set; }

        /// <summary>
        /// 前向电能
        /// </summary>
        public double? forwardpower { get; set; }

        /// <summary>
        /// 反向电能
        /// </summary>
        public double? reversepower { get; set; }

        /// <summary>
        /// 站点编号
        /// </summary>
        public string stationcode { get; set; }


        /// <summary>
        /// 0-启动，1-运行中，2-结束
        /// </summary>
        public int canid { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string cardid { get; set; }

        /// <summary>
        /// VIN码
        /// </summary>
        public string vin { get; set; }

        /// <summary>
        /// 0-按时长 1-按电量 2-按金额
        /// </summary>
        public int chargetype { get; set; }

        /// <summary>
        /// 限定功率
        /// </summary>
        public double? limitpower { get; set; }

        /// <summary>
        /// 充电方式：1-自动 2-按传输时间 3-电量变化
        /// </summary>
        public int chargeway { get; set; }

        /// <summary>
        /// 结束原因
        /// </summary>
        public int endreason { get; set; }

        /// <summary>
        /// Not nullable, so a null column here cannot be mapped.
        /// </summary>
        public double power { get; set; }

        /// <summary>
        /// 充电策略
        /// </summary>
        public string chargestrategy { get; set; }

        /// <summary>
        /// 充电计量
        /// </summary>
        public string chargepower { get; set; }

        /// <summary>
        /// 放电策略
        /// </summary>
        public string dischargestrategy { get; set; }

        /// <summary>
        /// 放电计量
        /// </summary>
        public string dischargepower { get; set; }
    }
}
