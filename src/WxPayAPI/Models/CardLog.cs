/*
 * Holds one card record row: card and customer IDs, the amount and the time it was recorded.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 电卡记录（cardlog）
    /// </summary>
    public class CardLog
    {
        public int id { get; set; }
        public string cardid { get; set; }
        public string customerid { get; set; }
        //金额
        public int record { get; set; }
        public DateTime recordtime { get; set; }
    }
}
