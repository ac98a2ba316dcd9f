// Stand-in for Firebase Messaging, Instance ID and Analytics: they accept their calls; no messages arrive.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string From { get; internal set; }
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public static Task SubscribeAsync(string topic) => Task.CompletedTask;
    }
}

namespace Firebase.InstanceId
{
    public sealed class FirebaseInstanceId
    {
        readonly string token = Guid.NewGuid().ToString("N");
        public static FirebaseInstanceId DefaultInstance { get; } = new FirebaseInstanceId();
        public Task<string> GetTokenAsync() => Task.FromResult(token);
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string name, string value) { Name = name; Value = value; }
        public Parameter(string name, long value) { Name = name; Value = value; }
        public Parameter(string name, double value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name, params Parameter[] parameters) { }
        public static void SetCurrentScreen(string screenName, string screenClass) { }
        public static void SetUserProperty(string name, string property) { }
    }
}
