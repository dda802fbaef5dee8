// Stand-in for the copied RedisHelper helper (namespace RedisHelp) that no registry serves:
// it hands on to StackExchange.Redis, one database per instance, strings kept as they are and
// every other value kept as JSON (Newtonsoft). Only the members that the code calls are here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace RedisHelp
{
    public class RedisHelper
    {
        private static readonly ConcurrentDictionary<string, ConnectionMultiplexer> connections = new ConcurrentDictionary<string, ConnectionMultiplexer>();
        private readonly IDatabase db;

        public RedisHelper(int dbNum) : this(dbNum, null)
        {
        }

        public RedisHelper(int dbNum, string readWriteHosts)
        {
            string hosts = readWriteHosts ?? ConfigurationManager.ConnectionStrings["RedisExchangeHosts"].ConnectionString;
            db = connections.GetOrAdd(hosts, h => ConnectionMultiplexer.Connect(h)).GetDatabase(dbNum);
        }

        private static string ConvertJson<T>(T value)
        {
            return value is string ? value as string : JsonConvert.SerializeObject(value);
        }

        private static T ConvertObj<T>(RedisValue value)
        {
            if (value.IsNull) return default(T);
            if (typeof(T) == typeof(string)) return (T)(object)value.ToString();
            return JsonConvert.DeserializeObject<T>(value);
        }

        public T HashGet<T>(string key, string dataKey)
        {
            return ConvertObj<T>(db.HashGet(key, dataKey));
        }

        public string HashGetString(string key, string dataKey)
        {
            return db.HashGet(key, dataKey);
        }

        public bool HashSet<T>(string key, string dataKey, T t)
        {
            return db.HashSet(key, dataKey, ConvertJson(t));
        }

        public bool HashDelete(string key, string dataKey)
        {
            return db.HashDelete(key, dataKey);
        }

        public bool HashExists(string key, string dataKey)
        {
            return db.HashExists(key, dataKey);
        }

        public List<T> HashValues<T>(string key)
        {
            return db.HashValues(key).Select(ConvertObj<T>).ToList();
        }

        public long ListLeftPush<T>(string key, T value)
        {
            return db.ListLeftPush(key, ConvertJson(value));
        }

        public long ListRightPush<T>(string key, T value)
        {
            return db.ListRightPush(key, ConvertJson(value));
        }

        public bool GeoAdd(string key, string member, double longitude, double latitude)
        {
            return db.GeoAdd(key, longitude, latitude, member);
        }

        public bool GeoRemove(string key, string member)
        {
            return db.GeoRemove(key, member);
        }

        public Dictionary<string, GeoPosition> GeoRadius(string key, double longitude, double latitude, double radius, GeoUnit unit, int count, Order order, GeoRadiusOptions options)
        {
            // The answer maps each member to its position, so the coordinates are always asked for.
            return db.GeoRadius(key, longitude, latitude, radius, unit, count, order, options | GeoRadiusOptions.WithCoordinates)
                .ToDictionary(r => r.Member.ToString(), r => r.Position.Value);
        }
    }
}
