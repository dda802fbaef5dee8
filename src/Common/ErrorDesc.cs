/*
 * Holds the Chinese message for each error code, matched to ErrorCode by identical field names
 * rather than by any lookup table.
 */
namespace Common
{
    public class ErrorDesc
    {
        public ErrorDesc()
        {
        }

        public static string DATA_FORMAT_ERROR = "数据格式错误";
        public static string DEVICE_NOT_EXIST = "设备不存在";
        public static string DEVICE_OFFLINE = "设备已离线";
        /// <summary>
        /// This message says the charging gun is not plugged in, which is narrower than the field
        /// name suggests.
        /// </summary>
        public static string DEVICE_UNUSABLE = "设备未插枪";
        public static string LACK_PARAMS = "缺少参数";
        public static string SIGN_ERROR = "签名错误";
        public static string NOAUTH = "无此权限";
        public static string PARAM_ERROR = "参数错误";
        public static string POST_DATA_EMPTY = "POST数据为空";
        public static string SYSTEM_ERROR = "系统错误";
        public static string ORDER_NOT_EXIST = "订单不存在";
    }
}
