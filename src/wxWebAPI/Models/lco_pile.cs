namespace wxWebAPI.Models
{
    /// <summary>
    /// 充电桩类型
    /// </summary>
    public class lco_pile
    {
        /// <summary>
        /// Specification sheet for a pile model. Every value is free text with units taken from the
        /// comments, so none of it should be parsed as a number without checking.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 充电桩型号
        /// </summary>
        public string model { get; set; }
        /// <summary>
        /// 充电桩名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 充电桩类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 功率等级(kW)
        /// </summary>
        public string powerGrade { get; set; }
        /// <summary>
        /// 输入电压额定等级(VDC)
        /// </summary>
        public string voltageLevel { get; set; }
        /// <summary>
        /// 输入电压范围(VDC)
        /// </summary>
        public string inputVoltage { get; set; }
        /// <summary>
        /// 额定输入电流(A)
        /// </summary>
        public string inputCurrent { get; set; }
        /// <summary>
        /// 功率因数
        /// </summary>
        public string powerFactor { get; set; }
        /// <summary>
        /// 电流谐波总畸变率
        /// </summary>
        public string THDi { get; set; }
        /// <summary>
        /// 输出直流电压(VDC)
        /// </summary>
        public string DCOutputVoltage { get; set; }
        /// <summary>
        /// 输出直流电流(A)
        /// </summary>
        public string DCOutputCurrent { get; set; }
        /// <summary>
        /// 额定输出功率(kW)
        /// </summary>
        public string DCOutputPower { get; set; }
        /// <summary>
        /// 输出交流相电压(VAC)
        /// </summary>
        public string ACOutputVoltage { get; set; }
        /// <summary>
        /// 输出交流相电流(A)
        /// </summary>
        public string ACOutputCurrent { get; set; }
        /// <summary>
        /// 额定输出功率(kW)
        /// </summary>
        public string ACOutputPower { get; set; }
        /// <summary>
        /// 稳压精度
        /// </summary>
        public string stabilizedVoltagePrecision { get; set; }
        /// <summary>
        /// 稳流精度
        /// </summary>
        public string stabilizedCurrentPrecision { get; set; }
        /// <summary>
        /// 均流不平衡度
        /// </summary>
        public string powerDistribution { get; set; }
        /// <summary>
        /// BMS辅助电源来源
        /// </summary>
        public string BMSAuxiliarySource { get; set; }
        /// <summary>
        /// 效率
        /// </summary>
        public string efficiency { get; set; }
        /// <summary>
        /// 待机功率(kW)
        /// </summary>
        public string standbyPower { get; set; }
        /// <summary>
        /// 防护等级
        /// </summary>
        public string protectLevel { get; set; }
        /// <summary>
        /// 启动方式
        /// </summary>
        public string startupMode { get; set; }
        /// <summary>
        /// 显示
        /// </summary>
        public string display { get; set; }
        /// <summary>
        /// 充电接口
        /// </summary>
        public string ChargingInterface { get; set; }
        /// <summary>
        /// 通信接口
        /// </summary>
        public string communicationInterface { get; set; }
        /// <summary>
        /// 工作温度(℃)
        /// </summary>
        public string workingTemperature { get; set; }
        /// <summary>
        /// 相对湿度
        /// </summary>
        public string relativeHumidity { get; set; }
        /// <summary>
        /// 海拔(m)
        /// </summary>
        public string altitude { get; set; }
        /// <summary>
        /// 尺寸(mm)
        /// </summary>
        public string size { get; set; }
        /// <summary>
        /// 重量(kg)
        /// </summary>
        public string weight { get; set; }
        /// <summary>
        /// 恒功率范围
        /// </summary>
        public string ConstantPowerRange { get; set; }
        /// <summary>
        /// 备用1
        /// </summary>
        public string obligate1 { get; set; }
        /// <summary>
        /// 备用2
        /// </summary>
        public string obligate2 { get; set; }
        /// <summary>
        /// 备用3
        /// </summary>
        public string obligate3 { get; set; }
    }
}
