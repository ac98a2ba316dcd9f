/*
 * Brings up the Firebase SDK and exposes its analytics, authentication and profile storage
 * services behind the remoting interfaces. Begin asks Firebase to check and fix its dependencies.
 * When they are available, it creates every service in InitModules and then calls onComplete; any
 * other outcome reaches onError. The static GenerateException overloads wrap a failure as a
 * FirebaseException with customExceptionCode inside a one-item AggregateException, the shape
 * ErrorCallback receives.
 */
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Peldevio.Remoting.Analytics;
using Peldevio.Remoting.Authentication;
using Peldevio.Remoting.Persistence;
using Peldevio.Remoting.User;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using Firebase.Functions;

namespace Peldevio.Remoting.Core
{
    public class FirebaseConnector : BasicBehaviour, IRemotingService
    {
        [SerializeField]
        private string firebaseUrl;

        [SerializeField]
        private UserModelFactory profileFactory;

        private FirebaseAnalytics analytics;
        private FirebaseAuthentication authentication;
        private FirebaseAuthTokenSource cloudFunctions;
        private FirebaseProfileStorageService database;
        private FirebaseRemoteConfig remoteConfig;

        /// <summary>
        /// RemotingManager's authentication failure handler treats only error code 19 as a
        /// connectivity problem. Errors wrapped with this code therefore lead to its error state
        /// whenever the network is up.
        /// </summary>
        public static readonly int customExceptionCode = 666;

        private Firebase.FirebaseApp firebaseApp;

        /// <summary>
        /// These properties are null until InitModules has run.
        /// </summary>
        public IAnalyticsService Analytics => analytics;

        public IAuthenticationService Authentication => authentication;

        public IProfileStorageService ProfileStorage => database;

        public void Begin(Action onComplete, ErrorCallback onError)
        {
            Debug.Log("FirebaseConnector.Begin()");

            Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
            {
                // task.Result rethrows a faulted dependency check as an AggregateException. That
                // exception, and anything thrown from InitModules or from onComplete itself, is
                // caught below and passed to onError, wrapped again.
                try
                {
                    var dependencyStatus = task.Result;
                    if (dependencyStatus == Firebase.DependencyStatus.Available)
                    {
                        firebaseApp = Firebase.FirebaseApp.DefaultInstance;
                        InitModules(onComplete);
                    }
                    else
                    {
                        Debug.LogError("Could not resolve all Firebase dependencies: " + dependencyStatus);
                        onError?.Invoke(GenerateException("Could not resolve all Firebase dependencies: " + dependencyStatus));
                    }
                }
                catch (Exception e)
                {
                    onError?.Invoke(GenerateException(e));
                }
            });
        }

        private void InitModules(Action onComplete)
        {
            analytics = new FirebaseAnalytics();
            // Needs the serialized profileFactory and firebaseUrl to be assigned in the inspector.
            database = new FirebaseProfileStorageService(firebaseUrl, profileFactory.ProfileDelegate);
            cloudFunctions = new FirebaseAuthTokenSource();
            // The token source created just above is handed to the authentication service.
            authentication = new FirebaseAuthentication(new FirebaseAuthenticationProvider(), cloudFunctions);
            remoteConfig = new FirebaseRemoteConfig();
            // onComplete runs only after every field behind the public properties is set.
            onComplete?.Invoke();
        }

        public static AggregateException GenerateException(string description)
        {
            List<Exception> exceptions = new List<Exception>();
            exceptions.Add(new FirebaseException(customExceptionCode, "[FirebaseConnector wrapped] " + description));
            return new AggregateException(exceptions);
        }

        public static AggregateException GenerateException(string description, Exception e)
        {
            List<Exception> exceptions = new List<Exception>();
            exceptions.Add(new FirebaseException(customExceptionCode, "[FirebaseConnector wrapped] " + description, e));
            return new AggregateException(exceptions);
        }

        public static AggregateException GenerateException(Exception e)
        {
            List<Exception> exceptions = new List<Exception>();
            exceptions.Add(new FirebaseException(customExceptionCode, "[FirebaseConnector wrapped] " + e.Message, e));
            return new AggregateException(exceptions);
        }
    }
}
