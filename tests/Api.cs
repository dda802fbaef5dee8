using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using System.Threading.Tasks;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;

namespace wxWebAPI.Tests
{
    /// <summary>
    /// What the tests reach of the running program (./run.sh start): its HTTP API, the Redis it reads,
    /// the SQL Server stand-in and the stand-ins of stubs/Platform.
    /// </summary>
    public static class Api
    {
        public const string App = "http://127.0.0.1:8080/api/";
        public const string Platform = "http://127.0.0.1:8090/";
        public const string Sql = "Data Source=127.0.0.1,14330;Initial Catalog=charge;User ID=sa;Password=charge";
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
        static readonly Lazy<ConnectionMultiplexer> redis = new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect("127.0.0.1:6379"));

        public static JToken Get(string path) => Send(HttpMethod.Get, App + path, null);
        public static JToken Post(string path, object body) => Send(HttpMethod.Post, App + path, body);
        public static JToken PlatformGet(string path) => Send(HttpMethod.Get, Platform + path, null);
        public static JToken PlatformPost(string path, object body) => Send(HttpMethod.Post, Platform + path, body);

        static JToken Send(HttpMethod method, string url, object body)
        {
            var request = new HttpRequestMessage(method, url);
            if (body is HttpContent content) request.Content = content;
            else if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");
            string text = http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        /// <summary>A Redis database as the program's RedisHelper sees it: strings as they are, other values as JSON.</summary>
        public static IDatabase Redis(int db) => redis.Value.GetDatabase(db);

        public static void HashSet(int db, string key, string field, object value) =>
            Redis(db).HashSet(key, field, value as string ?? JsonConvert.SerializeObject(value));

        public static int Execute(string sql, object param = null)
        {
            using (var conn = new SqlConnection(Sql)) return conn.Execute(sql, param);
        }

        public static IEnumerable<T> Query<T>(string sql, object param = null)
        {
            using (var conn = new SqlConnection(Sql)) return conn.Query<T>(sql, param).AsList();
        }

        /// <summary>A fresh user: a token in Redis db 15 mapped to a new login id.</summary>
        public static string NewUser(out string loginID)
        {
            string token = Guid.NewGuid().ToString("N");
            loginID = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
            HashSet(15, "Token", token, loginID);
            HashSet(15, "TokenReverse", loginID, token);
            return token;
        }
    }
}
