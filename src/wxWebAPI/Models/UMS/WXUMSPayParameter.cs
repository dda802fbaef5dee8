/*
 * Holds a payment call's app id, device code, int fee, user token, nickname and paymentType, and
 * renders most of them as one text line.
 */
using System.Web;

namespace wxWebAPI.Models.UMS
{
    public class WXUMSPayParameter
    {
        public string APPID
        {
            get;
            set;
        }
        public string deviceCode
        {
            get;
            set;
        }
        public int fee
        {
            get;
            set;
        }
        public string userToken
        {
            get;
            set;
        }
        public string nickname
        {
            get;
            set;
        }
        /// <summary>
        /// webapi需要的参数
        /// </summary>
        public string paymentType
        {
            get;
            set;
        }

        public override string ToString()
        {
            // Comma-joined, with keys renamed (fee appears as totalfee) and paymentType left out.
            // Nulls print as empty, e.g. APPID=a,devicecode=d,totalfee=5,usertoken=,nickname=.
            return string.Format("APPID={0},devicecode={1},totalfee={2},usertoken={3},nickname={4}",this.APPID,this.deviceCode,this.fee,this.userToken,this.nickname);
        }

    }
}
