/*
 * Carries a gun status as a plain integer rather than the enum.
 */
using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 枪信息（GetGunInfo接口返回）
    /// </summary>
    public class GunInfo
    {
        public int GunStatus { get; set; }
    }
}
