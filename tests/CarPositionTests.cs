/*
 * Checks the CarPosition endpoints against GPS fixes that NewImei posts to the platform service
 * for a new IMEI, each fix with Unix-second times. GetRealPosition must give the latest fix and
 * GetHistoryPosition the fixes from a start time on. The last test writes the cached
 * "CarAccessToken" in Redis db 15 directly to show when it is reused and when renewed, and removes
 * it afterwards if a test value is left.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace wxWebAPI.Tests
{
    public class CarPositionTests
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// Fix i gets lat 34.2 + i and lng 108.9 + i, so the second fix has lat 35.2, which
        /// RealPositionIsTheLatestOfTheImei expects.
        /// </summary>
        static string NewImei(params long[] times)
        {
            string imei = "imei" + Guid.NewGuid().ToString("N").Substring(0, 12);
            for (int i = 0; i < times.Length; i++)
                Api.PlatformPost("gps/positions", new { imei, time = times[i], lat = 34.2 + i, lng = 108.9 + i });
            return imei;
        }

        /// <summary>
        /// Unix seconds, right only when given a UTC time.
        /// </summary>
        static long Seconds(DateTime time) => (long)(time - Epoch).TotalSeconds;

        [Fact]
        public void RealPositionIsTheLatestOfTheImei()
        {
            long now = Seconds(DateTime.UtcNow);
            string imei = NewImei(now - 60, now - 30);
            var answer = Api.Get("CarPosition/GetRealPosition?iemi=" + imei);
            Assert.Equal(0, (int)answer["code"]);
            Assert.Equal(now - 30, (long)answer["data"]["time"]);
            Assert.Equal(35.2, (double)answer["data"]["lat"]);
        }

        [Fact]
        public void HistoryPositionIsTheTrackSinceStartTime()
        {
            DateTime start = DateTime.Now.AddHours(-2);
            // Ticks are cut to whole seconds because the query text carries seconds only;
            // otherwise from would not match the server's start.
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            long from = Seconds(start.ToUniversalTime());
            // The fix 600 s before start is left out; +1800 and +7140, just under two hours and so
            // before now, are returned in time order.
            string imei = NewImei(from - 600, from + 1800, from + 7140);
            var answer = Api.Get("CarPosition/GetHistoryPosition?iemi=" + imei + "&startTime=" + Uri.EscapeDataString(start.ToString("yyyy-MM-dd HH:mm:ss")));
            Assert.Equal(0, (int)answer["code"]);
            Assert.Equal(new[] { from + 1800, from + 7140 }, ((JArray)answer["data"]).Select(p => (long)p["time"]));
        }

        [Fact]
        public void CachedTokenIsUsedForTwoHoursThenRenewed()
        {
            long now = Seconds(DateTime.UtcNow);
            string imei = NewImei(now);
            var redis = Api.Redis(15);
            try
            {
                // Still fresh: sent as it is, though the service no longer knows it.
                Api.HashSet(15, "Access_token", "CarAccessToken", new { code = 0, expiresIn = 7200, accessToken = "fresh-unknown", time = DateTime.Now.AddHours(-1.9) });
                // A token under two hours old is sent unchanged; the service rejects it, the
                // answer code is 2 and the cache still holds it.
                Assert.Equal(2, (int)Api.Get("CarPosition/GetRealPosition?iemi=" + imei)["code"]);
                Assert.Contains("fresh-unknown", (string)redis.HashGet("Access_token", "CarAccessToken"));

                // Older than two hours: signed in again and the new token kept.
                Api.HashSet(15, "Access_token", "CarAccessToken", new { code = 0, expiresIn = 7200, accessToken = "old-unknown", time = DateTime.Now.AddHours(-2.1) });
                // At 2.1 hours the token is renewed first, so the position comes back.
                Assert.Equal(now, (long)Api.Get("CarPosition/GetRealPosition?iemi=" + imei)["data"]["time"]);
                var token = JObject.Parse(redis.HashGet("Access_token", "CarAccessToken"));
                Assert.NotEqual("old-unknown", (string)token["accessToken"]);
                Assert.True(DateTime.Now - (DateTime)token["time"] < TimeSpan.FromMinutes(1));
            }
            finally
            {
                // Only a test value ending in "-unknown" is deleted, so a renewed token stays
                // cached.
                if (((string)redis.HashGet("Access_token", "CarAccessToken"))?.Contains("-unknown") == true)
                    redis.HashDelete("Access_token", "CarAccessToken");
            }
        }
    }
}
