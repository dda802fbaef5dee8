using System;

namespace wxWebAPI.Models
{
    /// <summary>
    /// Cached operator login. Holding OperatorSecret means the instance must stay out of logs.
    /// </summary>
    public class LoginToken
    {
        public string OperatorID { get; set; }
        /// <summary>
        /// 运营商密钥
        /// </summary>
        public string OperatorSecret { get; set; }
        /// <summary>
        /// 登录时获得的token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// token过期时间
        /// </summary>
        public DateTime ExpireTime { get; set; }
        public LoginToken()
        {
        }
        /// <summary>
        /// The expiry is now plus the lifetime in QueryToken.TokenAvailableTime, in seconds.
        /// </summary>
        public LoginToken(QueryToken queryToken, string operatorSecret)
        {
            this.OperatorID = queryToken.OperatorID;
            this.OperatorSecret = operatorSecret;
            this.Token = queryToken.AccessToken;
            this.ExpireTime = DateTime.Now.AddSeconds(queryToken.TokenAvailableTime);
        }
    }
}
