/*
 * Carries operator id, data payload, time stamp, sequence and signature strings for one exchange.
 */
namespace wxWebAPI.Models
{
    /// <summary>
    /// 运营商数据头，包含基础数据，适用于所有接口
    /// </summary>
    public class HeaderData
    {
        public string OperatorID { get; set; }
        public string Data { get; set; }
        public string TimeStamp { get; set; }
        public string Seq { get; set; }
        public string Sig { get; set; }
        /// <summary>
        /// Prints only OperatorID and Data, separated by a comma and CRLF. TimeStamp, Seq and Sig
        /// are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("OperatorID={0},\r\n Data={1}",OperatorID,Data);
        }
    }
}
