using Common;
using System.ComponentModel.DataAnnotations;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 请求计算费率返回
    /// </summary>
    public class return_equip_auth
    {
        /// <summary>
        /// 运营商设备交易流水号
        /// </summary>
        [StringLength(27)]
        public string EquipAuthSeq { get; set; }
        /// <summary>
        /// 枪编号
        /// </summary>
        public string ConnectorID { get; set; }
        /// <summary>
        /// 校验结果
        /// </summary>
        public int SuccStat { get; set; }

        /// <summary>
        /// 失败原因
        /// </summary>
        public EnumEquipAuthReason FailReason { get; set; }
    }
}
