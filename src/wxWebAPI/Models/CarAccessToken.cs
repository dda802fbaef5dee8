/*
 * Holds a token with its integer code, an integer expiresIn and a DateTime time, all as plain
 * settable properties.
 */
using System;

namespace wxWebAPI.Models
{
    public class CarAccessToken
    {
        public int code { get; set; }
        public int expiresIn { get; set; }
        public string accessToken { get; set; }
        public DateTime time { get; set; }
    }
}
