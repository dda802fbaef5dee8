/*
 * Holds the payment gateway settings as compile-time constants: the endpoint URLs for paying,
 * refunding and the order, account and refund queries, the signing parameters (version, charset,
 * sign type), the merchant and operator identifiers, and the success response code. Being const,
 * each value is copied into every assembly that references it when that assembly compiles, so a
 * change here takes effect only after those callers are rebuilt.
 */
namespace wxWebAPI.Common
{
    public class Constants
    {
        public const string payNoticeUrl = "";

        //agrUrl
        public const string BASE_PATH = "http://203.0.113.10:801/NetPayment_dl/BaseHttp.dll?";

        //pay
        public const string PAY_PATH = "http://203.0.113.10:801/NetPayment/BaseHttp.dll?MB_EUserPay";

        //queryOrdersByMerchantDate
        public const string QUERY_ORDERS_BY_MERCHANTDATE_PATH = "http://203.0.113.10:801/NetPayment_dl/BaseHttp.dll?QuerySettledOrderByMerchantDate";

        //queryAccountList
        public const string QUERY_ACCOUNT_LIST_PATH = "http://203.0.113.10:801/NetPayment_dl/BaseHttp.dll?QueryAccountList";

        //querySingleOrder
        public const string QUERY_SINGLE_ORDER_PATH = "http://203.0.113.10:801/NetPayment_dl/BaseHttp.dll?QuerySingleOrder";

        //queryRefundByDate
        public const string QUERY_REFUND_BY_DATE_PATH = "http://203.0.113.10:801/NetPayment_dl/BaseHttp.dll?QueryRefundByDate";

        //refund
        public const string REFUND_PATH = "http://203.0.113.10:801/NetPayment_dl/BaseHttp.dll?DoRefund";

        public const string MERCHANT_SECRETKEY = "YOUR_MERCHANT_SECRET_KEY";

        public const string VERSION = "1.0";

        public const string CHARSET = "UTF-8";

        public const string SIGN_TYPE = "SHA-256";

      

        //填写渠道号
        public const string branchNo = "";

        //填写商家编号
        public const string merchantNo = "";

        //填写终端秘钥
        public const string merkey = "";

        //填写收银员编号
        public const string operatorNo = "";

        //填写收银员密码
        public const string pwd = "";

        //返回成功码
        public const string RESPONSE_CODE_SUCCESS = "SUC0000";
    }
}
