using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 充值记录（存储过程APP_GetRecharge）
    /// </summary>
    public class Recharge
    {
        public int id { get; set; }
    }
}
