/*
 * Drives the App and User account endpoints of the running program over HTTP and checks the result
 * in Redis db 15, the SQL tables and the notification log. Phone gives each test its own number,
 * so tests do not share PIN or token records. Most tests get a PIN either through SendPIN and then
 * read it back with Pin, or by writing it straight into the "PIN" hash with PutPin, which skips
 * the send limits. Login builds on PutPin and CheckPIN to get a token for a new user. Several
 * tests call the App and User routes of one action in turn, so both must answer alike.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace wxWebAPI.Tests
{
    /// <summary>App and User controllers: app version, PIN, login, phone, share card and notice.</summary>
    public class AccountTests
    {
        /// <summary>
        /// Four levels up from the test assembly's base directory reaches src, where the tests read
        /// Logs/Notification.log and Web.config.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/"));

        /// <summary>
        /// The Random is seeded from a new Guid so that two numbers drawn in the same tick still
        /// differ; D8 pads to eight digits, so 42 gives "13900000042", always 11 characters.
        /// </summary>
        static string Phone() => "139" + new Random(Guid.NewGuid().GetHashCode()).Next(0, 100000000).ToString("D8");

        /// <summary>
        /// Lower-case hex of the MD5 of the UTF-8 bytes, 32 characters, the form sent in the
        /// requests' MD5 fields.
        /// </summary>
        static string MD5(string s) =>
            string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));

        static int SendPIN(string phone, string controller = "User", string md5 = null)
        {
            // Now's ticks serve as RequestTime, and the default signature is MD5(phone + time)
            // over that same string.
            string time = DateTime.Now.Ticks.ToString();
            // A given md5 replaces the computed one, which lets SendPINRefusals send a wrong
            // signature; only the answer's "code" is returned.
            return (int)Api.Post(controller + "/SendPIN", new { PhoneNum = phone, RequestTime = time, MD5 = md5 ?? MD5(phone + time) })["code"];
        }

        /// <summary>
        /// The "PIN" field holds a JSON record per phone; this throws if no PIN was ever stored for
        /// it.
        /// </summary>
        static string Pin(string phone) => (string)JObject.Parse(Api.Redis(15).HashGet("PIN", phone))["PIN"];

        /// <summary>
        /// LastSendTime and SendCount are written as given, so tests can set the send interval and
        /// the day's count without waiting.
        /// </summary>
        static void PutPin(string phone, string pin, DateTime sent, int count) =>
            Api.HashSet(15, "PIN", phone, new { PIN = pin, LastSendTime = sent, SendCount = count });

        static JToken CheckPIN(string phone, string pin, string controller = "User") =>
            Api.Post(controller + "/CheckPIN", new { Key = phone, Value = pin });

        /// <summary>A new user logged in with a PIN: its token.</summary>
        static string Login(string phone)
        {
            // A fixed PIN is written directly, so Login can run twice in a row for one phone with
            // no send-interval refusal.
            PutPin(phone, "246810", DateTime.Now, 1);
            return (string)CheckPIN(phone, "246810")["data"]["userToken"];
        }

        [Fact]
        public void SendPINKeepsThePinAndWritesTheNotice()
        {
            string phone = Phone();
            Assert.Equal(1, SendPIN(phone, "App"));
            string pin = Pin(phone);
            Assert.Matches("^[0-9]{6}$", pin);
            // The log line must hold both the phone and the stored PIN, tying the notice to this
            // very send.
            Assert.Contains(File.ReadLines(Root + "Logs/Notification.log"), l => l.Contains(phone) && l.Contains(pin));
        }

        [Fact]
        public void SendPINRefusals()
        {
            string phone = Phone();
            Assert.Equal(-3, SendPIN(phone, md5: "0"));
            Assert.Equal(1, SendPIN(phone));
            Assert.Equal(-2, SendPIN(phone));                                   // again within the interval
            // Two minutes back clears the interval check, so the -1 below comes from the count of
            // 10 alone.
            PutPin(phone, "1", DateTime.Now.AddMinutes(-2), 10);
            Assert.Equal(-1, SendPIN(phone, "App"));                            // the day's maximum sent
            // The same count of 10 with a send a day back is accepted, so the count only holds for
            // the day of LastSendTime.
            PutPin(phone, "1", DateTime.Now.AddDays(-1), 10);
            Assert.Equal(1, SendPIN(phone));                                    // a new day counts again
        }

        [Fact]
        public void CheckPINLogsTheNewUserIn()
        {
            string phone = Phone();
            SendPIN(phone);
            Assert.Equal(0, (int)CheckPIN(phone, "x")["code"]);
            // An empty body yields the error envelope, code aside, with this error text.
            Assert.Equal("系统错误", (string)Api.Post("App/CheckPIN", new { })["error"]);
            var answer = CheckPIN(phone, Pin(phone), "App");
            Assert.Equal(1, (int)answer["code"]);
            string token = (string)answer["data"]["userToken"];
            // The "Token" hash maps the new token back to the phone, which GetAPPUser and
            // GetPhoneNumber then resolve.
            Assert.Equal(phone, (string)Api.Redis(15).HashGet("Token", token));
            Assert.Equal(phone, (string)Api.Get("User/GetAPPUser?userToken=" + token)["data"]["loginid"]);
            // Exactly one app_user row: the first login creates the user once.
            Assert.Single(Api.Query<string>("SELECT loginid FROM app_user WHERE loginid = @phone", new { phone }));
            Assert.Equal(phone, (string)Api.Get("User/GetPhoneNumber?userToken=" + token)["phoneNumber"]);
        }

        [Fact]
        public void StalePINIsRefused()
        {
            string phone = Phone();
            // A PIN last sent 11 minutes ago is past its lifetime for both CheckPIN and APPLogin.
            PutPin(phone, "135790", DateTime.Now.AddMinutes(-11), 1);
            Assert.Equal(0, (int)CheckPIN(phone, "135790")["code"]);
            // APPLogin's signature is MD5(phone + DeviceID + PIN), here with DeviceID "d".
            Assert.Equal(0, (int)Api.Post("User/APPLogin", new { PhoneNum = phone, DeviceID = "d", MD5 = MD5(phone + "d135790") })["code"]);
        }

        [Fact]
        public void APPLoginWithThePinOfTheDevice()
        {
            string phone = Phone();
            SendPIN(phone);
            string pin = Pin(phone);
            // The signature is built with "dev2" while DeviceID says "dev1", so the login is
            // refused.
            Assert.Equal(0, (int)Api.Post("App/APPLogin", new { PhoneNum = phone, DeviceID = "dev1", MD5 = MD5(phone + "dev2" + pin) })["code"]);
            var answer = Api.Post("User/APPLogin", new { PhoneNum = phone, DeviceID = "dev1", MD5 = MD5(phone + "dev1" + pin) });
            Assert.Equal(phone, (string)answer["data"]["user"]["loginid"]);
            Assert.Equal(phone, (string)Api.Get("User/GetAPPUser?userToken=" + answer["data"]["userToken"])["data"]["loginid"]);
        }

        [Fact]
        public void ANewLoginExpiresTheOldToken()
        {
            string phone = Phone();
            // The second login replaces the first token for the phone.
            string old = Login(phone), now = Login(phone);
            Assert.Equal(-10, (int)Api.Get("User/GetPhoneNumber?userToken=" + old)["code"]);
            // The expired token is refused with -10 before the PIN is checked.
            Assert.Equal(-10, (int)Api.Post("User/CheckAndUpdatePhone", new { oldPhone = phone, newPhone = phone, pin = "246810", usertoken = old })["code"]);
            Assert.Equal(phone, (string)Api.Get("User/GetPhoneNumber?userToken=" + now)["phoneNumber"]);
        }

        [Fact]
        public void PhoneChangedWithAFreshPIN()
        {
            string phone = Phone(), other = Phone(), token = Login(phone);
            SendPIN(other);
            var change = new { oldPhone = phone, newPhone = other, pin = "x", usertoken = token };
            // The PIN was sent to the new phone, so "x" is refused and the phone stays unchanged.
            Assert.Equal(0, (int)Api.Post("User/CheckAndUpdatePhone", change)["code"]);
            // The PIN stored for the new phone is accepted, and the same token now resolves to it.
            Assert.Equal(1, (int)Api.Post("User/CheckAndUpdatePhone", new { change.oldPhone, change.newPhone, pin = Pin(other), change.usertoken })["code"]);
            Assert.Equal(other, (string)Api.Get("User/GetPhoneNumber?userToken=" + token)["phoneNumber"]);
        }

        [Fact]
        public void DecryptPhoneNumberWithTheSessionKey()
        {
            // NewUser's login id stands as the openid for the "SessionKey" hash and the
            // lco_wxcustomer row.
            string token = Api.NewUser(out string openid), phone = Phone();
            using (var aes = Aes.Create())
            {
                // A 128-bit key is stored base64 under the openid; Aes.Create defaults to CBC with
                // PKCS7 padding, which the server must undo with the same key and IV.
                aes.KeySize = 128;
                Api.HashSet(15, "SessionKey", openid, Convert.ToBase64String(aes.Key));
                byte[] plain = Encoding.UTF8.GetBytes(new JObject { ["phoneNumber"] = phone, ["watermark"] = new JObject { ["appid"] = "wx1" } }.ToString());
                string data = Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
                // Base64 can hold "+", "/" and "=", so data and iv are URL-escaped.
                var answer = Api.Get($"User/DecryptPhoneNumber?userToken={token}&encryptedData={Uri.EscapeDataString(data)}&iv={Uri.EscapeDataString(Convert.ToBase64String(aes.IV))}&nickname=n");
                Assert.Equal(phone, (string)answer["phoneNumber"]);
                // The second payload has a watermark but no phoneNumber, and is answered with code
                // 0 and no watermark.
                plain = Encoding.UTF8.GetBytes(new JObject { ["watermark"] = new JObject { ["appid"] = "wx1" } }.ToString());
                data = Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
                answer = Api.Get($"User/DecryptPhoneNumber?userToken={token}&encryptedData={Uri.EscapeDataString(data)}&iv={Uri.EscapeDataString(Convert.ToBase64String(aes.IV))}&nickname=n");
                Assert.Equal(0, (int)answer["code"]);
                Assert.Null(answer["watermark"]);
            }
            // The phone kept is the one from the first, successful decrypt.
            Assert.Equal(phone, (string)Api.Get("User/GetPhoneNumber?userToken=" + token)["phoneNumber"]);
            Assert.Equal(phone, Api.Query<string>("SELECT phone FROM lco_wxcustomer WHERE openid = @openid", new { openid }).Single());
        }

        [Fact]
        public void CheckAPPVersionTellsOlderClientsToUpdate()
        {
            // The stored version code is 15 with update 2: client 14 is told update 2 and the URL,
            // client 15 gets update 0.
            Api.HashSet(15, "AppInfo", "APPVersion", new { versionName = "1.5", versionCode = 15, update = 2, downloadUrl = "u" });
            var older = Api.Get("App/CheckAPPVersion?version=14")["data"];
            Assert.Equal(2, (int)older["update"]);
            Assert.Equal("u", (string)older["downloadUrl"]);
            Assert.Equal(0, (int)Api.Get("User/CheckAPPVersion?version=15")["data"]["update"]);
        }

        [Fact]
        public void ShareCardAndNoticeFromTheSettings()
        {
            // Every "add" element with a key attribute goes into the dictionary, which is how
            // shareTitle and the message settings are read.
            var settings = XDocument.Load(Root + "Web.config").Descendants("add").Where(e => e.Attribute("key") != null)
                .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            foreach (string c in new[] { "App", "User" })
                Assert.Equal(settings["shareTitle"], (string)Api.Get(c + "/GetShareInfo")["data"]["title"]);
            var notice = Api.Get("User/GetAlarmInfo");
            // The notice is expected only strictly between MessageStartTime and MessageEndTime by
            // local time; its content is compared only then.
            bool open = DateTime.Parse(settings["MessageStartTime"]) < DateTime.Now && DateTime.Now < DateTime.Parse(settings["MessageEndTime"]);
            Assert.Equal(open ? 1 : 0, (int)notice["code"]);
            if (open) Assert.Equal(settings["TendMessage"], (string)notice["data"]["content"]);
        }
    }
}
