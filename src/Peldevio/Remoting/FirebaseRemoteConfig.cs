/*
 * Wraps Firebase Remote Config behind IRemoteConfig, with typed getters and a mapping of value
 * sources. Constructing it starts a coroutine on a shared host. The coroutine waits until remoting
 * is operating, reports the install date once as a first-launch analytics property, sets up
 * push-driven refresh, then fetches with a 12-hour cache. A topic message marking the config stale
 * triggers a fetch that bypasses the cache. Each successful fetch activates the values and raises
 * OnConfigChanged.
 */
#define UTILITY_LOG_ATTENTION
#define UTILITY_LOG_MESSAGE

namespace Peldevio.Remoting
{
	using Firebase.Messaging;
	using Peldevio.Persistence;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Usage;
	using Peldevio.Utility;

	public class FirebaseRemoteConfig : BasicObject, IRemoteConfig
	{
		private ApplicationPersistentValue<bool> isFirstLaunchConfigured = new ApplicationPersistentValue<bool>("FirebaseRemoteConfigIsFirstLaunchConfigured");

		private const string SystemMessageTopic = "mellevel_system";
		/// <summary>
		/// 12 * 3600 = 43200 seconds; a fetch within that window of the last one may be served from
		/// cache.
		/// </summary>
		private const int DefaultCacheExpiration = 12 * 3600;
		private const int ImmediateCacheExpiration = 0;

		public FirebaseRemoteConfig ()
		{
			CoroutineHostBehaviour.Instance.StartCoroutine(Initialize());
		}

		public Action OnConfigChanged { get; set; }

		public void SetDefaultConfig ( Dictionary<string, object> config )
		{
			Firebase.RemoteConfig.FirebaseRemoteConfig.SetDefaults(config);
		}

		public string GetString ( string key )
		{
			return Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key).StringValue;
		}

		public int GetInt ( string key )
		{
			// The long value is cast down to int, so only values within int range come through
			// unchanged.
			return (int)Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key).LongValue;
		}

		public float GetFloat ( string key )
		{
			return (float)Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key).DoubleValue;
		}

		public bool GetBool ( string key )
		{
			return Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key).BooleanValue;
		}

		public ValueSource GetSource ( string key )
		{
			// Any source other than default or remote, such as a static value, maps to None.
			switch ( Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key).Source )
			{
				case Firebase.RemoteConfig.ValueSource.DefaultValue:
					return ValueSource.Default;

				case Firebase.RemoteConfig.ValueSource.RemoteValue:
					return ValueSource.Remote;

				default:
					return ValueSource.None;
			}
		}

		private IEnumerator Initialize ()
		{
			while ( RemotingManager.CurrentState != RemotingManager.State.Operating )
			{
				yield return null;
			}

			Log.Attention("First launch time " + FirstLaunchTime());

			// Reports when the flag was never stored or is false; setting it afterwards makes
			// later launches skip the report.
			if ( !isFirstLaunchConfigured.Exists || !isFirstLaunchConfigured.Value )
			{
				Log.Message("Reporting first launch time: " + FirstLaunchTime());

				RemotingManager.Analytics.Set("first_launch_time", FirstLaunchTime());

				isFirstLaunchConfigured.Value = true;

				yield return null;
			}
			else
			{
				Log.Message("First launch already reported (" + isFirstLaunchConfigured.Value + ")");
			}

			// Subscribes now if permission is granted, and waits for the answer if it has not been
			// asked yet. If it was asked and refused, nothing is subscribed.
			if ( RemoteNotificationManager.HasPushNotificationPermission )
			{
				SubscribeToNotifications();
			}
			else if ( !RemoteNotificationManager.HasRequestedPushNotificationPermission )
			{
				RemoteNotificationManager.OnPushNotificationPermissionChanged.AddListener(OnPushNotificationPermissionChanged);
			}

			Fetch(DefaultCacheExpiration);
		}

		private void OnPushNotificationPermissionChanged ( bool permission )
		{
			if ( permission )
			{
				SubscribeToNotifications();

				// Removed only after a grant, so a refusal keeps the listener waiting for a later
				// change.
				RemoteNotificationManager.OnPushNotificationPermissionChanged.RemoveListener(OnPushNotificationPermissionChanged);
			}
		}

		private void SubscribeToNotifications ()
		{
			Log.Message("Subscribing to remote config push notifications.");

			FirebaseMessaging.SubscribeAsync(SystemMessageTopic);

			FirebaseMessaging.MessageReceived += OnMessageReceived;
		}

		private void OnMessageReceived ( object sender, MessageReceivedEventArgs e )
		{
			UnityEngine.Debug.Log("From: " + e.Message.From);

			// Only a data entry remote_config_state equal to "stale" triggers a refetch; other
			// messages only log their sender.
			if ( e.Message.Data.ContainsKey("remote_config_state") && e.Message.Data["remote_config_state"] == "stale" )
			{
				Log.Attention("Should fetch remote config from server");

				Fetch(ImmediateCacheExpiration);
			}
		}

		private void Fetch ( int expiration )
		{
			Firebase.RemoteConfig.FirebaseRemoteConfig.FetchAsync(TimeSpan.FromSeconds(expiration)).ContinueWith(task =>
			{
				// A faulted or cancelled fetch leaves the active values unchanged and raises no
				// change event.
				if ( task.IsFaulted || task.IsCanceled )
				{
					Log.Attention("Remote config fetch did not complete");
					return;
				}

				Firebase.RemoteConfig.FirebaseRemoteConfig.ActivateFetched();

				Log.Message("Fetched and activated remote config");

				if ( OnConfigChanged != null )
				{
					OnConfigChanged();
				}
			});
		}

		private static string FirstLaunchTime ()
		{
			// Yields an eight-digit year-month-day string from the install date.
			return UsageManager.InstallDate.ToString("yyyyMMdd");
		}
	}
}
