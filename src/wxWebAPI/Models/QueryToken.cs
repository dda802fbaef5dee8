namespace wxWebAPI.Models
{
    /// <summary>
    /// 查询token
    /// </summary>
    public class QueryToken
    {
        /// <summary>
        /// Reply to a token query. The token is usable only when SuccStat reports success.
        /// </summary>
        public string OperatorID { get; set; }
        /// <summary>
        /// 处理成功标识
        /// </summary>
        public string SuccStat { get; set; }

        /// <summary>
        /// 获取的token
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// token剩余时间
        /// </summary>
        public int TokenAvailableTime { get; set; }

        /// <summary>
        /// 获取失败原因
        /// </summary>
        public int FailReason { get; set; }
    }
}
