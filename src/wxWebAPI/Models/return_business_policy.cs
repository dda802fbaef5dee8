using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 查询计费策略
    /// </summary>
    public class return_business_policy
    {
        /// <summary>
        /// 设备运营商
        /// </summary>
        [StringLength(27)]
        public string EquipBizSeq { get; set; }

        /// <summary>
        /// 枪口编码
        /// </summary>
        public string ConnectorID { get; set; }

        /// <summary>
        /// 发送结果标识
        /// </summary>
        public int SuccStat { get; set; }

        /// <summary>
        /// 查询失败原因
        /// </summary>
        public int FailReason { get; set; }

        /// <summary>
        /// 总计费总时段数
        /// </summary>
        public int SumPeriod { get; set; }

        /// <summary>
        /// 这里面是按照费率发送变化发送的价格开始时间点。比如 0点，1点，3点，8点等其中每个月的电费、服务费是不一样的
        /// 客户端在计算时，取当前时间，拿这个时间个价格开始时间点比较，最相近的就是当前使用的费率。
        /// </summary>
        public List<policyInfo> PolicyInfos { get; set; }
    }

    /// <summary>
    /// One tariff period. It applies from StartTime until the next entry's StartTime.
    /// </summary>
    public class policyInfo
    {
        /// <summary>
        /// 价格开始时间(HH:MM)
        /// </summary>
        [StringLength(6)]
        public string StartTime { get; set; }

        /// <summary>
        /// 电价值
        /// </summary>
        public float ElecPrice { get; set; }

        /// <summary>
        /// 服务费价值
        /// </summary>
        public float SevicePrice { get; set; }
    }


    /// <summary>
    /// Charge status push. ElecMoney plus SeviceMoney is expected to make up TotalMoney, and
    /// ChargeDetails should hold SumPeriod entries.
    /// </summary>
    public class return_charge_status
    {
        /// <summary>
        /// 设备运营商交易流水号
        /// </summary>
        [StringLength(27)]
        public string StartChargeSeq { get; set; }

        /// <summary>
        /// 发送结果标识
        /// </summary>
        public int StartChargeSeqStat { get; set; }

        /// <summary>
        /// 枪口ID
        /// </summary>
        public string ConnectorID { get; set; }

        /// <summary>
        /// 枪口状态
        /// </summary>
        public int ConnectorStatus { get; set; }

        /// <summary>
        /// A相电流
        /// </summary>
        public float CurrentA { get; set; }

        /// <summary>
        /// B相电流
        /// </summary>
        public float CurrentB { get; set; }

        /// <summary>
        /// C相电流
        /// </summary>
        public float CurrentC { get; set; }

        /// <summary>
        /// A相电压
        /// </summary>
        public float VoltageA { get; set; }

        /// <summary>
        /// B相电压
        /// </summary>
        public float VoltageB { get; set; }

        /// <summary>
        /// C相电压
        /// </summary>
        public float VoltageC { get; set; }

        /// <summary>
        /// 剩余电量
        /// </summary>
        public float Soc { get; set; }

        /// <summary>
        /// 充电开始时间
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// 充电结束时间
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// 总耗电量
        /// </summary>
        public float TotalPower { get; set; }

        /// <summary>
        /// 充电费金额单位
        /// </summary>
        public float ElecMoney { get; set; }

        /// <summary>
        /// 服务费金额单位分
        /// </summary>
        public float SeviceMoney { get; set; }

        /// <summary>
        /// 总金额单位分
        /// </summary>
        public float TotalMoney { get; set; }

        /// <summary>
        /// 总计费总时段数
        /// </summary>
        public int SumPeriod { get; set; }

        /// <summary>
        /// 分时间段充电明细数组
        /// </summary>
        public List<ChargeDetails> ChargeDetails { get; set; }

        /// <summary>
        /// 充电开始方式
        /// </summary>
        public int StartChargeByCard { get; set; }

        /// <summary>
        /// 卡交易流水号
        /// </summary>
        public string StartChargeByCardSeq { get; set; }
    }

    /// <summary>
    /// One tariff slice of a session. DetailElecMoney is roughly DetailPower times ElecPrice. For
    /// example, 10 kWh at 80 per kWh gives 800.
    /// </summary>
    public class ChargeDetails
    {
        /// <summary>
        /// 本时段开始时间
        /// </summary>
        public string DetailStartTime { get; set; }

        /// <summary>
        /// 本时段结束时间
        /// </summary>
        public string DetailEndTime { get; set; }

        /// <summary>
        /// 电价值单位分
        /// </summary>
        public float ElecPrice { get; set; }

        /// <summary>
        /// 服务费价值单位分
        /// </summary>
        public float SevicePrice { get; set; }

        /// <summary>
        /// 本时段总耗电量
        /// </summary>
        public float DetailPower { get; set; }

        /// <summary>
        /// 本时段电费
        /// </summary>
        public float DetailElecMoney { get; set; }

        /// <summary>
        /// 本时段服务费
        /// </summary>
        public float DetailSeviceMoney { get; set; }
    }
}
