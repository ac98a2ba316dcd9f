/*
 * Starts OneSignal only when a token is set, with automatic prompting turned off and an empty
 * handler for opened notifications. With an empty token it skips init and leaves IsInitialized
 * false, but still completes.
 */
#define UTILITY_LOG_MESSAGE

namespace Peldevio.Remoting
{
	using System;
	using System.Collections.Generic;
	using Peldevio.Utility;

	/// <summary>Provides a connector to OneSignal service.</summary>
	public class OneSignalConnector : BasicConnectorBehaviour
	{
		public string token = string.Empty;

		/// <summary>
		/// Static, so once any instance has started OneSignal it stays true for the process.
		/// </summary>
		public static bool IsInitialized { get; private set; }

		public override void Begin ( Action onComplete, ErrorCallback onError )
		{
			Log.Message("OneSignalConnector.Begin()");

			if ( token != string.Empty )
			{
				OneSignal.StartInit(token, null).Settings(new Dictionary<string, bool> { { "kOSSettingsAutoPrompt", false } })
				.HandleNotificationOpened(HandleNotificationOpened).EndInit();

				IsInitialized = true;
			}

			if ( onComplete != null )
			{
				onComplete();
			}
		}

		private static void HandleNotificationOpened ( OSNotificationOpenedResult result )
		{
		}
	}
}
