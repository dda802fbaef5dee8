using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 实时数据（Redis "RealDataList"，键为 deviceid|signalid）
    /// </summary>
    public class ServiceRealDataInfo
    {
        public double Value { get; set; }
        //值的含义，如汽车VIN码
        public string Meanings { get; set; }
    }
}
