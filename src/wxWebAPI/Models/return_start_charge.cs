using Common;
using System.ComponentModel.DataAnnotations;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Start-charge reply. FailReason is meaningful only when SuccStat reports failure.
    /// </summary>
    public class return_start_charge
    {
        /// <summary>
        /// 设备运营商交易流水号
        /// </summary>
        public string StartChargeSeq { get; set; }


        /// <summary>
        /// 启动失败类型
        /// </summary>
        public int StartChargeSeqStat { get; set; }


        /// <summary>
        /// 枪口编号
        /// </summary>
        public string ConnectorID { get; set; }

        /// <summary>
        /// 发送结果标识
        /// </summary>
        public int SuccStat { get; set; }

        /// <summary>
        /// 启动失败原因
        /// </summary>
        public EnumStartFailReason FailReason { get; set; }
    }
}
