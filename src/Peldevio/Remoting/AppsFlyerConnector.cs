/*
 * Starts the AppsFlyer SDK as a connector and exposes an analytics service for it. Begin only
 * schedules a coroutine, so setup runs one frame later. The SDK gets the serialized developer key,
 * debug mode from the build type and the application identifier. The device's AppsFlyer id is then
 * stored in Data, and onComplete fires. onError is never called.
 */
#define UTILITY_LOG_MESSAGE

namespace Peldevio.Remoting
{
	using Analytics;
	using System;
	using System.Collections;

	public class AppsFlyerConnector : BasicConnectorBehaviour, IAnalyticsConnector
	{
		[UnityEngine.SerializeField]
		private string developerKey;

		[UnityEngine.SerializeField]
		private string appleId;

		private AppsFlyerAnalytics analytics;

		public AppsFlyerConnector ()
		{
		}

		public AppsFlyerData Data { get; private set; }

		/// <summary>
		/// Built on first access, so it is available even before Begin has run.
		/// </summary>
		public IAnalyticsService Analytics
		{
			get
			{
				if ( analytics == null )
				{
					analytics = new AppsFlyerAnalytics();
				}

				return analytics;
			}
		}

		public override void Begin ( Action onComplete, ErrorCallback onError )
		{
			UnityEngine.Debug.Log("AppsFlyerConnector.Begin()\n");

			StartCoroutine(BeginInternal(onComplete, onError));
		}

		private IEnumerator BeginInternal ( Action onComplete, ErrorCallback onError )
		{
			yield return null;

			AppsFlyer.setAppsFlyerKey(developerKey);
			AppsFlyer.setIsDebug(UnityEngine.Debug.isDebugBuild);
			AppsFlyer.setAppID(UnityEngine.Application.identifier);
			AppsFlyer.init(developerKey, "AppsFlyerTrackerCallbacks");

			Data = new AppsFlyerData
			{
				appsFlyerId = AppsFlyer.getAppsFlyerId()
			};

			if ( onComplete != null )
			{
				onComplete();
			}
		}
	}
}
