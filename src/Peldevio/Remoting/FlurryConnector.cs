/*
 * Starts a Flurry session as a connector using the serialized iOS and Android keys and the app
 * version. It logs a first-start event while the total session count is below 2, then completes
 * synchronously; onError is never used.
 */
#define UTILITY_LOG_MESSAGE

namespace Peldevio.Remoting
{
	using Analytics;
	using System;
	using Usage;
	using Peldevio.Utility;

	public class FlurryConnector : BasicConnectorBehaviour, IAnalyticsConnector
	{
		[UnityEngine.SerializeField]
		private string iOSKey;

		[UnityEngine.SerializeField]
		private string androidKey;

		private FlurryAnalytics analytics;

		public FlurryConnector ()
		{
		}

		public IAnalyticsService Analytics
		{
			get
			{
				if ( analytics == null )
				{
					// Begin logs through this property, so the instance is created there if
					// nothing asked for it earlier.
					analytics = new FlurryAnalytics();
				}

				return analytics;
			}
		}

		public override void Begin ( Action onComplete, ErrorCallback onError )
		{
			Log.Message("FlurryConnector.Begin()");

			KHD.FlurryAnalytics.Instance.SetAppVersion(UnityEngine.Application.version);
			KHD.FlurryAnalytics.Instance.StartSession(iOSKey, androidKey);

			if ( UsageManager.SessionCountTotal < 2 )
			{
				Analytics.LogEvent("AppStartedForFirstTime");
			}

			if ( onComplete != null )
			{
				onComplete();
			}
		}
	}
}
