/*
 * Defines the fixed error code strings. Each value equals its field name, and each field has a
 * same-named counterpart in ErrorDesc that holds its message text.
 */
namespace Common
{
    public class ErrorCode
    {
        public ErrorCode()
        {
        }

        /// <summary>
        /// These are static fields rather than const, so callers read the value at run time instead
        /// of having it compiled into their own code.
        /// </summary>
        public static string DATA_FORMAT_ERROR = "DATA_FORMAT_ERROR";
        public static string DEVICE_NOT_EXIST = "DEVICE_NOT_EXIST";
        public static string DEVICE_OFFLINE = "DEVICE_OFFLINE";
        public static string DEVICE_UNUSABLE = "DEVICE_UNUSABLE";
        public static string LACK_PARAMS = "LACK_PARAMS";
        public static string SIGN_ERROR = "SIGN_ERROR";
        public static string NOAUTH = "NOAUTH";
        public static string PARAM_ERROR = "PARAM_ERROR";
        public static string POST_DATA_EMPTY = "POST_DATA_EMPTY";
        public static string SYSTEM_ERROR = "SYSTEM_ERROR";
        public static string ORDER_NOT_EXIST = "ORDER_NOT_EXIST";
    }
}
