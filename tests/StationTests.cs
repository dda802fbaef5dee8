/*
 * Runs the Station endpoints end to end through Api.Get and Api.Post and checks the JSON each one
 * returns; most tests first seed Redis hashes and SQL rows. The helper Station writes a station
 * JSON to the "Station" hash and to the "GEO" set of db 15. Gun links a pile to a station and a
 * gun code to a device, with optional live states; WxUser maps a token to an openid, and Order
 * puts an open order on a gun. Tests use fresh GUID-based ids, and the radius searches also use a
 * random Spot. Each test keeps only its own stations from an answer, so data from other tests
 * rarely disturbs it. Prices and strategies are built by Window relative to DateTime.Now, so the
 * tests read the "current" and "today" values against the real clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace wxWebAPI.Tests
{
    /// <summary>The station jobs (StationController): find, view, rate, prices, monitor data and the gun check.</summary>
    public class StationTests
    {
        /// <summary>
        /// A single shared generator for the spots and the random phone numbers.
        /// </summary>
        static readonly Random rnd = new Random();

        /// <summary>A random spot, so the GEO searches meet few stations of other tests.</summary>
        static (double lon, double lat) Spot() => (Math.Round(80 + rnd.NextDouble() * 40, 4), Math.Round(20 + rnd.NextDouble() * 20, 4));

        /// <summary>A station of this test in Redis db 15 (Station and GEO); fields override the defaults.</summary>
        static string Station(double lon, double lat, object fields = null)
        {
            // The id is "T5" plus 8 hex characters of a new GUID, so each call makes a distinct
            // station, and CompanyID "C" + id lets a test filter by company alone (see the
            // companyID query in NearStationFiltersAndOrderings).
            string id = "T5" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // These defaults are type 1, gun type 1, standard 3, auxiliary 3, an empty ParkingFee
            // and hours of 00:00–23:59. The filter test relies on them for its stations a and c.
            var station = JObject.FromObject(new
            {
                StationId = id, StationName = "站" + id, CompanyID = "C" + id, Longitude = lon, Latitude = lat, Stationtype = 1, ChargeGunType = 1,
                ChargeStandardType = 3, AuxiliaryPowerType = 3, ParkingFee = "", StartTime = "00:00", EndTime = "23:59"
            });
            // Merge replaces properties of the same name with the override values, so passing new
            // { StationName = ... } changes only the name.
            if (fields != null) station.Merge(JObject.FromObject(fields));
            // The station is written to the hash for lookups by id and to the GEO set for the
            // position searches. A station missing from GEO would not appear in the near or
            // keyword results.
            Api.HashSet(15, "Station", id, station.ToString());
            Api.Redis(15).GeoAdd("GEO", lon, lat, id);
            return id;
        }

        /// <summary>
        /// A price or strategy schedule valid from now + fromHours to now + toHours. Window(-1, 1,
        /// …) is in force, Window(-48, -24, …) has expired and Window(24, 48, …) has not begun yet.
        /// </summary>
        static object Window(double fromHours, double toHours, object strategy) =>
            new { UseTime = DateTime.Now.AddHours(fromHours), EndUseTime = DateTime.Now.AddHours(toHours), Strategy = strategy };

        /// <summary>
        /// One fee period covering the whole day, with lower-case field names and time strings.
        /// AllDayStrategy below uses Hour/Minute/Second objects, an integer Price and a Valid flag
        /// instead.
        /// </summary>
        static object[] AllDay(double price) => new object[] { new { startTime = "00:00:00", endTime = "23:59:59", price } };

        static object[] AllDayStrategy(int price) => new object[] { new { StartTime = new { Hour = 0 }, EndTime = new { Hour = 23, Minute = 59, Second = 59 }, Price = price, Valid = true } };

        /// <summary>A gun of a pile of the station, with its live connect (5002) and work (5006) states; null: no live data.</summary>
        static string Gun(string station, string pile, string no, int? connect, int? work)
        {
            // The gun code is "pile|no", for example "P1a2b3c4d|01". Because it contains '|',
            // callers escape it in query strings.
            string code = pile + "|" + no, deviceid = "D" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // JKStationMap lets the endpoints find a gun's station, and so its "站" + id name.
            // DeviceByDeviceCode maps the gun code to the device whose live values are read.
            Api.HashSet(5, "JKStationMap", pile, station);
            Api.HashSet(5, "DeviceByDeviceCode", code, new { deviceid, devicetype = 5, subdevicetype = 501 });
            // A null connect writes no live values at all. DeviceInfo then reports that gun as
            // offline, and GetMonitorData gives it status_type 99999.
            if (connect != null)
            {
                Api.HashSet(3, "RealDataList", deviceid + "|5002", new { Value = connect });
                Api.HashSet(3, "RealDataList", deviceid + "|5006", new { Value = work });
            }
            return code;
        }

        /// <summary>A WeChat user: a token mapped to a 29-character openid (Api.NewUser's 11-character ids pass for phone numbers).</summary>
        static string WxUser(out string openid)
        {
            // The openid is "o" plus 28 hex characters, which makes 29 characters.
            string token = Guid.NewGuid().ToString("N");
            openid = "o" + Guid.NewGuid().ToString("N").Substring(0, 28);
            Api.HashSet(15, "Token", token, openid);
            return token;
        }

        /// <summary>An order on the gun, owned by openid.</summary>
        static void Order(string code, string openid) =>
            Api.HashSet(15, "DeviceInfo", code, new { DeviceCode = code, Openid = openid, NickName = "n", OrderState = 1, StartTime = "2024-01-01 10:00:00" });

        /// <summary>
        /// The gun code is escaped because of its '|'.
        /// </summary>
        static JToken DeviceInfo(string code, string token) =>
            Api.Get($"Station/GetDeviceInfo?deviceCode={Uri.EscapeDataString(code)}&usertoken={token}");

        /// <summary>
        /// Rating goes as a form-encoded POST, unlike the query-string endpoints.
        /// </summary>
        static JToken Rate(string station, int rating) =>
            Api.Post("Station/rate", new FormUrlEncodedContent(new Dictionary<string, string> { ["rating"] = rating.ToString(), ["stationId"] = station }));

        /// <summary>This test's stations, in the order GetNearStation gives them (radius 5 km).</summary>
        static string[] Near(double lon, double lat, string[] own, int stationType = 0, int chargeGunType = 0, string isParkingFree = "", string isWorking = "", string more = "")
        {
            var answer = Api.Get($"Station/GetNearStation?longitude={lon}&latitude={lat}&radius=5&stationType={stationType}&chargeGunType={chargeGunType}&isParkingFree={isParkingFree}&isWorking={isWorking}{more}");
            // Only this test's ids are kept, in the order the answer lists them.
            return answer["data"].Select(s => (string)s["StationId"]).Where(own.Contains).ToArray();
        }

        [Fact]
        public void GetStationListsTheCachedStations()
        {
            var (lon, lat) = Spot();
            // b lies a whole degree of longitude east of a, yet both are expected. The list is
            // therefore not limited to the area around the given position.
            string a = Station(lon, lat), b = Station(lon + 1, lat);

            var answer = Api.Get($"Station/GetStation?userToken=&longitude={lon}&latitude={lat}");

            Assert.Equal(1, (int)answer["code"]);
            Assert.Equal(2, answer["data"].Count(s => (string)s["StationId"] == a || (string)s["StationId"] == b));
        }

        [Fact]
        public void StationDetailGathersGunsPricesOperatorScoreAndFavourite()
        {
            var (lon, lat) = Spot();
            string id = Station(lon, lat), token = WxUser(out string openid);
            // The expected counts 2, 1, 3, 3, 0 map the "直流" entry to DCCount/DCIdleCount and the
            // "单相交流" entry to the slow-AC pair. No entry feeds ACQuickCount, so it stays 0.
            Api.HashSet(15, "GunStateByStation", id, new { stationId = id, gunState = new[] { new { GunType = "直流", GunNum = 2, idleGun = 1 }, new { GunType = "单相交流", GunNum = 3, idleGun = 3 } } });
            Api.HashSet(14, "NewElectricFee", id, new[] { Window(-1, 1, AllDay(0.8)) });
            Api.HashSet(14, "NewServiceFee", id, new[] { Window(-1, 1, AllDay(0.4)) });
            Api.HashSet(5, "NewChargeStrategy", id, new[] { Window(-1, 1, AllDayStrategy(1200)) });
            // cardInfo equals the station's CompanyID, which is how the operator phone "029-1" is
            // found.
            Api.Execute("INSERT INTO lco_manufacturer(cardInfo, phone) VALUES(@company, '029-1')", new { company = "C" + id });
            // The expected Score of 3.5 is (4 + 3) / 2. The row with rate 1 has Auditing 1, and
            // counting it would give 8 / 3 instead.
            Api.Execute("INSERT INTO lco_faults(stationid, rate, Auditing, iscompany, state, isexist) VALUES(@id, 4, 0, 0, 0, 0), (@id, 3, 0, 0, 0, 0), (@id, 1, 1, 0, 0, 0)", new { id });
            // This favourite of the token's openid is what makes IsCollect 1.
            Api.Execute("INSERT INTO lco_collect(user_id, station_id) VALUES(@openid, @id)", new { openid, id });

            var answer = Api.Get($"Station/GetStationDetail?stationCode={id}&usertoken={token}");

            Assert.Equal(1, (int)answer["code"]);
            var s = Assert.Single(answer["data"]);
            Assert.Equal(new[] { 2, 1, 3, 3, 0 }, new[] { (int)s["DCCount"], (int)s["DCIdleCount"], (int)s["ACSlowCount"], (int)s["ACSlowIdleCount"], (int)s["ACQuickCount"] });
            Assert.Equal(new[] { 0.8, 0.4, 3.5 }, new[] { (double)s["CurrentElectricFee"], (double)s["CurrentServiceFee"], (double)s["Score"] });
            Assert.Equal(1200, (int)s["ChargeStrategy"][0]["Price"]);
            Assert.Equal("029-1", (string)s["Phone"]);
            Assert.Equal(1, (int)s["IsCollect"]);
        }

        [Fact]
        public void NearStationSummaryListsTheStationsInTheRadiusNearestFirst()
        {
            var (lon, lat) = Spot();
            // At latitudes 20–40, 0.005° of longitude is about 0.43–0.52 km and 0.03° is about
            // 2.6–3.1 km. With a 1 km radius only near is inside; with 5 km both are, nearest
            // first.
            string far = Station(lon + 0.03, lat), near = Station(lon + 0.005, lat);
            Func<double, string[]> within = radius => Api.Get($"Station/GetNearStationSummary?longitude={lon}&latitude={lat}&radius={radius}")["data"]
                .Select(p => (string)p["Key"]).Where(k => k == far || k == near).ToArray();

            Assert.Equal(new[] { near }, within(1));
            Assert.Equal(new[] { near, far }, within(5));
            // A negative radius gives the error text "系统错误" in place of data.
            Assert.Equal("系统错误", (string)Api.Get($"Station/GetNearStationSummary?longitude={lon}&latitude={lat}&radius=-1")["error"]);
        }

        [Fact]
        public void NearStationGivesScoreLastChargeImagesAndTheFavouritesOfThePhone()
        {
            var (lon, lat) = Spot();
            string a = Station(lon, lat), b = Station(lon + 0.01, lat), c = Station(lon + 0.02, lat);
            // Only a is rated, with 2; the expected 5.0 for b and c is the score of an unrated
            // station.
            Api.Execute("INSERT INTO lco_faults(stationid, rate, Auditing, iscompany, state, isexist) VALUES(@a, 2, 0, 0, 0, 0)", new { a });
            // a last charged 3 hours ago and c 3 years ago, while b has no order at all. These
            // give the three LastSuccessTime texts asserted below.
            Api.Execute("INSERT INTO histroy_order_cost(stationid, endtime) VALUES(@a, @end), (@c, @old)", new { a, end = DateTime.Now.AddHours(-3), c, old = DateTime.Now.AddYears(-3) });
            // The user's phone is shared by another WeChat account that saved station b.
            string token = WxUser(out string openid), phone = "139" + rnd.Next(10000000, 99999999), other = "o" + Guid.NewGuid().ToString("N");
            // The openid's phone comes from UserAndPhone, and lco_wxcustomer ties that phone to
            // the other account. That account's favourite b therefore shows IsCollect 1 for this
            // user.
            Api.HashSet(15, "UserAndPhone", openid, phone);
            Api.Execute("INSERT INTO lco_wxcustomer(openid, phone) VALUES(@other, @phone)", new { other, phone });
            Api.Execute("INSERT INTO lco_collect(user_id, station_id) VALUES(@other, @b)", new { other, b });
            // Four levels up from the test binary's folder leads to src/stationImages/{a}. The
            // answer lists the image by the relative path stationImages/{a}/1.jpg.
            string images = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/stationImages/" + a));
            Directory.CreateDirectory(images);
            File.WriteAllText(Path.Combine(images, "1.jpg"), "");
            try
            {
                var answer = Api.Get($"Station/GetNearStation?longitude={lon}&latitude={lat}&radius=5&stationType=0&chargeGunType=0&isParkingFree=&isWorking=&usertoken={token}");

                Assert.Equal(1, (int)answer["code"]);
                var mine = answer["data"].Where(s => new[] { a, b, c }.Contains((string)s["StationId"])).ToList();
                Assert.Equal(new[] { a, b, c }, mine.Select(s => (string)s["StationId"]));
                Assert.Equal(new[] { 2.0, 5.0, 5.0 }, mine.Select(s => (double)s["Score"]));
                Assert.Equal(new[] { "3小时前", "暂无", "3年前" }, mine.Select(s => (string)s["LastSuccessTime"]));
                Assert.Equal(new[] { 0, 1, 0 }, mine.Select(s => (int)s["IsCollect"]));
                Assert.Equal($"stationImages/{a}/1.jpg", (string)Assert.Single(mine[0]["Images"]));
            }
            finally
            {
                // The image folder is removed even when an assertion fails, so later runs start
                // without it.
                Directory.Delete(images, true);
            }
        }

        [Fact]
        public void NearStationFiltersAndOrderings()
        {
            var (lon, lat) = Spot();
            string a = Station(lon, lat, new { Stationtype = 1, ChargeGunType = 1 });
            // b differs from the defaults in every filtered field: type 2, gun type 2, a parking
            // fee, hours 08:00–20:00, standard 1 and auxiliary 1.
            string b = Station(lon + 0.01, lat, new { Stationtype = 2, ChargeGunType = 2, ParkingFee = "5元/小时", StartTime = "08:00", EndTime = "20:00", ChargeStandardType = 1, AuxiliaryPowerType = 1 });
            string c = Station(lon + 0.02, lat, new { Stationtype = 3, ChargeGunType = 3, ChargeStandardType = 2, AuxiliaryPowerType = 2 });
            // 0.2° of longitude is about 17–21 km at these latitudes, so far is outside the 5 km
            // radius.
            string far = Station(lon + 0.2, lat);
            string[] own = { a, b, c, far };

            Assert.Equal(new[] { a, b, c }, Near(lon, lat, own));
            // The expected sets fit a bit test of the flags. For stationType 1, a (1 & 1) and c (3
            // & 1) match but b (2 & 1 = 0) does not; the gun-type, standard and auxiliary filters
            // below follow the same pattern.
            Assert.Equal(new[] { a, c }, Near(lon, lat, own, stationType: 1));
            Assert.Equal(new[] { b, c }, Near(lon, lat, own, chargeGunType: 2));
            // Stations with an empty ParkingFee count as free; b with "5元/小时" counts as not free.
            Assert.Equal(new[] { a, c }, Near(lon, lat, own, isParkingFree: "true"));
            Assert.Equal(new[] { b }, Near(lon, lat, own, isParkingFree: "false"));
            Assert.Equal(new[] { a, c }, Near(lon, lat, own, isWorking: "false"));
            // DateTime.Parse of a time-only string gives that time today. b therefore counts as
            // working only while now is between 08:00 and 20:00 today.
            bool open = DateTime.Now >= DateTime.Parse("08:00") && DateTime.Now <= DateTime.Parse("20:00");
            Assert.Equal(open ? new[] { a, b, c } : new[] { a, c }, Near(lon, lat, own, isWorking: "true"));
            Assert.Equal(new[] { b }, Near(lon, lat, own, more: "&companyID=C" + b));
            Assert.Equal(new[] { a, b }, Near(lon, lat, own, more: "&chargeStandardType=1"));
            Assert.Equal(new[] { a, c }, Near(lon, lat, own, more: "&auxiliaryPowerType=2"));

            // The scores become a 1, c 3 and b unrated (5), so orderby=2 is expected to list the
            // highest score first: b, c, a.
            Api.Execute("INSERT INTO lco_faults(stationid, rate, Auditing, iscompany, state, isexist) VALUES(@a, 1, 0, 0, 0, 0), (@c, 3, 0, 0, 0, 0)", new { a, c });
            Assert.Equal(new[] { b, c, a }, Near(lon, lat, own, more: "&orderby=2"));
            // c gets 2 idle DC guns, b 1 idle AC gun and a none, so orderby=3 is expected to give
            // c, b, a.
            Api.HashSet(15, "GunStateByStation", c, new { gunState = new[] { new { GunType = "直流", GunNum = 2, idleGun = 2 } } });
            Api.HashSet(15, "GunStateByStation", b, new { gunState = new[] { new { GunType = "三相交流", GunNum = 1, idleGun = 1 } } });
            Assert.Equal(new[] { c, b, a }, Near(lon, lat, own, more: "&orderby=3"));
        }

        [Fact]
        public void StationByKeywordFindsTheNamesNearestFirst()
        {
            var (lon, lat) = Spot();
            // The key is "K" plus 6 hex characters, so only names built from it match. One name
            // has it in the middle and one at the start.
            string key = "K" + Guid.NewGuid().ToString("N").Substring(0, 6);
            string far = Station(lon + 0.5, lat, new { StationName = "东" + key + "站" }), near = Station(lon + 0.1, lat, new { StationName = key + "西站" });
            // A third station sits exactly at the search point but without the key in its name, so
            // being nearest is not enough to be listed.
            Station(lon, lat);

            var answer = Api.Get($"Station/GetStationByKeyword?longitude={lon}&latitude={lat}&keyword={Uri.EscapeDataString(key)}");

            Assert.Equal(1, (int)answer["code"]);
            Assert.Equal(new[] { near, far }, answer["data"].Select(s => (string)s["StationId"]));
            // An empty keyword gives code 0.
            Assert.Equal(0, (int)Api.Get($"Station/GetStationByKeyword?longitude={lon}&latitude={lat}&keyword=")["code"]);
        }

        [Fact]
        public void CurrentElectricityIsThePriceOfNow()
        {
            // A fixed position is enough here, since no radius search is made.
            string id = Station(100, 30);
            Api.HashSet(14, "NewElectricFee", id, new[] { Window(-1, 1, AllDay(0.85)) });
            Assert.Equal(0.85, (double)Api.Get("Station/GetCurrentElectricity?stationCode=" + id)["data"]);
        }

        [Fact]
        public void TodayElectricityListsTheDaysPeriods()
        {
            string id = Station(100, 30);
            Api.HashSet(14, "NewElectricFee", id, new[] { Window(-1, 1, new[] { new { startTime = "00:00:00", endTime = "11:59:59", price = 0.5 }, new { startTime = "12:00:00", endTime = "23:59:59", price = 1.2 } }) });
            var data = Api.Get("Station/GetTodayElectricity?stationCode=" + id)["data"];
            Assert.Equal(new[] { 0.5, 1.2 }, data.Select(p => (double)p["price"]));
            Assert.Equal("12:00:00", (string)data[1]["startTime"]);
        }

        [Fact]
        public void TodayServiceFeeListsTheDaysPeriods()
        {
            string id = Station(100, 30);
            Api.HashSet(14, "NewServiceFee", id, new[] { Window(-1, 1, AllDay(0.456)) });
            // 0.456 comes back as 0.46, that is rounded to two decimals.
            Assert.Equal(0.46, (double)Api.Get("Station/GetTodayServiceFee?stationCode=" + id)["data"].Single()["price"]);
        }

        [Fact]
        public void TodayChargeStrategyListsTheDaysStrategy()
        {
            string id = Station(100, 30);
            Api.HashSet(5, "NewChargeStrategy", id, new[] { Window(-1, 1, AllDayStrategy(1250)) });
            var strategy = Api.Get("Station/GetTodayChargeStrategy?stationCode=" + id)["data"].Single();
            Assert.Equal(1250, (int)strategy["Price"]);
            Assert.Equal(23, (int)strategy["EndTime"]["Hour"]);
        }

        [Fact]
        public void TodaysPricesAndStrategiesFollowTheirTimeWindows()
        {
            string id = Station(100, 30);
            // Expired, not yet begun and in force: only the last one is today's.
            Api.HashSet(14, "NewElectricFee", id, new[] { Window(-48, -24, AllDay(1.11)), Window(24, 48, AllDay(2.22)), Window(-1, 1, AllDay(3.33)) });
            Api.HashSet(14, "NewServiceFee", id, new[] { Window(-48, -24, AllDay(0.11)), Window(24, 48, AllDay(0.22)), Window(-1, 1, AllDay(0.33)) });
            Api.HashSet(5, "NewChargeStrategy", id, new[] { Window(-48, -24, AllDayStrategy(1)), Window(24, 48, AllDayStrategy(2)), Window(-1, 1, AllDayStrategy(3)) });
            Assert.Equal(3.33, (double)Api.Get("Station/GetTodayElectricity?stationCode=" + id)["data"].Single()["price"]);
            Assert.Equal(0.33, (double)Api.Get("Station/GetTodayServiceFee?stationCode=" + id)["data"].Single()["price"]);
            Assert.Equal(3, (int)Api.Get("Station/GetTodayChargeStrategy?stationCode=" + id)["data"].Single()["Price"]);

            // The current price is that of the first period covering now, and 0 when none does.
            string half = DateTime.Now.Hour < 12 ? "12:00:00" : "00:00:00", halfEnd = DateTime.Now.Hour < 12 ? "23:59:59" : "11:59:59";
            // half is whichever half of the day does not contain now; at 09:00, for example, it is
            // 12:00:00–23:59:59. The 9.0 period therefore never covers now, and the price comes
            // from the all-day period after it.
            Api.HashSet(14, "NewElectricFee", id, new[] { Window(-1, 1, new object[] { new { startTime = half, endTime = halfEnd, price = 9.0 }, AllDay(0.7)[0] }) });
            Assert.Equal(0.7, (double)Api.Get("Station/GetCurrentElectricity?stationCode=" + id)["data"]);
            Api.HashSet(14, "NewElectricFee", id, new[] { Window(-1, 1, new[] { new { startTime = half, endTime = halfEnd, price = 9.0 } }) });
            Assert.Equal(0.0, (double)Api.Get("Station/GetCurrentElectricity?stationCode=" + id)["data"]);

            // No prices at all: an empty day and a price of 0.
            string bare = Station(100, 30);
            Assert.Empty(Api.Get("Station/GetTodayElectricity?stationCode=" + bare)["data"]);
            Assert.Empty(Api.Get("Station/GetTodayChargeStrategy?stationCode=" + bare)["data"]);
            Assert.Equal(0.0, (double)Api.Get("Station/GetCurrentElectricity?stationCode=" + bare)["data"]);
        }

        [Fact]
        public void OtherInfoIsTheOperatorsTexts()
        {
            string company = "C" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Operator texts are keyed by company id; the test reads back the pay text.
            Api.HashSet(15, "AppInfo", company, new { sms = "短信", pay = "支付提示" });

            var answer = Api.Get("Station/GetOtherInfo?companyID=" + company);

            Assert.Equal(1, (int)answer["code"]);
            Assert.Equal("支付提示", (string)answer["data"]["pay"]);
            // An unknown company gives code 0.
            Assert.Equal(0, (int)Api.Get("Station/GetOtherInfo?companyID=none" + company)["code"]);
        }

        [Fact]
        public void RateStoresTheRatingAndTheNewScore()
        {
            string id = Station(100, 30);
            Assert.Equal(1, (int)Rate(id, 2)["code"]);
            Assert.Equal(1, (int)Rate(id, 5)["code"]);

            // Rating 2 and then 5 leaves Score = (2 + 5) / 2 = 3.5. It is stored in the station's
            // own JSON in Redis, and GetStationDetail returns the same value.
            Assert.Equal(3.5, (double)JObject.Parse((string)Api.Redis(15).HashGet("Station", id))["Score"]);
            Assert.Equal(3.5, (double)Api.Get("Station/GetStationDetail?stationCode=" + id)["data"][0]["Score"]);
        }

        [Fact]
        public void MonitorDataListsThePilesAndTheirGuns()
        {
            string id = Station(100, 30), pile = "P" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // DeviceToModel gives the pile its name and its station. Both guns share this pile, so
            // a single pile entry is expected.
            Api.HashSet(5, "DeviceToModel", pile, new { JKID = pile, JKName = "1号桩", stationId = id });
            string charging = Gun(id, pile, "01", 1, 1), silent = Gun(id, pile, "02", null, null);
            // Each gun also needs a cfg_devicegroup row with layer '5'.
            Api.Execute("INSERT INTO cfg_devicegroup(keycode, layer) VALUES(@charging, '5'), (@silent, '5')", new { charging, silent });

            var answer = Api.Get($"Station/GetMonitorData?stationId={id}");

            Assert.Equal(1, (int)answer["code"]);
            var p = Assert.Single(answer["result"]);
            Assert.Equal("1号桩", (string)p["pileName"]);
            Assert.Equal(new[] { charging, silent }, p["gunRows"].Select(g => (string)g["gun_code"]));
            // The charging gun has connect 1 and work 1, giving status_type 1. The gun without
            // live values gets 99999.
            Assert.Equal(new[] { 1, 99999 }, p["gunRows"].Select(g => (int)g["status_type"]));
            Assert.Equal("站" + id, (string)p["gunRows"][0]["stationName"]);
        }

        [Fact]
        public void DeviceInfoTellsTheOwnerOfTheChargingGun()
        {
            string id = Station(100, 30), token = WxUser(out string openid);
            string code = Gun(id, "P" + Guid.NewGuid().ToString("N").Substring(0, 8), "01", 1, 1);
            Order(code, openid);
            // A favourite of the gun itself, read back as Iscollect 1.
            Api.Execute("INSERT INTO lco_collect(user_id, device_code) VALUES(@openid, @code)", new { openid, code });

            var answer = DeviceInfo(code, token);

            // Code 99 means that the token's own user holds the open order on this gun.
            Assert.Equal(99, (int)answer["code"]);
            Assert.Equal("当前用户有未结束订单", (string)answer["GunState"]);
            Assert.Equal(code, (string)answer["data"]["gun_code"]);
            Assert.Equal("站" + id, (string)answer["data"]["stationName"]);
            Assert.Equal(1, (int)answer["data"]["Iscollect"]);
        }

        [Fact]
        public void DeviceInfoStatusTable()
        {
            string id = Station(100, 30), pile = "P" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string owner = WxUser(out string ownerID), stranger = WxUser(out _), samePhone = WxUser(out string samePhoneID);
            // An account sharing the owner's phone counts as the owner.
            string phone = "138" + rnd.Next(10000000, 99999999);
            Api.HashSet(15, "UserAndPhone", samePhoneID, phone);
            // The owner's phone is placed in lco_wxcustomer, while samePhone maps to that phone
            // through UserAndPhone.
            Api.Execute("INSERT INTO lco_wxcustomer(openid, phone) VALUES(@ownerID, @phone)", new { ownerID, phone });
            // The (connect, work) pairs are starting (1, 3), charging (1, 1), fault (0, 2) and
            // silent with no live values.
            string starting = Gun(id, pile, "01", 1, 3), charging = Gun(id, pile, "02", 1, 1), fault = Gun(id, pile, "03", 0, 2), silent = Gun(id, pile, "04", null, null);
            Order(starting, ownerID);
            Order(charging, ownerID);
            Func<JToken, (int, string)> state = a => ((int)a["code"], (string)a["GunState"]);

            // For a gun with an order, the owner gets -2 while starting or 99 while charging, and
            // anyone else gets 0 with "被占用". Guns without an order show their fault or offline
            // state.
            Assert.Equal((-2, "启动中"), state(DeviceInfo(starting, owner)));
            Assert.Equal((0, "被占用"), state(DeviceInfo(starting, stranger)));
            Assert.Equal((99, "当前用户有未结束订单"), state(DeviceInfo(charging, samePhone)));
            Assert.Equal((0, "被占用"), state(DeviceInfo(charging, stranger)));
            Assert.Equal((0, "故障"), state(DeviceInfo(fault, stranger)));
            Assert.Equal((0, "离线"), state(DeviceInfo(silent, stranger)));
            // A gun code that was never set up is reported offline, like a gun without live
            // values.
            Assert.Equal((0, "离线"), state(DeviceInfo(pile + "|99", stranger)));
        }

        [Fact]
        public void CheckVINIsTrueForAPhoneListedAtTheStation()
        {
            string id = Station(100, 30), code = Gun(id, "P" + Guid.NewGuid().ToString("N").Substring(0, 8), "01", 1, 1);
            string listed = WxUser(out string listedID), other = WxUser(out string otherID), phone = "137" + rnd.Next(10000000, 99999999);
            Api.HashSet(15, "UserAndPhone", listedID, phone);
            // The other user has a phone, but it is not in the station's VINInfo list.
            Api.HashSet(15, "UserAndPhone", otherID, "13600000000");
            Api.HashSet(15, "VINInfo", id, new[] { phone });

            // The POST has no body, and the answer is a bare boolean rather than a code/data
            // object.
            Func<string, bool> check = token => (bool)Api.Post($"Station/CheckVIN?deviceCode={Uri.EscapeDataString(code)}&userToken={token}", null);

            Assert.True(check(listed));
            Assert.False(check(other));
        }

        [Fact]
        public void AnUnknownStationGetsTheEmptyAnswers()
        {
            // This id is never written to Redis, so every lookup misses.
            string id = "T5none" + Guid.NewGuid().ToString("N").Substring(0, 6);
            foreach (string job in new[] { "GetStationDetail", "GetCurrentElectricity", "GetTodayElectricity", "GetTodayServiceFee", "GetTodayChargeStrategy" })
            {
                var answer = Api.Get($"Station/{job}?stationCode={id}");
                Assert.Equal(0, (int)answer["code"]);
                Assert.Equal(JTokenType.Null, answer["data"].Type);
            }
            // GetMonitorData answers with a text in "result" instead of a list.
            Assert.Equal("查无数据！", (string)Api.Get("Station/GetMonitorData?stationId=" + id)["result"]);
            var rated = Rate(id, 4);
            Assert.Equal(0, (int)rated["code"]);
            // Rating a missing station fails with code 0 and a message as data, and writes no
            // score.
            Assert.Equal("此站点不存在！", (string)rated["data"]);
        }
    }
}
