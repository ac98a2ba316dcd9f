// Stand-in for Firebase Remote Config: defaults, plus values fetched from a local JSON file (env FIREBASE_REMOTE_CONFIG_PATH).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using SimpleJSON;

namespace Firebase.RemoteConfig
{
    public enum ValueSource { StaticValue, RemoteValue, DefaultValue }

    public struct ConfigValue
    {
        readonly string text;

        internal ConfigValue(string text, ValueSource source) { this.text = text; Source = source; }

        public ValueSource Source { get; }
        public string StringValue => text ?? "";
        public long LongValue { get { long v; return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (long)DoubleValue; } }
        public double DoubleValue { get { double v; return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0; } }
        public bool BooleanValue
        {
            get
            {
                switch ((text ?? "").ToLowerInvariant())
                {
                    case "1": case "true": case "t": case "yes": case "y": case "on": return true;
                    default: return false;
                }
            }
        }
    }

    public static class FirebaseRemoteConfig
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
        static Dictionary<string, string> active = new Dictionary<string, string>();
        static Dictionary<string, string> fetched;

        public static void SetDefaults(IDictionary<string, object> values)
        {
            lock (gate)
            {
                defaults.Clear();
                foreach (var pair in values) defaults[pair.Key] = Text(pair.Value);
            }
        }

        public static ConfigValue GetValue(string key)
        {
            string v;
            lock (gate)
            {
                if (active.TryGetValue(key, out v)) return new ConfigValue(v, ValueSource.RemoteValue);
                if (defaults.TryGetValue(key, out v)) return new ConfigValue(v, ValueSource.DefaultValue);
            }
            return new ConfigValue(null, ValueSource.StaticValue);
        }

        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            return Task.Run(() =>
            {
                var values = new Dictionary<string, string>();
                var path = Environment.GetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_PATH");
                if (!string.IsNullOrEmpty(path))
                    foreach (var pair in JSONNode.Parse(File.ReadAllText(path)).AsObject) values[pair.Key] = pair.Value.Value;
                lock (gate) fetched = values;
            });
        }

        public static bool ActivateFetched()
        {
            lock (gate)
            {
                if (fetched == null) return false;
                active = fetched;
                fetched = null;
                return true;
            }
        }

        static string Text(object value)
        {
            if (value == null) return null;
            if (value is bool) return (bool)value ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
