/*
 * Holds a time of day as separate hour, minute and second fields plus a Valid flag. The full
 * constructor sets all four; the empty one leaves the defaults of 0 and false.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 策略时间（时分秒）
    /// </summary>
    public class STimeInfo
    {
        public STimeInfo()
        {
        }

        public STimeInfo(int hour, int minute, int second, bool valid)
        {
            Hour = hour;
            Minute = minute;
            Second = second;
            Valid = valid;
        }

        public int Hour { get; set; }
        public int Minute { get; set; }
        public int Second { get; set; }
        public bool Valid { get; set; }
    }
}
