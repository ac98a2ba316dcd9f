// Stand-in for the Firebase SDK: the app, its dependency check and its exception.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public class FirebaseException : Exception
    {
        public FirebaseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public FirebaseException(int errorCode, string message, Exception inner) : base(message, inner) { ErrorCode = errorCode; }
        public int ErrorCode { get; }
    }

    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
        public string DatabaseUrl { get; internal set; }

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);

        internal static Task<T> Fail<T>(int code, string message)
        {
            var source = new TaskCompletionSource<T>();
            source.SetException(new FirebaseException(code, message));
            return source.Task;
        }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) { app.DatabaseUrl = url; }
    }
}
