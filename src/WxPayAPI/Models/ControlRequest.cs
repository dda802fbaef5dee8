using System;

namespace WxPayAPI.Models
{
    /// <summary>
    /// 控制请求（SetControl接口）
    /// </summary>
    public class ControlRequest
    {
    }
}
