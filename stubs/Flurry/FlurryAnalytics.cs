// Stand-in for the Flurry analytics plugins (both vendors' namespaces): sessions and events are accepted and dropped.
using System.Collections.Generic;

namespace KHD
{
    public sealed class FlurryAnalytics
    {
        public static FlurryAnalytics Instance { get; } = new FlurryAnalytics();
        public void SetAppVersion(string version) { }
        public void StartSession(string iOSApiKey, string androidApiKey) { }
    }
}

namespace TORVONO
{
    public sealed class FlurryAnalytics
    {
        public enum Gender { Male, Female }

        public static FlurryAnalytics Instance { get; } = new FlurryAnalytics();
        public void SetAppVersion(string version) { }
        public void SetUserId(string userId) { }
        public void SetGender(Gender gender) { }
        public void LogEvent(string eventName) { }
        public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters) { }
    }
}
