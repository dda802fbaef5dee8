using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Fees as display strings.
    /// </summary>
    public class ChargeFee
    {
        /// <summary>
        /// 服务费
        /// </summary>
        public string ServiceFee { get; set; }
        /// <summary>
        /// 充电费
        /// </summary>
        public string ElectricityFee { get; set; }
    }
}
