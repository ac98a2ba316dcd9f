/*
 * Mixpanel connector whose Begin only logs a first_launch event while the total session count is
 * below 2, then completes at once; the analytics service is created on first access.
 */
#define UTILITY_LOG_MESSAGE

namespace Peldevio.Remoting
{
	using Analytics;
	using System;
	using Usage;
	using Peldevio.Utility;

	public class MixpanelConnector : BasicConnectorBehaviour, IAnalyticsConnector
	{
		private MixpanelAnalytics analytics;

		public MixpanelConnector ()
		{
		}

		public IAnalyticsService Analytics
		{
			get
			{
				if ( analytics == null )
				{
					analytics = new MixpanelAnalytics();
				}

				return analytics;
			}
		}

		public override void Begin ( Action onComplete, ErrorCallback onError )
		{
			Log.Message("MixpanelConnector.Begin()");

			if ( UsageManager.SessionCountTotal < 2 )
			{
				Analytics.LogEvent("first_launch");
			}

			if ( onComplete != null )
			{
				onComplete();
			}
		}
	}
}
