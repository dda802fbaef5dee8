using Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 监控数据的返回类
    /// </summary>
    public class MonitorData
    {
        /// <summary>
        /// 充电桩编号
        /// </summary>
        public string pileNumber { get; set; }

        /// <summary>
        /// 充电桩名称
        /// </summary>
        public string pileName { get; set; }

        /// <summary>
        /// 监控ID
        /// </summary>
        public string JKID { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        public string JKKeyCode { get; set; }

        /// <summary>
        /// 监控类型(0-小)
        /// </summary>
        public int JkType { get; set; }

        /// <summary>
        /// 程序名
        /// </summary>
        public global::Common.EnumAppName app { get; set; }

        /// <summary>
        /// 数据的接收时间用此时间判断设备是否离线
        /// </summary>
        public DateTime LastSuccessTime { get; set; }

        /// <summary>
        /// 枪状态信息
        /// </summary>
        public List<GunStatusInfo> gunRows { get; set; }
    }
    /// <summary>
    /// Gun status row. It also carries the occupying user's name, phone and app while the gun is in
    /// use.
    /// </summary>
    public class GunStatusInfo
    {
        /// <summary>
        /// 枪口ID
        /// </summary>
        public string gun_id { get; set; }

        /// <summary>
        /// 充电枪编号
        /// </summary>
        public string gun_code { get; set; }

        /// <summary>
        /// 枪类型
        /// </summary>
        public int gun_type { get; set; }

        /// <summary>
        /// 枪状态
        /// </summary>
        public int status_type { get; set; }

        /// <summary>
        /// ＳＯＣ(100-%)
        /// </summary>
        public int gun_soc { get; set; }

        /// <summary>
        /// 实时电流(实际除100)
        /// </summary>
        public double current { get; set; }

        /// <summary>
        /// 实时电压(实际除10)
        /// </summary>
        public double voltage { get; set; }

        /// <summary>
        /// 功率
        /// </summary>
        public double power { get; set; }

        /// <summary>
        /// 充电剩余时间
        /// </summary>
        public string chargeRemainingTime { get; set; }

        /// <summary>
        /// 充电接口
        /// </summary>
        public string ChargeInterface { get; set; }


        /// <summary>
        /// Supply power, voltage and auxiliary power type given as text.
        /// </summary>
        public string provisionPower { get; set; }

        public string provisionVoltage { get; set; }

        public string AuxiliaryPowerType { get; set; }

        /// <summary>
        /// 是否收藏
        /// </summary>
        public int Iscollect { get; set; }

        /// <summary>
        /// 最后一次更新的时间用此时间判断枪是否离线
        /// </summary>
        public DateTime LastUpdateTime { get; set; }
        /// <summary>
        /// 枪类型
        /// </summary>
        public string terminalType { get; set; }
        /// <summary>
        /// 充电站名称
        /// </summary>
        public string stationName { get; set; }


        //占用
        /// <summary>
        /// 用户昵称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 1-吉快 2-易济
        /// </summary>
        public int app { get; set; }
        /// <summary>
        /// 用户账号
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 使用时间
        /// </summary>
        public string LastUseTime { get; set; }
    }
}
