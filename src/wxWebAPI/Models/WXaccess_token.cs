/*
 * Holds an access token, an expires_in value kept as a string, and a DateTime time.
 */
using System;

namespace wxWebAPI.Models
{
    public class WXaccess_token
    {
        public string access_token { get; set; }
        public string expires_in { get; set; }
        public DateTime time { get; set; }
    }
}
