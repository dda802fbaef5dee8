/*
 * Integration tests that post to the WFTPAY endpoints through the Api helper and check the
 * returned JSON envelope's code and data. The first test also checks the pay parameters against
 * the order the platform recorded for the new user's openid.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace wxWebAPI.Tests
{
    public class WftPayTests
    {
        [Fact]
        public void MiniProgramPayPlacesAnUnpaidOrderWithTheGateway()
        {
            string token = Api.NewUser(out string openid);
            var answer = Api.Post("WFTPAY/WFTMINAPay", new { userToken = token, fee = 150, deviceCode = "610100000001|01", nickName = "wft" });
            Assert.Equal(1, (int)answer["code"]);
            // The data field holds a JSON string, so it is parsed a second time.
            var pay = JObject.Parse((string)answer["data"]);
            var order = (JObject)Assert.Single(Api.PlatformGet("wftpay/orders?sub_openid=" + openid));
            // The package must carry exactly the prepay_id of the one recorded order.
            Assert.Equal("prepay_id=" + order["prepay_id"], (string)pay["package"]);
            Assert.Equal("150", (string)order["total_fee"]);
            Assert.Equal("NOTPAY", (string)order["trade_state"]);
            Assert.False(string.IsNullOrEmpty((string)pay["paySign"]));
        }

        [Fact]
        public void TokenWithoutUserGetsNoParameters()
        {
            // A freshly generated GUID token matches no user.
            var answer = Api.Post("WFTPAY/WFTMINAPay", new { userToken = Guid.NewGuid().ToString("N"), fee = 150, deviceCode = "610100000001|01", nickName = "wft" });
            Assert.Equal(0, (int)answer["code"]);
            Assert.Equal(JTokenType.Null, answer["data"].Type);
        }

        [Fact]
        public void NotifyAnswersEmpty()
        {
            // Even an empty XML body must get an empty string back.
            Assert.Equal("", (string)Api.Post("WFTPAY/WFTMINAPayNotify", new System.Net.Http.StringContent("<xml></xml>")));
        }
    }
}
