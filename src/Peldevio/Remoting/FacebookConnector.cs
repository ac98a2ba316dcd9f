/*
 * Initializes the Facebook SDK as a connector and exposes an analytics service. If the SDK is not
 * yet initialized, Begin waits for the init callback. It then activates the app and, while the
 * total session count is below 2, logs a level-achieved event with level "started" before calling
 * onComplete. If init failed, it calls onError with an AggregateException around one exception. An
 * SDK that is already initialized completes at once. Returning to the foreground activates the app
 * again.
 */
#define UTILITY_LOG_MESSAGE

namespace Peldevio.Remoting
{
	using Analytics;
	using Facebook.Unity;
	using System;
	using System.Collections.Generic;
	using Usage;
	using Peldevio.Utility;

	public class FacebookConnector : BasicConnectorBehaviour, IAnalyticsConnector
	{
		private FacebookAnalytics analytics;

		public FacebookConnector ()
		{
		}

		public IAnalyticsService Analytics
		{
			get
			{
				if ( analytics == null )
				{
					analytics = new FacebookAnalytics();
				}

				return analytics;
			}
		}

		public override void Begin ( Action onComplete, ErrorCallback onError )
		{
			Log.Message("FacebookConnector.Begin()");

			if ( !FB.IsInitialized )
			{
				Log.Message("Initializing Facebook SDK.");

				FB.Init(() =>
				{
					if ( FB.IsInitialized )
					{
						Log.Message("Facebook SDK initialized.");

						FB.ActivateApp();

						if ( UsageManager.SessionCountTotal < 2 )
						{
							FB.LogAppEvent("fb_mobile_level_achieved", 0, new Dictionary<string, object> { { "fb_level", "started" } });
						}

						if ( onComplete != null )
						{
							onComplete();
						}
					}
					else
					{
						Log.Message("Failed to initialize Facebook SDK");

						if ( onError != null )
						{
							onError(new AggregateException(new List<Exception> { new Exception("Failed to initialize Facebook SDK") }));
						}
					}
				});
			}
			else
			{
				Log.Message("Facebook SDK already initialized.");

				if ( onComplete != null )
				{
					onComplete();
				}
			}
		}

		protected override void OnEnterForeground ()
		{
			base.OnEnterForeground();

			// Skipped until initialization has finished, since the SDK cannot be used before then.
			if ( FB.IsInitialized )
			{
				FB.ActivateApp();
			}
		}
	}
}
