/*
 * Runs token sign-in, email registration, email sign-in and sign-out through an authentication
 * provider and reports the resulting identity to UserIdentity. Each operation detaches
 * OnAuthStateChanged from the provider before it starts and reattaches it in both the success and
 * failure callbacks. While an operation runs, the operation's own callback reports the identity
 * instead of the generic state handler; for the email flows that callback also passes the
 * password. The token path first asks the token source for a token and only then signs in.
 */
using System;
using UnityEngine;
using Firebase;
using Firebase.Auth;
using Peldevio.Utility;

namespace Peldevio.Remoting.Authentication
{
    /// <summary>
    /// Auth service will communicate with auth provider and cloud code service to complete the
    /// process for sign in.
    /// </summary>
    public class FirebaseAuthentication : BasicObject, IAuthenticationService, IAuthenticationResponder
    {
        /// <summary>
        /// Must be set before any success callback or any state notification with a signed-in user,
        /// since those use it without a null check.
        /// </summary>
        public IUserIdentityConnector UserIdentity { get; set; }

        public IAuthenticationProvider authProvider;
        IFirebaseAuthTokenSource tokenSource;

        public FirebaseAuthentication(IAuthenticationProvider authProvider, IFirebaseAuthTokenSource tokenSource)
        {
            this.tokenSource = tokenSource;
            this.authProvider = authProvider;
            authProvider.OnAuthStateChanged += OnAuthStateChanged;
        }

        ~FirebaseAuthentication()
        {
            authProvider.OnAuthStateChanged -= OnAuthStateChanged;
        }

        /// <summary>
        /// Requires the provider to be a FirebaseAuthenticationProvider; with any other provider
        /// the as-cast gives null and reading the user throws.
        /// </summary>
        private FirebaseUser FirebaseUser
        {
            get { return (this.authProvider as FirebaseAuthenticationProvider).CurrentFirebaseUser; }
        }

        // Anonymous authentication
        public void Authenticate(string uid, Action onComplete, ErrorCallback onError)
        {
            Debug.Log("FirebaseAuthentication.Authenticate (" + (uid) + ")");
            // A token-source failure goes straight to onError. The state handler is only detached
            // once a token arrives, so that path needs no reattachment.
            tokenSource.GenerateAuthToken(uid,
                (string token) =>
                {
                    Debug.Log("FirebaseAuthentication.Authenticate (): token generated");
                    this.authProvider.OnAuthStateChanged -= OnAuthStateChanged;
                    this.authProvider.SignInWithToken(token, 
                        () =>
                        {
                            // Read after sign-in completes, so UserId belongs to the newly
                            // signed-in user. The password argument is null for token sign-in.
                            this.UserIdentity.OnUserAuthenticationChanged(new Remoting.User.UserIdentity() { Uid = FirebaseUser.UserId }, null);
                            if (onComplete != null)
                            {
                                onComplete();
                            }
                            this.authProvider.OnAuthStateChanged += OnAuthStateChanged;
                        }, (System.AggregateException exception) =>
                        {
                            if (onError != null)
                            {
                                onError(exception);
                            }
                            this.authProvider.OnAuthStateChanged += OnAuthStateChanged;
                        });
                },
                onError);
        }

        public void RegisterWithEmailAndPassword(string email, string password, Action onComplete, ErrorCallback onError)
        {
            Debug.Log("FirebaseAuthentication.RegisterWithEmailAndPassword(" + email + ")");
            this.authProvider.OnAuthStateChanged -= OnAuthStateChanged;
            this.authProvider.RegisterWithEmailAndPassword(
                email, 
                password,
                () =>
                {
                    // The provider links the email to the current account, so the reported
                    // identity keeps that account's uid and carries the password along.
                    this.UserIdentity.OnUserAuthenticationChanged(new Remoting.User.UserIdentity() { Email = email, Uid = FirebaseUser.UserId }, password);
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    this.authProvider.OnAuthStateChanged += OnAuthStateChanged;
                },
                (System.AggregateException exception) =>
                {
                    if (onError != null)
                    {
                        onError(exception);
                    }
                    this.authProvider.OnAuthStateChanged += OnAuthStateChanged;
                }
            );
        }

        public void SignInWithEmailAndPassword(string email, string password, Action onComplete, ErrorCallback onError)
        {
            Debug.Log("FirebaseAuthentication.SignInWithEmailAndPassword(" + email + ")");
            this.authProvider.OnAuthStateChanged -= OnAuthStateChanged;
            this.authProvider.SignInWithEmailAndPassword(
                email,
                password,
                () =>
                {
                    this.UserIdentity.OnUserAuthenticationChanged(new Remoting.User.UserIdentity() { Email = email, Uid = FirebaseUser.UserId }, password);
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    this.authProvider.OnAuthStateChanged += OnAuthStateChanged;
                },
                (System.AggregateException exception) =>
                {
                    if (onError != null)
                    {
                        onError(exception);
                    }
                    this.authProvider.OnAuthStateChanged += OnAuthStateChanged;
                }
            );
        }

        public void SignOut(Action onComplete, ErrorCallback onError)
        {
            Debug.Log("FirebaseAuthentication.SignOut ()");
            this.authProvider.OnAuthStateChanged -= OnAuthStateChanged;
            this.authProvider.SignOut(
                () =>
                {
                    this.authProvider.OnAuthStateChanged += OnAuthStateChanged;
                    // After signing out, passes a null uid to Authenticate to start a fresh
                    // session. The handler is reattached first because Authenticate detaches it
                    // again once its token arrives.
                    this.Authenticate(null,
                        () =>
                        {
                            Debug.Log("FirebaseAuthentication.SignOut.OnUserIdentityChanged ( FirebaseID = " + FirebaseUser.UserId + ")\n");
                            // Authenticate has already reported this uid from its own success
                            // callback, so the connector receives the same identity a second time
                            // here.
                            this.UserIdentity.OnUserAuthenticationChanged(new Remoting.User.UserIdentity() { Uid = FirebaseUser.UserId }, null);
                            if (onComplete != null)
                            {
                                onComplete();
                            }
                        }, (System.AggregateException exception) =>
                        {
                            if (onError != null)
                            {
                                onError(exception);
                            }
                        });
                }, (System.AggregateException exception) =>
                {
                    if (onError != null)
                    {
                        onError(exception);
                    }
                    // If the provider fails to sign out, no new session is started and only the
                    // handler is restored.
                    this.authProvider.OnAuthStateChanged += OnAuthStateChanged;
                });
        }

        /// <summary>
        /// Handles provider state changes that happen outside the operations above. A signed-out
        /// state is only logged, not reported.
        /// </summary>
        void OnAuthStateChanged()
        {
            Debug.Log("FirebaseAuthentication.OnAuthStateChanged ()");
            if (FirebaseUser == null)
            {
                Debug.Log("... null user");
            } else {
                Debug.Log("... user exists");
                this.UserIdentity.OnUserAuthenticationChanged(new Remoting.User.UserIdentity() { Email = FirebaseUser.Email, Uid = FirebaseUser.UserId }, null);
            }
        }

    }
}
