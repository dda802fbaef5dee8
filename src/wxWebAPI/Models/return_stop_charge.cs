using Common;
using System.ComponentModel.DataAnnotations;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Stop reply. FailReason is a raw int here, unlike the enum used in the start reply.
    /// </summary>
    public class return_stop_charge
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
        /// 发送结果标识
        /// </summary>
        public int SuccStat { get; set; }
        /// <summary>
        /// 启动失败原因
        /// </summary>
        public int FailReason { get; set; }        
    }
}
