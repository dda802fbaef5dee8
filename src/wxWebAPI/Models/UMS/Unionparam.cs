/*
 * Holds a fixed appId plus a settable int timestamp, nonceStr and signature.
 */
using System.Web;

namespace wxWebAPI.Models.UMS
{
    public class Unionparam
    {
        /// <summary>
        /// Getter only, so appId can't be assigned and always returns the same literal.
        /// </summary>
        public string appId
        {
            get
            {
                return "YOUR_UMS_APP_ID";
            }
        }
        public int timestamp
        {
            get;
            set;
        }
        public string nonceStr
        {
            get;
            set;
        }
        public string signature
        {
            get;
            set;
        }

    }
}
