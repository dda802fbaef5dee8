// Stand-in for the charging platform's control API (app setting controlAPI = http://127.0.0.1:8090/control/)
// and data API (app setting chargeAPI = http://127.0.0.1:8090/charge/).
// Control: POST StartCharge takes a ChargeApplyInfo (ControlID 5001 start, 5003 stop), records it and
// answers {"code":"1"}; a test reads the commands back with GET /control/commands.
// Data: GET GetGunInfo?index=&indexType=2 answers {"code":1,"result":GunInfo} from the GunInfo JSON
// a test or a person put there with POST /charge/guns?index=<device code>.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Platform;

static class ChargingPlatform
{
    static readonly JsonArray Commands = new JsonArray();
    static readonly Dictionary<string, JsonNode> Guns = new Dictionary<string, JsonNode>();

    public static void Map(WebApplication app)
    {
        app.MapPost("/control/StartCharge", async (HttpRequest request) =>
        {
            JsonObject apply = await ReadObject(request);
            if (apply == null || apply["DeviceCode"] == null || apply["ControlID"] == null)
                return Results.Json(new { code = "0", error = "body must be a ChargeApplyInfo with DeviceCode and ControlID" });
            lock (Commands)
                Commands.Add(new JsonObject { ["Command"] = "StartCharge", ["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["Body"] = apply });
            return Results.Json(new { code = "1" });
        });

        app.MapGet("/control/commands", () =>
        {
            lock (Commands)
                return Results.Content(Commands.ToJsonString(), "application/json");
        });

        app.MapPost("/charge/guns", async (string index, HttpRequest request) =>
        {
            JsonObject gun = await ReadObject(request);
            if (gun == null)
                return Results.BadRequest("body must be a GunInfo JSON object");
            lock (Guns)
                Guns[index] = gun;
            return Results.Ok();
        });

        app.MapGet("/charge/GetGunInfo", (string index, int indexType) =>
        {
            if (indexType != 2)
                return Results.Json(new { code = 0, error = "indexType " + indexType + " not supported" });
            lock (Guns)
            {
                if (!Guns.TryGetValue(index, out JsonNode gun))
                    return Results.Json(new { code = 0, error = "no gun " + index });
                return Results.Content(new JsonObject { ["code"] = 1, ["result"] = gun.DeepClone() }.ToJsonString(), "application/json");
            }
        });
    }

    internal static async Task<JsonObject> ReadObject(HttpRequest request)
    {
        string body = await new StreamReader(request.Body).ReadToEndAsync();
        try
        {
            return JsonNode.Parse(body) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
