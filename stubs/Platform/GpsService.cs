// Stand-in for the GPS tracking service of wxWebAPI/business/CarPosition.cs (app setting GPSAPI = http://127.0.0.1:8090/gps/).
// POST api/auth {loginName,timestamp,sign} signs in an account of setting GpsAccounts (loginName -> API key, sign =
// md5(md5(key)+timestamp)) and answers {code,expiresIn,accessToken}; GET api/device/location?accessToken&imei and
// api/device/track/history?accessToken&imei&startTime&endTime (unix seconds) answer {code,data} from the positions
// a test or a person put there with POST /gps/positions {"imei":…,"time":<unix seconds>,"lat":…,"lng":…}.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Platform;

static class GpsService
{
    class Position
    {
        public string imei { get; set; }
        public long time { get; set; }
        public double lat { get; set; }
        public double lng { get; set; }
    }

    const int TokenSeconds = 7200;
    static readonly Dictionary<string, DateTime> Tokens = new Dictionary<string, DateTime>();
    static readonly List<Position> Positions = new List<Position>();

    public static void Map(WebApplication app)
    {
        app.MapPost("/gps/positions", (Position position) =>
        {
            if (string.IsNullOrEmpty(position.imei))
                return Results.BadRequest("imei is required");
            if (position.time == 0)
                position.time = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            lock (Positions)
                Positions.Add(position);
            return Results.Ok();
        });

        app.MapPost("/gps/api/auth", async (HttpRequest request) =>
        {
            JsonObject login = await ChargingPlatform.ReadObject(request);
            string loginName = (string)login?["loginName"], timestamp = login?["timestamp"]?.ToString();
            string key = loginName == null ? null : app.Configuration["GpsAccounts:" + loginName];
            if (key == null || timestamp == null || (string)login["sign"] != Md5(Md5(key) + timestamp))
                return Results.Json(new { code = 1, message = "loginName or sign is wrong" });
            string token = Guid.NewGuid().ToString("N");
            lock (Tokens)
                Tokens[token] = DateTime.Now.AddSeconds(TokenSeconds);
            return Results.Json(new { code = 0, expiresIn = TokenSeconds, accessToken = token });
        });

        app.MapGet("/gps/api/device/location", (string accessToken, string imei) =>
        {
            if (!ValidToken(accessToken))
                return Results.Json(new { code = 2, message = "accessToken is invalid or expired" });
            Position last;
            lock (Positions)
                last = Positions.Where(p => p.imei == imei).OrderBy(p => p.time).LastOrDefault();
            if (last == null)
                return Results.Json(new { code = 3, message = "no position for imei " + imei });
            return Results.Json(new { code = 0, data = last });
        });

        app.MapGet("/gps/api/device/track/history", (string accessToken, string imei, long startTime, long endTime) =>
        {
            if (!ValidToken(accessToken))
                return Results.Json(new { code = 2, message = "accessToken is invalid or expired" });
            List<Position> track;
            lock (Positions)
                track = Positions.Where(p => p.imei == imei && p.time >= startTime && p.time <= endTime).OrderBy(p => p.time).ToList();
            return Results.Json(new { code = 0, data = track });
        });
    }

    static bool ValidToken(string accessToken)
    {
        lock (Tokens)
            return accessToken != null && Tokens.TryGetValue(accessToken, out DateTime expire) && expire > DateTime.Now;
    }

    // Lower-case hex MD5 of the UTF-8 bytes.
    static string Md5(string text)
    {
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }
}
