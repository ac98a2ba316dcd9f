/*
 * Gets a sign-in token by calling the authentication_getToken cloud function with the user id, and
 * reports the outcome to at most one of two callbacks on the Unity main thread. A cancelled call,
 * a failed call or a result without a string token goes to onError; only a readable token reaches
 * onComplete.
 */
using System;
using System.Collections.Generic;

using Firebase.Functions;

using Peldevio.Utility;

using UnityEngine;

using System.Threading.Tasks;

using Firebase.Extensions;

namespace Peldevio.Remoting.Authentication
{
    /// <summary>
    /// Class for generating token to be used in signing in to firebase.
    /// </summary>
    public class FirebaseAuthTokenSource : BasicObject, IFirebaseAuthTokenSource
    {
        /// <summary>
        /// Taken once from the default Firebase app at construction.
        /// </summary>
        FirebaseFunctions functions;

        public FirebaseAuthTokenSource()
        {
            functions = FirebaseFunctions.DefaultInstance;
        }

        /// <summary>
        /// Calls the cloud function authentication_getToken for the user
        /// </summary>
        /// <param name="uid">User id.</param>
        /// <param name="onComplete">Callback receiving the generated token</param>
        /// <param name="onError">Callback receiving the error</param>
        public void GenerateAuthToken(string uid, Action<string> onComplete, ErrorCallback onError)
        {
            Dictionary<string, object> json = new Dictionary<string, object>();
            // Payload for the function; "push" is sent as true on every call.
            json["uid"] = uid;
            json["push"] = true;
            // The continuation runs on the main thread, so the callbacks can use Unity APIs
            // directly.
            functions
                .GetHttpsCallable("authentication_getToken")
                .CallAsync(json)
                .ContinueWithOnMainThread((Task<HttpsCallableResult> task) =>
                {
                    if (task.IsCanceled)
                    {
                        Debug.LogError("FirebaseCloudFunctions.GenerateAuthToken: Cancelled");
                        if (onError != null)
                        {
                            // Cancellation is wrapped in an AggregateException so that onError
                            // receives the same type as it does for a faulted task.
                            onError(new AggregateException(new TaskCanceledException(task)));
                        }
                        return;
                    }
                    if (task.IsFaulted)
                    {
                        string justification = "";
                        // The first FunctionsException supplies the error code and message, but
                        // only for the log; onError still receives the whole aggregate. If there
                        // is no FunctionsException, the logged text is empty.
                        foreach (Exception exception in task.Exception.InnerExceptions)
                        {
                            if (exception is FunctionsException)
                            {
                                FunctionsException functionsException = (FunctionsException)exception;
                                justification = "Error [" + functionsException.ErrorCode + "]: " + functionsException.Message;
                                break;
                            }
                        }
                        Debug.LogError("FirebaseCloudFunctions.GenerateAuthToken: Failed with message = " + justification);
                        if (onError != null)
                        {
                            onError(task.Exception);
                        }
                        return;
                    }

                    String token;
                    try
                    {
                        // If Data is not a Dictionary<object, object>, the as-cast yields null and
                        // indexing throws. A missing key or a non-string value also throws, and
                        // all three cases land in the catch below.
                        Dictionary<object, object> resultData = task.Result.Data as Dictionary<object, object>;
                        token = (String)resultData["token"];
                    }
                    catch (Exception readException)
                    {
                        Debug.LogError("FirebaseCloudFunctions.GenerateAuthToken: Invalid result = " + readException.Message);
                        if (onError != null)
                        {
                            onError(new AggregateException(readException));
                        }
                        return;
                    }

                    //  Notify the delegate.
                    if (onComplete != null)
                    {
                        onComplete(token);
                    }
                });
        }
    }
}
