// Stand-in for Firebase Functions: callables come from a registry that the host fills.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Functions
{
    public enum FunctionsErrorCode { None, Cancelled, Unknown, InvalidArgument, DeadlineExceeded, NotFound, Internal = 13 }

    public class FunctionsException : FirebaseException
    {
        public FunctionsException(FunctionsErrorCode code, string message, Exception inner = null) : base((int)code, message, inner) { ErrorCode = code; }
        public new FunctionsErrorCode ErrorCode { get; }
    }

    public class HttpsCallableResult
    {
        internal HttpsCallableResult(object data) { Data = data; }
        public object Data { get; }
    }

    public class HttpsCallableReference
    {
        readonly FirebaseFunctions functions;
        readonly string name;

        internal HttpsCallableReference(FirebaseFunctions functions, string name) { this.functions = functions; this.name = name; }

        public Task<HttpsCallableResult> CallAsync(object data = null)
        {
            Func<object, object> callable;
            lock (functions.Callables) functions.Callables.TryGetValue(name, out callable);
            if (callable == null)
                return Task.FromException<HttpsCallableResult>(new FunctionsException(FunctionsErrorCode.NotFound, "NOT_FOUND: " + name));
            return Task.Run(() =>
            {
                try { return new HttpsCallableResult(callable(data)); }
                catch (FunctionsException) { throw; }
                catch (Exception e) { throw new FunctionsException(FunctionsErrorCode.Internal, "INTERNAL: " + e.Message, e); }
            });
        }
    }

    public sealed class FirebaseFunctions
    {
        internal readonly Dictionary<string, Func<object, object>> Callables = new Dictionary<string, Func<object, object>>();

        public static FirebaseFunctions DefaultInstance { get; } = new FirebaseFunctions();

        // The host's part: makes a function callable by name.
        public void Register(string name, Func<object, object> callable)
        {
            lock (Callables) Callables[name] = callable;
        }

        public HttpsCallableReference GetHttpsCallable(string name) => new HttpsCallableReference(this, name);
    }
}
