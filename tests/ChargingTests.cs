using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace wxWebAPI.Tests
{
    /// <summary>The app's charging jobs (UserController): APPStartCharge, GetChargingDevice, APPStopCharge.</summary>
    public class ChargingTests
    {
        const string Refused = "启动失败，请稍后再试，或选择其他设备";

        /// <summary>A gun of this platform at a new station, with its live data in db 3 (null: none yet).</summary>
        static string NewGun(int? connect = 0, int? work = 0)
        {
            string station = "T" + Guid.NewGuid().ToString("N").Substring(0, 13), code = station + "|001";
            Api.HashSet(5, "JKStationMap", station, station);
            Api.HashSet(15, "Station", station, new { StationId = station, StationName = "test", CompanyID = "C1" });
            Api.HashSet(5, "DeviceByDeviceCode", code, new { deviceid = station, subdevicetype = 502 });
            if (connect != null) SetGun(code, connect.Value, work.Value);
            return code;
        }

        /// <summary>The gun's live data as the pile reports it: connect switch (signal 5002) and work state (5006).
        /// 0/0 is an idle gun that may start, 1/1 a charging one.</summary>
        static void SetGun(string code, int connect, int work)
        {
            Api.HashSet(3, "RealDataList", code.Split('|')[0] + "|5002", new { Value = connect });
            Api.HashSet(3, "RealDataList", code.Split('|')[0] + "|5006", new { Value = work });
        }

        static JToken Start(string token, string code) =>
            Api.Get($"User/APPStartCharge?userToken={token}&deviceCode={Uri.EscapeDataString(code)}&nickname=t");

        static JToken Stop(string token, string code) =>
            Api.Get($"User/APPStopCharge?userToken={token}&deviceCode={Uri.EscapeDataString(code)}");

        /// <summary>The commands the charging platform got for a gun.</summary>
        static List<JToken> Commands(string code) =>
            Api.PlatformGet("control/commands").Where(c => (string)c["Body"]["DeviceCode"] == code).Select(c => c["Body"]).ToList();

        static List<string> ChargingDevice(string user) =>
            JsonConvert.DeserializeObject<List<string>>((string)Api.Redis(15).HashGet("ChargingDevice", user) ?? "[]");

        [Fact]
        public void StartSendsTheStartCommandAndListsTheDevice()
        {
            string token = Api.NewUser(out string user), code = NewGun();

            var answer = Start(token, code);

            Assert.Equal(1, (int)answer["code"]);
            var start = Assert.Single(Commands(code));
            Assert.Equal(5001, (int)start["ControlID"]);
            Assert.Equal(user, (string)start["UserID"]);
            Assert.Equal(new[] { code }, ChargingDevice(user));
            Assert.Equal((string)start["OrderID"], Api.Query<string>("SELECT orderid FROM lco_wxorder WHERE devicecode = @code", new { code }).Single());
        }

        [Fact]
        public void GetChargingDeviceShowsTheGunThePileReportsCharging()
        {
            string token = Api.NewUser(out _), code = NewGun();
            Assert.Equal(1, (int)Start(token, code)["code"]);
            SetGun(code, 1, 1);

            var answer = Api.Get("User/GetChargingDevice?userToken=" + token);

            Assert.Equal(1, (int)answer["code"]);
            Assert.Equal(new[] { code }, answer["data"].ToObject<string[]>());
        }

        [Fact]
        public void StopSendsTheStopCommandOnlyForTheUsersOwnDevice()
        {
            string token = Api.NewUser(out _), other = Api.NewUser(out _), code = NewGun();
            Assert.Equal(1, (int)Start(token, code)["code"]);

            var refused = Stop(other, code);
            var answer = Stop(token, code);

            Assert.Equal(0, (int)refused["code"]);
            Assert.Equal(1, (int)answer["code"]);
            var commands = Commands(code);
            Assert.Equal(new[] { 5001, 5003 }, commands.Select(c => (int)c["ControlID"]));
            Assert.Equal((string)commands[0]["OrderID"], (string)commands[1]["OrderID"]);
        }

        [Fact]
        public void StartIsRefusedOnAGunNotIdleOrAlreadyCharging()
        {
            string token = Api.NewUser(out string user), other = Api.NewUser(out _);
            string silent = NewGun(null), busy = NewGun();
            Assert.Equal(1, (int)Start(other, busy)["code"]);
            Thread.Sleep(1100); // a start within the same second as the last one is taken as a repeat of it

            foreach (string code in new[] { silent, busy })
            {
                var answer = Start(token, code);
                Assert.Equal(0, (int)answer["code"]);
                Assert.Equal(Refused, (string)answer["data"]);
            }
            Assert.Empty(Commands(silent));
            Assert.Single(Commands(busy));
            Assert.Empty(ChargingDevice(user));
        }

        [Fact]
        public void OtherOperatorsGunIsStartedAndStoppedOnItsPlatform()
        {
            // This platform's operator and the other one, whose platform (the stand-in) holds the gun.
            string manu = "MA" + Guid.NewGuid().ToString("N").Substring(0, 7), manu2 = "MB" + Guid.NewGuid().ToString("N").Substring(0, 7), teld = "ZDYL00001";
            foreach (string id in new[] { teld, manu, manu2 })
                Api.HashSet(12, "ReverseOperator", id, new
                {
                    OperatorID = id, OperatorSecret = id + "secret", DataSecret = "1234567890abcdef", DataSecretIV = "abcdef1234567890",
                    SigSecret = "sig" + id, NotifyURL = Api.Platform + "operator/" + id + "/notification_stationStatus"
                });
            string Gun(string owner)
            {
                string gunStation = "R" + Guid.NewGuid().ToString("N").Substring(0, 12), gun = gunStation + "|01";
                Api.HashSet(12, "ReverseGunMap", gun, owner);
                Api.HashSet(5, "JKStationMap", gunStation, gunStation);
                Api.HashSet(15, "Station", gunStation, new { StationId = gunStation, StationName = "test", CompanyID = "C1" });
                Api.HashSet(5, "DeviceByDeviceCode", gun, new { deviceid = gunStation, subdevicetype = 501 });
                Api.PlatformPost("operator/policies", new { ConnectorID = gun, PolicyInfos = new[] { new { StartTime = "000000", ElecPrice = 1.0, SevicePrice = 0.5 } } });
                return gun;
            }
            string code = Gun(manu), station = code.Split('|')[0], connector = station + "01";
            // A cached token the platform no longer takes (4002), under either operator id: it must be renewed and the query sent again.
            foreach (string id in new[] { teld, manu })
                Api.HashSet(12, "ReverseQueryToken", id, new { OperatorID = teld, Token = "stale", ExpireTime = DateTime.Now.AddHours(1) });
            // The user's last order on that gun, ended.
            string token = Api.NewUser(out string user);
            Api.HashSet(15, "DeviceInfo", code, new { DeviceCode = code, Openid = user, OrderID = "old", OrderState = 2, StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
            Api.HashSet(15, "ChargingDevice", user, new[] { code });

            Assert.Equal(1, (int)Stop(token, code)["code"]);
            Assert.Equal(1, (int)Start(token, code)["code"]);
            Assert.Equal(1, (int)Stop(token, code)["code"]);

            var sent = Api.PlatformGet("operator/requests").Where(r => (string)r["Data"]["ConnectorID"] == connector).ToList();
            Assert.Equal(new[] { "query_stop_charge", "query_equip_business_policy", "query_start_charge", "query_stop_charge" }, sent.Select(r => (string)r["Function"]));
            string order = (string)sent[2]["Data"]["StartChargeSeq"];
            Assert.StartsWith(teld, order);
            Assert.Equal(new[] { "old", order }, new[] { sent[0], sent[3] }.Select(r => (string)r["Data"]["StartChargeSeq"]));
            Assert.Empty(Commands(code));

            // Guns of two operators started at the same time: each gun's queries go to its own operator's platform.
            string[] owners = { manu, manu2 };
            var guns = Enumerable.Range(0, 8).Select(i => Gun(owners[i % 2])).ToList();
            // The 8 blocked starts must leave pool threads for the Redis client's and HttpClient's own work, here and in the tests beside this one.
            ThreadPool.SetMinThreads(32, 32);
            guns.AsParallel().WithDegreeOfParallelism(8).ForAll(gun => Start(Api.NewUser(out _), gun));
            var sentTo = Api.PlatformGet("operator/requests").ToLookup(r => (string)r["Data"]["ConnectorID"] ?? "", r => (string)r["Operator"]);
            for (int i = 0; i < guns.Count; i++)
                Assert.Equal(new[] { owners[i % 2], owners[i % 2] }, sentTo[guns[i].Replace("|", "")]);

            // A gun that this program has as free, but that the platform has charging: the platform refuses the start,
            // and the order is not saved as charging.
            Api.HashSet(15, "DeviceInfo", guns[0], new { DeviceCode = guns[0], Openid = user, OrderID = "old", OrderState = 2, StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
            Start(Api.NewUser(out _), guns[0]);
            Assert.Equal("old", (string)JObject.Parse(Api.Redis(15).HashGet("DeviceInfo", guns[0]))["OrderID"]);
        }
    }
}
