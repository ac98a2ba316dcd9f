/*
 * Wraps the default FirebaseAuth instance. Each asynchronous Firebase call is continued with
 * ContinueWith, and its result is posted back to Unity's update loop through
 * UnityThread.ExecuteInUpdate before onComplete or onError runs. State changes from FirebaseAuth,
 * and the one SignOut raises by hand, are forwarded the same way to the single OnAuthStateChanged
 * delegate, which consumers combine with += and -=.
 */
using System;

using Firebase.Auth;

using Peldevio.Utility;

using UnityEngine;

namespace Peldevio.Remoting.Authentication
{
    public class FirebaseAuthenticationProvider : BasicObject, IAuthenticationProvider, IAuthenticationResponder
    {
        FirebaseAuth auth;
        /// <summary>
        /// Starts as null, so the constructor's immediate AuthStateChanged call only logs; no
        /// listener can be attached before construction finishes.
        /// </summary>
        Action onAuthStateChanged;

        public FirebaseAuthenticationProvider()
        {
            auth = FirebaseAuth.DefaultInstance;
            auth.StateChanged += AuthStateChanged;
            AuthStateChanged(this, null);
        }

        ~FirebaseAuthenticationProvider()
        {
            auth.StateChanged -= AuthStateChanged;
            auth = null;
        }

        public Firebase.Auth.FirebaseUser CurrentFirebaseUser { get { return auth.CurrentUser; } }

        /// <summary>
        /// A plain property rather than an event, so an assignment replaces every listener; += and
        /// -= on it read, combine and write back.
        /// </summary>
        public Action OnAuthStateChanged
        {
            get { return this.onAuthStateChanged; }
            set { this.onAuthStateChanged = value; }
        }

        /// <summary>
        /// Links an email credential to the user who is already signed in, so CurrentUser must be
        /// non-null. Like the other methods here, it calls onComplete and onError without null
        /// checks, so both must be supplied.
        /// </summary>
        public void RegisterWithEmailAndPassword(string email, string password, Action onComplete, ErrorCallback onError)
        {
            var credential = EmailAuthProvider.GetCredential(email, password);   
            this.auth.CurrentUser.LinkWithCredentialAsync(credential).ContinueWith(task => {
                UnityThread.ExecuteInUpdate(() => {
                    // Canceled is tested before Faulted and each branch returns, so exactly one
                    // callback runs per task.
                    if (task.IsCanceled) {
                        Debug.LogError("LinkWithCredentialAsync was canceled.");
                        onError(FirebaseConnector.GenerateException("LinkWithCredentialAsync was canceled"));
                        return;
                    }
                    if (task.IsFaulted) {
                        Debug.LogError("LinkWithCredentialAsync encountered an error: " + task.Exception);
                        onError(task.Exception);
                        return;
                    }
                    onComplete();
                });
            });
        }

        public void SignInWithEmailAndPassword(string email, string password, Action onComplete, ErrorCallback onError)
        {
            this.auth.SignInWithEmailAndPasswordAsync(email, password).ContinueWith(task => {
                UnityThread.ExecuteInUpdate(() =>
                {
                    if (task.IsCanceled)
                    {
                        Debug.LogError("FirebaseAuthenticationProvider.SignInWithEmailAndPassword(): SignInWithEmailAndPasswordAsync was canceled.");
                        onError(FirebaseConnector.GenerateException("SignInWithEmailAndPasswordAsync was canceled."));
                        return;
                    }
                    if (task.IsFaulted)
                    {
                        Debug.LogError("FirebaseAuthenticationProvider.SignInWithEmailAndPassword(): SignInWithEmailAndPasswordAsync encountered an error: " + task.Exception);
                        onError(task.Exception);
                        return;
                    }

                    // task.Result is read only after the cancel and fault checks have passed.
                    Firebase.Auth.FirebaseUser newUser = task.Result;
                    Debug.LogFormat("FirebaseAuthenticationProvider.SignInWithEmailAndPassword(): User signed in successfully with email/pass: {0} ({1})", newUser.Email, newUser.UserId);
                    onComplete();
                });
            });
        }

        public void SignInWithToken(string token, Action onComplete, ErrorCallback onError)
        {
            auth.SignInWithCustomTokenAsync(token).ContinueWith(task =>
            {
                UnityThread.ExecuteInUpdate(() =>
                {
                    if (task.IsCanceled)
                    {
                        Debug.LogError("SignInWithCustomTokenAsync was canceled.");
                        onError(FirebaseConnector.GenerateException("SignInWithCustomTokenAsync was canceled."));
                        return;
                    }
                    if (task.IsFaulted)
                    {
                        Debug.LogError("SignInWithCustomTokenAsync encountered an error: " + task.Exception);
                        onError(task.Exception);
                        return;
                    }

                    Firebase.Auth.FirebaseUser newUser = task.Result;
                    Debug.LogFormat("User signed in successfully with a token: {0} ({1})", newUser.DisplayName, newUser.UserId);
                    onComplete();
                });
            });
        }

        /// <summary>
        /// Completes synchronously: the state change is raised by hand right after SignOut, and
        /// onComplete follows at once. onError is never called.
        /// </summary>
        public void SignOut(Action onComplete, ErrorCallback onError)
        {
            Debug.Log("FirebaseAuthenticationProvider.SignOut ()");
            this.auth.SignOut();
            AuthStateChanged(this, null);
            onComplete();
        }

        /// <summary>
        /// The delegate's current value is read here and queued, so a listener removed after this
        /// point but before the next update still receives the notification.
        /// </summary>
        void AuthStateChanged(object sender, EventArgs eventArgs)
        {
            Debug.Log("FirebaseAuthenticationProvider.AuthStateChanged()");
            if (this.OnAuthStateChanged != null) {
                UnityThread.ExecuteInUpdate(this.OnAuthStateChanged);
            }
        }
    }
}
