/*
 * Brings up Firebase as a connector serving analytics, authentication and profile storage. Begin
 * checks and fixes Firebase dependencies on a task, then moves the result onto Unity's update
 * loop. If they are available, it takes the default app, creates the four service objects and
 * calls onComplete, then gets the storage instance and logs the instance-id token. Any other
 * status, or an exception thrown while handling the result, goes to onError as an
 * AggregateException wrapping one FirebaseException. The three service properties return null
 * until that setup has run.
 */
#define UTILITY_LOG_ATTENTION
#define UTILITY_LOG_MESSAGE

namespace Peldevio.Remoting
{
	using Analytics;
	using Authentication;
	using Firebase;
	using Firebase.InstanceId;
	using Firebase.Messaging;
	using Firebase.Storage;
	using Persistence;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using User;
	using Peldevio.Utility;

	public class FirebaseConnector : BasicConnectorBehaviour, IAnalyticsConnector, IAuthenticationConnector, IProfileStorageConnector
	{
		public static readonly int customExceptionCode = 666;

		[SerializeField]
		private string firebaseUrl;

		[SerializeField]
		private UserModelFactory profileFactory;

		private FirebaseAnalytics analytics;
		private FirebaseAuthentication authentication;
		private FirebaseAuthTokenSource cloudFunctions;
		private FirebaseProfileStorageService database;

		private FirebaseApp firebaseApp;

		public FirebaseConnector ()
		{
		}

		public IAnalyticsService Analytics
		{
			get { return analytics; }
		}

		public IAuthenticationService Authentication
		{
			get { return authentication; }
		}

		public IProfileStorageService ProfileStorage
		{
			get { return database; }
		}

		public override void Begin ( Action onComplete, ErrorCallback onError )
		{
			Log.Message("FirebaseConnector.Begin()");

			FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith((task) =>
			{
				// The continuation may run off the main thread, so the work is queued on the
				// update loop before it touches Unity or calls back.
				UnityThread.ExecuteInUpdate(() =>
				{
					try
					{
						// Reading Result rethrows a faulted task's error, which the catch below
						// hands to onError.
						DependencyStatus dependencyStatus = task.Result;

						if ( dependencyStatus == DependencyStatus.Available )
						{
							firebaseApp = FirebaseApp.DefaultInstance;

							InitModules(onComplete);

							FirebaseStorage.GetInstance(firebaseApp);

							OutputInstanceIdToken();
						}
						else
						{
							Debug.LogError("Could not resolve all Firebase dependencies: " + dependencyStatus);

							if ( onError != null )
							{
								onError(GenerateException("Could not resolve all Firebase dependencies: " + dependencyStatus));
							}
						}
					}
					catch ( Exception e )
					{
						if ( onError != null )
						{
							onError(GenerateException(e));
						}
					}
				});
			});
		}

		private void InitModules ( Action onComplete )
		{
			analytics = new FirebaseAnalytics();
			database = new FirebaseProfileStorageService(firebaseUrl, profileFactory.ProfileDelegate);
			cloudFunctions = new FirebaseAuthTokenSource();
			authentication = new FirebaseAuthentication(new FirebaseAuthenticationProvider(), cloudFunctions);

			if ( onComplete != null )
			{
				onComplete();
			}
		}

		/// <summary>
		/// All three overloads wrap a single FirebaseException carrying customExceptionCode and the
		/// "[FirebaseConnector wrapped] " prefix. The overload taking only an exception takes its
		/// text from e.Message, and both overloads that take an exception keep it as the inner
		/// exception.
		/// </summary>
		public static AggregateException GenerateException(string description)
		{
			return new AggregateException(new List<Exception> { new Firebase.FirebaseException(customExceptionCode, "[FirebaseConnector wrapped] " + description) });
		}

		public static AggregateException GenerateException(string description, Exception e)
		{
			return new AggregateException(new List<Exception> { new Firebase.FirebaseException(customExceptionCode, "[FirebaseConnector wrapped] " + description, e) });
		}

		public static AggregateException GenerateException(Exception e)
		{
			return new AggregateException(new List<Exception> { new Firebase.FirebaseException(customExceptionCode, "[FirebaseConnector wrapped] " + e.Message, e) });
		}

		private void OutputInstanceIdToken ()
		{
			FirebaseInstanceId.DefaultInstance.GetTokenAsync().ContinueWith(delegate ( System.Threading.Tasks.Task<string> task )
				{
					// Only a successfully finished task is logged; failures and cancellations are
					// dropped.
					if ( !task.IsCanceled && !task.IsFaulted && task.IsCompleted )
					{
						Log.Attention(string.Format("Firebase Instance ID Token {0}", task.Result));
					}
				});
		}
	}
}
