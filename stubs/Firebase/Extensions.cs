// Stand-in for Firebase's task extensions: a continuation runs on the engine's frame loop (the main thread).
using System;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            var done = new TaskCompletionSource<bool>();
            task.ContinueWith(finished => UnityEngine.Host.Post(() =>
            {
                try { continuation(finished); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }));
            return done.Task;
        }
    }
}
