using System;
using System.Collections;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace Peldevio.Remoting.Utility
{

	/// <summary>
	/// Helper class for detecting connectivity.
	/// </summary>
	public class Connectivity : BasicBehaviour
	{	
		/// <summary>
		/// How many seconds between the checks.
		/// </summary>
		private const int interval = 5;

		public UnityEvent onConnectionAvailable;
		public UnityEvent onConnectionUnavailable;

		/// <summary>
		/// The previous check time in seconds.
		/// </summary>
		private float previousCheckTime = float.MinValue;

		private string status;

		private bool isConnectionAvailable = false;

		/// <summary>
		/// Sets and gets the is connection available.
		/// True if a connection can be established.
		/// </summary>
		/// <value><c>true</c> if is connection available; otherwise, <c>false</c>.</value>
		public bool IsConnectionAvailable
		{
			get { return isConnectionAvailable; }
			private set
			{
				if (value != isConnectionAvailable)
				{
					isConnectionAvailable = value;

					if (isConnectionAvailable)
					{
						Debug.Log("Connection became available\n");
						onConnectionAvailable.Invoke();
					}
					else
					{
						Debug.LogWarning("Connection became unavailable - " + status + "\n");
						onConnectionUnavailable.Invoke();
					}

					if (onConnectivityChanged != null) onConnectivityChanged(isConnectionAvailable);
				}
			}
		}


		/// <summary>
		/// The address that is requested to check the connection.
		/// </summary>
		[SerializeField]
		private string url;

		/// <summary>
		/// The singleton instance of the connectivity checker.
		/// </summary>
		private static Connectivity instance;

		/// <summary>
		/// Get the singleton instance of the connectivity
		/// checker.
		/// </summary>
		/// <value>The instance.</value>
		private static Connectivity Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Static accessor for the instance's isConnectionAvailable field.
		/// </summary>
		/// <value><c>true</c> if has connectivity; otherwise, <c>false</c>.</value>
		public static bool HasConnectivity
		{
			get { return Instance.IsConnectionAvailable; }
		}
		
		/// <summary>
		/// Initialize the instance.
		/// </summary>
		void Awake()
		{
			if (instance != null) // Enforce singleton instance.
			{
				throw new System.Exception("Attempt to instanciate multiple connectivity monitors");
			}
			instance = this;
		}

		public static Action<bool> onConnectivityChanged;

		void OnEnable()
		{
			StopAllCoroutines();
			StartCoroutine(CheckerCoroutine());
		}

		private IEnumerator CheckerCoroutine()
		{	
			// https://stackoverflow.com/a/8883181
			// Checking for the pretesence of an http connection normally takes around 10 seconds.
			// In semi analogous cases the amount of time konsumed before correctly predicting an
			// inability to make the desired connection can be measured in seconds. Hence, we
			// make our check on a separate, better dedicated thread, which we can abandon when
			// the method that gave rise to it has waited as long as we care to wait.

			yield return new WaitForEndOfFrame(); // In case the used thread pool isn't initialized yet.

			while (true)
			{
				if (Time.time - previousCheckTime > Connectivity.interval)
				{
					if (!IsConnectionAvailable)
					{
						Debug.Log("Connectivity: Checking internet connection...\n");
					}

					InternetCheckerJob job = new InternetCheckerJob();
					job.url = url;
					job.Start();
					yield return StartCoroutine(job.WaitFor());
					status = job.status;
					
					previousCheckTime = Time.time;
					
					IsConnectionAvailable = job.isConnectionAvailable;
				}

				yield return new WaitForSeconds(Connectivity.interval);
			}
		}

		public class InternetCheckerJob : ThreadedJob
		{
			public string url;
			public string status;

			private const int Timeout = 5;
			public bool isConnectionAvailable = true;

			protected override void ThreadFunction()
			{
				CheckConnection();
			}

			private void CheckConnection()
			{
				string html = GetHtmlFromUri(url);

				if (html == string.Empty)
				{
					status = "No connection";
					isConnectionAvailable = false;
				}
				else if (!html.Contains("{\"started\":"))
				{
					status = "Link was redirected";
					isConnectionAvailable = false;
				}
				else
				{
					status = "Connection availble";
					isConnectionAvailable = true;
				}
			}

			private string GetHtmlFromUri(string resource)
			{
				StringBuilder html = new StringBuilder();
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(resource);
				req.Timeout = Timeout * 1000;
				try
				{
					using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
					{

						bool isSuccess = (int)resp.StatusCode < 299 && (int)resp.StatusCode >= 200;
						if (isSuccess)
						{
							using (var reader = new System.IO.StreamReader(resp.GetResponseStream()))
							{
								//We will read data via the response stream
								char[] cs = new char[80]; //read 80 characters at a time.
								reader.Read(cs, 0, cs.Length);
								html.Append(cs);
							}
						}
					}
				}
				catch
				{
					status = "Unspecified error";
					return string.Empty;
				}
				return html.ToString();
			}
		}
		
	} 
}
