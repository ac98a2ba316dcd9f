// Stand-in for the iOS keychain plugin: values kept in memory for the process.
using System.Collections.Generic;

namespace FSG.iOSKeychain
{
    public static class Keychain
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static string GetValue(string key)
        {
            lock (values) { string v; return values.TryGetValue(key, out v) ? v : null; }
        }

        public static void SetValue(string key, string value)
        {
            lock (values) { values[key] = value; }
        }
    }
}
