/*
 * Holds seven string values with all-lower-case names, unlike MiniPayRequest's camel case;
 * UMSWXpayRequest nests it as appPayRequest.
 */
using System.Web;

namespace wxWebAPI.Models.UMS
{
    public class WXPayRequest
    {
        public string package
        {
            get;
            set;
        }
        public string appid
        {
            get;
            set;
        }
        public string sign
        {
            get;
            set;
        }
        public string partnerid
        {
            get;
            set;
        }
        public string prepayid
        {
            get;
            set;
        }
        public string noncestr
        {
            get;
            set;
        }
        /// <summary>
        /// timestamp is a string here, while Unionparam stores its timestamp as an int.
        /// </summary>
        public string timestamp
        {
            get;
            set;
        }
    }
}
