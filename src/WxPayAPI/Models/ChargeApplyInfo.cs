/*
 * Holds one charge-control request: the station, device, user and order it concerns, and the
 * charge and discharge strategy lists, each paired with a count field.
 */
using System;
using System.Collections.Generic;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 充电控制申请（发给充电控制接口）
    /// </summary>
    public class ChargeApplyInfo
    {
        //控制指令ID，5001开始充电，5003停止充电
        public int ControlID { get; set; }
        public string MarkID { get; set; }
        public string StationCode { get; set; }
        public string DeviceCode { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string OrderID { get; set; }
        //开始方式
        public int ChargeType { get; set; }
        public int Value { get; set; }
        public string ValueDes { get; set; }
        public int Arrearage { get; set; }
        public double CommonBalance { get; set; }
        public int ChargeCount { get; set; }
        /// <summary>
        /// ChargeCount and DischargeCount sit beside these lists, and nothing here keeps them equal
        /// to the list lengths.
        /// </summary>
        public List<StrategyInfo> ChargeList { get; set; }
        public int DischargeCount { get; set; }
        public List<StrategyInfo> DischargeList { get; set; }
    }
}
