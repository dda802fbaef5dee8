/*
 * Defines result envelopes that share cmd, msg, resp and v strings but differ in their params
 * payload. backendTokenResult carries a backToken, frontTokenResult a FrontToken, and OpenidResult
 * an accessTokenAndOpenid. The property is written @params because params is a C# keyword; the @
 * is not part of the member name.
 */
using System;
using System.Web;

namespace wxWebAPI.Models
{
    public class backendTokenResult
    {
        public string cmd { get; set; }
        public string msg { get; set; }
        public backToken @params { get; set; }
        public string resp { get; set; }
        public string v { get; set; }
    }

    /// <summary>
    /// Adds a DateTime time next to the token and its int expiresIn; FrontToken has no such time
    /// field.
    /// </summary>
    public class backToken
    {
        public string backendToken { get; set; }
        public int expiresIn { get; set; }
        public DateTime time { get; set; }
    }

    public class frontTokenResult
    {
        public string cmd { get; set; }
        public string msg { get; set; }
        public FrontToken @params { get; set; }
        public string resp { get; set; }
        public string v { get; set; }
    }

    public class FrontToken
    {
        public int expiresIn { get; set; }
        public string frontToken { get; set; }
    }

    public class OpenidResult
    {
        public string cmd { get; set; }
        public string msg { get; set; }
        public string resp { get; set; }
        public accessTokenAndOpenid @params { get; set; }
        public string v { get; set; }
    }

    /// <summary>
    /// Here expiresIn is a string, unlike the int expiresIn on backToken and FrontToken, so it must
    /// be converted before any arithmetic.
    /// </summary>
    public class accessTokenAndOpenid
    {
        /// <summary>
        /// 接口调用凭证
        /// </summary>
        public string accessToken { get; set; }

        /// <summary>
        /// 用户刷新accessToken的
        /// </summary>
        public string refreshToken { get; set; }

        /// <summary>
        /// 授权用户唯一标识
        /// </summary>
        public string openId { get; set; }

        /// <summary>
        /// 用户授权的作用域
        /// </summary>
        public string scope { get; set; }

        /// <summary>
        /// accessToken的调用凭证的有效时间单位是秒
        /// </summary>
        public string expiresIn { get; set; }
    }
}
