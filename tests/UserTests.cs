/*
 * Runs UserController end to end through Api, checking answers and, where it matters, the SQL rows
 * the endpoints write. The endpoints covered read a user's profile and balance, page recharge
 * history, store and list station and gun favourites, list car brands and types, bind a car and
 * save uploads. AppUser pairs a token from Api.NewUser with an APPUser entry in Redis db 15. Other
 * tests use the bare NewUser token, or an unmapped GUID to stand for an expired login. Ids come
 * from GUID fragments or a random number, so rows left by other runs do not match.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace wxWebAPI.Tests
{
    /// <summary>UserController: profile and balance, recharge history, favourites and vehicles.</summary>
    public class UserTests
    {
        /// <summary>
        /// A base64 image payload. It is sent as a data URL for the profile, and decoded to bytes
        /// for the file upload and for comparing the file that is served back.
        /// </summary>
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

        /// <summary>
        /// Ten hex characters of a new GUID, used to make names and ids unique.
        /// </summary>
        static string Id() => Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>A user the app has logged in: token in Redis and its APPUser entry.</summary>
        static string AppUser(out string loginID, int balance = 0)
        {
            string token = Api.NewUser(out loginID);
            // The balance given here is what GetAPPUser and GetAPPUserBalance report back.
            Api.HashSet(15, "APPUser", loginID, new { loginid = loginID, nickname = "n", Balance = balance });
            return token;
        }

        [Fact]
        public void GetAPPUserCountsIntegralCardsAndCar()
        {
            string token = AppUser(out string login, 1234);
            string customer = "c" + Id();
            // The expected integral of 18 is the sum of both orders' charge and service costs:
            // 10.5 + 2.5 + 4 + 1.
            Api.Execute("INSERT INTO histroy_order_cost(userid, chargecost, servicecost) VALUES(@login, 10.5, 2.5), (@login, 4, 1)", new { login });
            // The card count of 2 comes from two routes. One is a cfg_card owned by the customer
            // whose phone is the login; the other is a card whose comma list of usable phones
            // includes the login.
            Api.Execute("INSERT INTO lco_customer(customerid, phone, deleteOrUser) VALUES(@customer, @login, 0)", new { customer, login });
            Api.Execute("INSERT INTO cfg_card(cardid, customerid, OneMore, type) VALUES(@card, @customer, 1, 1)", new { card = Id(), customer });
            Api.Execute("INSERT INTO cfg_card_usablephone(cardid, usablePhone) VALUES(@card, @phones)", new { card = Id(), phones = "138," + login });
            Api.Execute("INSERT INTO lco_wxcustomer(openid, carType, plate, endurance, productionDate) VALUES(@login, 'A-B', 'P1', 400, '2020')", new { login });

            var user = Api.Get("User/GetAPPUser?userToken=" + token);
            Assert.Equal(1, (int)user["code"]);
            Assert.Equal(18, (int)user["data"]["integral"]);
            Assert.Equal(2, (int)user["data"]["card"]);
            Assert.Equal(1234, (int)user["data"]["Balance"]);
            Assert.Equal("A-B", (string)user["data"]["carType"]);
            Assert.Equal(400, (int)user["data"]["endurance"]);
            // With no uploaded picture, the profile is the default image path.
            Assert.Equal("Profile/profile_defultimage.png", (string)user["data"]["profile"]);
        }

        [Fact]
        public void GetAPPUserBalanceReadsTheUser()
        {
            string token = AppUser(out _, 777);
            var answer = Api.Get("User/GetAPPUserBalance?userToken=" + token);
            Assert.Equal(1, (int)answer["code"]);
            Assert.Equal(777, (int)answer["data"]);
        }

        [Fact]
        public void UpdateAPPUserSavesTheUser()
        {
            string token = AppUser(out string login);
            var answer = Api.Post("User/UpdateAPPUser?userToken=" + token, new { nickname = "小明", sex = 1, birthday = "2000-01-02" });
            Assert.Equal(1, (int)answer["code"]);
            Assert.Equal("小明", (string)answer["data"]["nickname"]);
            // The change is stored in app_user as well as returned in the answer.
            Assert.Equal("小明", Api.Query<string>("SELECT nickname FROM app_user WHERE loginid=@login", new { login }).Single());
            var user = Api.Get("User/GetAPPUser?userToken=" + token)["data"];
            Assert.Equal("小明", (string)user["nickname"]);
            Assert.Equal("2000-01-02", (string)user["birthday"]);
        }

        [Fact]
        public void UploadAPPUserProfileIsReadBack()
        {
            string token = AppUser(out string login);
            // The path read back is "Profile/profile_" + login + ".png".
            var answer = Api.Post("User/UploadAPPUserProfile?userToken=" + token, new { profileStr = "data:image/png;base64," + Png });
            Assert.Equal(1, (int)answer["code"]);
            Assert.Equal("Profile/profile_" + login + ".png", (string)Api.Get("User/GetAPPUser?userToken=" + token)["data"]["profile"]);
        }

        [Fact]
        public void UserWithNoRowYet()
        {
            // Logged in (APPUser in Redis) but no row in any table: zero counts, no car, no recharges.
            string token = AppUser(out _, 5);
            var user = Api.Get("User/GetAPPUser?userToken=" + token);
            Assert.Equal(1, (int)user["code"]);
            Assert.Equal(0, (int)user["data"]["integral"]);
            Assert.Equal(0, (int)user["data"]["card"]);
            Assert.Null((string)user["data"]["carType"]);
            var recharges = Api.Get("User/GetHistoryRecharge?userToken=" + token);
            Assert.Empty(recharges["data"]);
            // An empty history reports minid 0.
            Assert.Equal(0, (int)recharges["minid"]);

            // A token with no APPUser entry: no user, and a balance of 0 given as success.
            string bare = Api.NewUser(out _);
            Assert.Equal(0, (int)Api.Get("User/GetAPPUser?userToken=" + bare)["code"]);
            var balance = Api.Get("User/GetAPPUserBalance?userToken=" + bare);
            Assert.Equal(1, (int)balance["code"]);
            Assert.Equal(0, (int)balance["data"]);

            // An expired token (no Token entry) is no user either, and not a system error.
            var expired = Api.Get("User/GetAPPUserBalance?userToken=" + Guid.NewGuid().ToString("N"));
            Assert.Equal(1, (int)expired["code"]);
            Assert.Equal(0, (int)expired["data"]);
        }

        [Fact]
        public void GetHistoryRechargePagesNewestFirst()
        {
            string token = Api.NewUser(out string login);
            // The three recharges are inserted in order 100, 200, 300, and the endpoint is
            // expected to list the newest first.
            foreach (int fee in new[] { 100, 200, 300 })
                Api.Execute("INSERT INTO app_recharge(loginid, userid, fee, transaction_id, out_trade_no, time_end, paymenttype) VALUES(@login, 'p', @fee, 't', @no, '2024/1/1 12:00:00', 0)",
                    new { login, fee, no = "o" + fee });
            var page = Api.Get("User/GetHistoryRecharge?userToken=" + token);
            Assert.Equal(1, (int)page["code"]);
            Assert.Equal(new[] { 300, 200, 100 }, page["data"].Select(r => (int)r["fee"]));
            Assert.Equal("o300", (string)page["data"][0]["out_trade_no"]);
            int below = (int)page["data"][1]["id"];
            // Passing the id of the second row as minID returns only the rows below it, here the
            // 100 recharge. minid stays the same on both pages.
            var next = Api.Get("User/GetHistoryRecharge?userToken=" + token + "&minID=" + below);
            Assert.Equal(new[] { 100 }, next["data"].Select(r => (int)r["fee"]));
            Assert.Equal((int)page["minid"], (int)next["minid"]);
        }

        [Fact]
        public void FavouriteStationSavedTwiceThenDeleted()
        {
            string token = Api.NewUser(out string login);
            string station = "s" + Id();
            Api.HashSet(15, "Station", station, new { StationId = station, StationName = "站" });
            // Saving the same station twice succeeds both times but leaves a single lco_collect
            // row.
            for (int i = 0; i < 2; i++)
                Assert.Equal(1, (int)Api.Get($"User/PostCollect?usertoken={token}&stationid={station}")["code"]);
            Assert.Single(Api.Query<string>("SELECT station_id FROM lco_collect WHERE user_id=@login", new { login }));

            var list = Api.Get("User/GetCollectInfo?usertoken=" + token);
            Assert.Equal(1, (int)list["code"]);
            Assert.Equal(station, (string)list["data"].Single()["StationId"]);
            Assert.Equal(1, (int)list["data"][0]["IsCollect"]);

            Assert.Equal(1, (int)Api.Get($"User/DeleteCollect?usertoken={token}&stationid={station}")["code"]);
            // Deleting again finds nothing and gives code 0.
            Assert.Equal(0, (int)Api.Get($"User/DeleteCollect?usertoken={token}&stationid={station}")["code"]);
            Assert.Empty(Api.Get("User/GetCollectInfo?usertoken=" + token)["data"]);
        }

        [Fact]
        public void FavouriteGunWithItsStatus()
        {
            string token = Api.NewUser(out _);
            string pile = "P" + Id(), device = pile + "|01", deviceID = "d" + Id(), station = "s" + Id();
            Api.HashSet(5, "DeviceByDeviceCode", device, new { deviceid = deviceID });
            Api.HashSet(3, "RealDataList", deviceID + "|5002", new { Value = 1 });
            Api.HashSet(3, "RealDataList", deviceID + "|5006", new { Value = 1 });
            Api.HashSet(5, "JKStationMap", pile, station);
            Api.HashSet(15, "Station", station, new { StationId = station, StationName = "枪站" });
            // A gun is saved by devicecode instead of stationid, and its '|' is escaped.
            Assert.Equal(1, (int)Api.Get($"User/PostCollect?usertoken={token}&devicecode={Uri.EscapeDataString(device)}")["code"]);

            var gun = Api.Get("User/GetCollectGunInfo?usertoken=" + token)["data"].Single();
            Assert.Equal(device, (string)gun["gun_code"]);
            Assert.Equal(1, (int)gun["status_type"]);
            Assert.Equal("枪站", (string)gun["stationName"]);
            Assert.Equal(1, (int)gun["Iscollect"]);
            // A saved gun is not listed among the favourite stations.
            Assert.Empty(Api.Get("User/GetCollectInfo?usertoken=" + token)["data"]);

            // A gun whose station is unknown is still listed, without a station name.
            string lone = "P" + Id() + "|02";
            // This gun has no device or station entries, yet saving and listing it still work.
            Api.Get($"User/PostCollect?usertoken={token}&devicecode={Uri.EscapeDataString(lone)}");
            Assert.Null((string)Api.Get("User/GetCollectGunInfo?usertoken=" + token)["data"].Single(g => (string)g["gun_code"] == lone)["stationName"]);
        }

        [Fact]
        public void ExpiredTokenIsRefused()
        {
            string token = Guid.NewGuid().ToString("N");
            // Each of these endpoints answers -10 for a token with no Token entry, whereas
            // GetAPPUserBalance answers 1 with a balance of 0.
            foreach (string path in new[] { "PostCollect?stationid=s&usertoken=", "GetCollectGunInfo?usertoken=", "GetCollectInfo?usertoken=",
                                            "DeleteCollect?stationid=s&usertoken=", "bindCar?carsCompany=a&carType=b&endurance=1&usertoken=" })
                Assert.Equal(-10, (int)Api.Get("User/" + path + token)["code"]);
        }

        [Fact]
        public void CarBrandsGroupedByLetterAndTheirTypes()
        {
            // The item ids are id, id - 1 and id - 2, all at least 999998. Only id, the brand b,
            // gets a car type.
            int id = new Random().Next(1000000, int.MaxValue);
            string b = "比" + Id(), a = "奥" + Id(), lone = "x" + Id();
            foreach (var (item, name) in new[] { (id, b), (id - 1, a), (id - 2, lone) })
            {
                Api.Execute("INSERT INTO ev_dictionary(itemid, itemname, classid) VALUES(@item, @name, 6)", new { item, name });
                Api.Execute("INSERT INTO ev_brand(brand, brandpicture) VALUES(@name, @pic)", new { name, pic = name + ".png" });
            }
            Api.Execute("INSERT INTO ev_typeinformation(brand, version, picture) VALUES(@id, 'V1', 'v1.png')", new { id });

            var groups = Api.Get("User/GetTotalCarsCompany")["data"];
            // Brands are expected under the upper-case letter they are filed by: b under "B", a
            // under "A" and the Latin x under "X". Each brand carries its ev_brand picture.
            Assert.Contains(groups["B"], c => (string)c["itemname"] == b && (string)c["brandpicture"] == b + ".png");
            Assert.Contains(groups["A"], c => (string)c["itemname"] == a);
            Assert.Contains(groups["X"], c => (string)c["itemname"] == lone);

            var types = Api.Get("User/getCarTypeByCarCompany?carCompany=" + Uri.EscapeDataString(b));
            Assert.Equal(1, (int)types["code"]);
            Assert.Equal("V1", (string)types["data"].Single()["version"]);
            // A brand with no type rows gives code 0.
            Assert.Equal(0, (int)Api.Get("User/getCarTypeByCarCompany?carCompany=" + Uri.EscapeDataString(a))["code"]);
        }

        [Fact]
        public void BindCarInsertsThenUpdates()
        {
            string token = Api.NewUser(out string login);
            // bindCar copies the phone and nickname from these Redis entries into the
            // lco_wxcustomer row.
            Api.HashSet(15, "UserAndPhone", login, "13800000000");
            Api.HashSet(15, "IDNickName", login, "昵称");
            string Bind(string type, int endurance) =>
                (string)Api.Get($"User/bindCar?usertoken={token}&carsCompany=C&carType={type}&endurance={endurance}&carPlate=P&productionDate=2021")["data"];

            Assert.Equal("success", Bind("T1", 300));
            // The second bind updates the same row rather than adding one, so the query below
            // returns a single row.
            Assert.Equal("success", Bind("T2", 450));
            var row = Api.Query<dynamic>("SELECT nickname, phone, carType, endurance FROM lco_wxcustomer WHERE openid=@login", new { login }).Single();
            Assert.Equal("昵称", (string)row.nickname);
            Assert.Equal("13800000000", (string)row.phone);
            // carType is stored as carsCompany + "-" + carType, here "C-T2".
            Assert.Equal("C-T2", (string)row.carType);
            Assert.Equal(450, (int)row.endurance);
        }

        [Fact]
        public async Task UploadImageSavesUnderCarsImages()
        {
            string brand = "vc" + Id(), name = brand + ".png";
            // The brand equals the file name without ".png", which is how the upload finds this
            // row and replaces 'old_vc.png'.
            Api.Execute("INSERT INTO ev_brand(brand, brandpicture) VALUES(@brand, 'old_vc.png')", new { brand });
            // The image bytes go in the multipart field "file" under the chosen file name.
            var form = new MultipartFormDataContent { { new ByteArrayContent(Convert.FromBase64String(Png)), "file", name } };
            var answer = Api.Post("User/UploadImage", form);
            Assert.Equal(1, (int)answer["code"]);
            Assert.Equal("/CarsImages/" + name, (string)answer["imageUrl"]);
            using (var http = new HttpClient())
                Assert.Equal(Convert.FromBase64String(Png), await http.GetByteArrayAsync("http://127.0.0.1:8080/CarsImages/" + name));
            Assert.Equal(name, Api.Query<string>("SELECT brandpicture FROM ev_brand WHERE brand = @brand", new { brand }).Single());
        }
    }
}
