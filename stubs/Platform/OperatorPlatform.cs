// Stand-in for the other operator's interconnection platform: the URL in the operator's NotifyURL
// (Redis db 12 hash ReverseOperator), to which PayLogic posts query_token, query_equip_business_policy,
// query_start_charge and query_stop_charge in place of notification_stationStatus.
// NotifyURL = http://127.0.0.1:8090/operator/<that operator's OperatorID>/notification_stationStatus.
// It reads that operator's secrets from Redis db 12 ReverseOperator, as the app does, checks the HMAC-MD5
// signature and the bearer token, decrypts the AES data, records each request (GET /operator/requests)
// and answers in the same envelope {Ret,Msg,Data,Sig}. Prices come from POST /operator/policies
// {"ConnectorID":…,"PolicyInfos":[{"StartTime":"000000","ElecPrice":…,"SevicePrice":…}]}.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using StackExchange.Redis;

namespace Platform;

static class OperatorPlatform
{
    class OperatorData
    {
        public string OperatorID { get; set; }
        public string OperatorSecret { get; set; }
        public string DataSecret { get; set; }
        public string DataSecretIV { get; set; }
        public string SigSecret { get; set; }
    }

    const int TokenSeconds = 7200;
    static Lazy<ConnectionMultiplexer> redis;
    // token -> (OperatorID it was issued to, expiry)
    static readonly Dictionary<string, (string OperatorID, DateTime Expire)> Tokens = new Dictionary<string, (string, DateTime)>();
    static readonly Dictionary<string, JsonNode> Policies = new Dictionary<string, JsonNode>();
    // connectors charging: from a start they took until their stop
    static readonly HashSet<string> Charging = new HashSet<string>();
    static readonly JsonArray Requests = new JsonArray();

    public static void Map(WebApplication app)
    {
        string redisConfiguration = app.Configuration["Redis"];
        redis = new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect(redisConfiguration + ",abortConnect=false"));

        app.MapPost("/operator/policies", async (HttpRequest request) =>
        {
            JsonObject body = await ChargingPlatform.ReadObject(request);
            if (body == null || body["ConnectorID"] == null || !(body["PolicyInfos"] is JsonArray))
                return Results.BadRequest("body must be {ConnectorID, PolicyInfos:[…]}");
            lock (Policies)
                Policies[body["ConnectorID"].ToString().Replace("|", "")] = body["PolicyInfos"].DeepClone();
            return Results.Ok();
        });

        app.MapGet("/operator/requests", () =>
        {
            lock (Requests)
                return Results.Content(Requests.ToJsonString(), "application/json");
        });

        app.MapPost("/operator/{operatorID}/{function}", async (string operatorID, string function, HttpRequest request) =>
        {
            OperatorData platform = GetOperator(operatorID);
            if (platform == null)
                return Results.Json(new { Ret = 500, Msg = "operator " + operatorID + " not in ReverseOperator", Data = "", Sig = "" });

            JsonObject header = await ChargingPlatform.ReadObject(request);
            string caller = (string)header?["OperatorID"], data = (string)header?["Data"],
                timeStamp = (string)header?["TimeStamp"], seq = (string)header?["Seq"], sig = (string)header?["Sig"];
            if (caller == null || data == null || timeStamp == null || seq == null || sig == null)
                return Reply(platform, 4003, "OperatorID, Data, TimeStamp, Seq and Sig are required", null);
            if (!string.Equals(HmacMd5(platform.SigSecret, caller + data + timeStamp + seq), sig, StringComparison.OrdinalIgnoreCase))
                return Reply(platform, 4001, "signature error", null);
            if (function != "query_token" && !ValidToken(request.Headers.Authorization.ToString(), caller))
                return Reply(platform, 4002, "token error", null);

            JsonObject query;
            try
            {
                query = JsonNode.Parse(Decrypt(data, platform.DataSecret, platform.DataSecretIV)) as JsonObject;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is JsonException)
            {
                query = null;
            }
            if (query == null)
                return Reply(platform, 4004, "Data is not an encrypted JSON object", null);

            lock (Requests)
                Requests.Add(new JsonObject { ["Operator"] = operatorID, ["Function"] = function, ["OperatorID"] = caller, ["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["Data"] = query.DeepClone() });

            string connectorID = (string)query["ConnectorID"];
            switch (function)
            {
                case "query_token":
                    string operatorId = (string)query["OperatorID"];
                    OperatorData login = operatorId == null ? null : GetOperator(operatorId);
                    if (login == null || login.OperatorSecret != (string)query["OperatorSecret"])
                        return Reply(platform, 0, "", new JsonObject { ["OperatorID"] = operatorId, ["SuccStat"] = 1, ["AccessToken"] = "", ["TokenAvailableTime"] = 0, ["FailReason"] = login == null ? 1 : 2 });
                    string token = Guid.NewGuid().ToString("N");
                    lock (Tokens)
                        Tokens[token] = (operatorId, DateTime.Now.AddSeconds(TokenSeconds));
                    return Reply(platform, 0, "", new JsonObject { ["OperatorID"] = operatorId, ["SuccStat"] = 0, ["AccessToken"] = token, ["TokenAvailableTime"] = TokenSeconds, ["FailReason"] = 0 });

                case "query_equip_business_policy":
                    JsonNode policyInfos = null;
                    lock (Policies)
                        if (connectorID != null && Policies.TryGetValue(connectorID, out JsonNode found))
                            policyInfos = found.DeepClone();
                    return Reply(platform, 0, "", new JsonObject
                    {
                        ["EquipBizSeq"] = (string)query["EquipBizSeq"],
                        ["ConnectorID"] = connectorID,
                        ["SuccStat"] = policyInfos == null ? 1 : 0,
                        ["FailReason"] = policyInfos == null ? 1 : 0,
                        ["SumPeriod"] = policyInfos == null ? 0 : policyInfos.AsArray().Count,
                        ["PolicyInfos"] = policyInfos ?? new JsonArray()
                    });

                case "query_start_charge":
                    // A connector that is charging refuses another start (FailReason 3: in use).
                    bool started;
                    lock (Charging)
                        started = Charging.Add(connectorID);
                    return Reply(platform, 0, "", new JsonObject { ["StartChargeSeq"] = (string)query["StartChargeSeq"], ["StartChargeSeqStat"] = started ? 1 : 5, ["ConnectorID"] = connectorID, ["SuccStat"] = started ? 0 : 1, ["FailReason"] = started ? 0 : 3 });

                case "query_stop_charge":
                    lock (Charging)
                        Charging.Remove(connectorID);
                    return Reply(platform, 0, "", new JsonObject { ["StartChargeSeq"] = (string)query["StartChargeSeq"], ["StartChargeSeqStat"] = 3, ["SuccStat"] = 0, ["FailReason"] = 0 });

                default:
                    return Reply(platform, 4004, function + " not supported", null);
            }
        });
    }

    static OperatorData GetOperator(string operatorID)
    {
        RedisValue value = redis.Value.GetDatabase(12).HashGet("ReverseOperator", operatorID);
        return value.IsNullOrEmpty ? null : JsonSerializer.Deserialize<OperatorData>(value.ToString(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
    }

    static bool ValidToken(string authorization, string operatorID)
    {
        if (!authorization.StartsWith("Bearer "))
            return false;
        lock (Tokens)
            return Tokens.TryGetValue(authorization.Substring(7).Trim(), out var issued) && issued.OperatorID == operatorID && issued.Expire > DateTime.Now;
    }

    // Envelope {Ret,Msg,Data,Sig}: Data is the AES-encrypted JSON, Sig the HMAC-MD5 of Ret+Msg+Data.
    // An error answer carries an empty object as Data: PayLogic.PostBody drops answers without Data.
    static IResult Reply(OperatorData platform, int ret, string msg, JsonObject data)
    {
        string encrypted = Encrypt((data ?? new JsonObject()).ToJsonString(), platform.DataSecret, platform.DataSecretIV);
        return Results.Json(new { Ret = ret, Msg = msg, Data = encrypted, Sig = HmacMd5(platform.SigSecret, ret + msg + encrypted) });
    }

    // AES-CBC, PKCS7, key and IV as the UTF-8 bytes of the secrets, Base64 text.
    static string Encrypt(string text, string key, string iv)
    {
        using Aes aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(key);
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(iv)));
    }

    static string Decrypt(string text, string key, string iv)
    {
        using Aes aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(key);
        return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), Encoding.UTF8.GetBytes(iv)));
    }

    // Upper-case hex of HMAC-MD5 over the UTF-8 bytes.
    static string HmacMd5(string key, string text)
    {
        return Convert.ToHexString(HMACMD5.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(text)));
    }
}
