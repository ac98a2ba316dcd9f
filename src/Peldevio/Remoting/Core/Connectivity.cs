/*
 * Polls a configured URL on a timer to decide whether the device has usable internet access, and
 * announces changes. A single instance registers itself in Awake and restarts its polling
 * coroutine on each OnEnable. Each cycle starts an InternetCheckerJob, waits for it, then copies
 * its status and result back and assigns IsConnectionAvailable. The property setter raises the
 * UnityEvents and the static onConnectivityChanged action only when the value flips. The static
 * HasConnectivity gives other code the last result.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Peldevio.Remoting.Core
{
    public class Connectivity : BasicBehaviour
    {
        public UnityEvent onConnectionAvailable;
        public UnityEvent onConnectionUnavailable;

        private string status;
        /// <summary>
        /// Negative infinity makes the first loop pass run a check at once instead of waiting a
        /// full interval.
        /// </summary>
        private float previousCheckTime = float.NegativeInfinity;
        private const int interval = 5;
        /// <summary>
        /// Starts false, so a first successful check counts as a change and raises
        /// onConnectionAvailable, while a first failed check raises nothing.
        /// </summary>
        private bool isConnectionAvailable = false;

        [SerializeField] private string url;

        public bool IsConnectionAvailable
        {
            get => isConnectionAvailable;
            private set
            {
                // Events fire only on a real flip, so repeated identical results stay silent. The
                // warning reads status, so callers must set status before assigning this property.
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

                    if (onConnectivityChanged != null)
                    {
                        onConnectivityChanged(isConnectionAvailable);
                    }
                }
            }
        }

        #region static

        private static Connectivity instance;

        private static Connectivity Instance => instance;

        /// <summary>
        /// Reads the registered instance, so a Connectivity must already have run Awake.
        /// </summary>
        public static bool HasConnectivity => Instance.IsConnectionAvailable;

        public static Action<bool> onConnectivityChanged;

        #endregion

        private void Awake()
        {
            // Only one monitor may exist; a second one throws during its Awake.
            if (instance != null)
            {
                throw new Exception("Attempt to instanciate multiple connectivity monitors");
            }
            instance = this;
        }

        private void OnEnable()
        {
            // Stopping first keeps a disable/enable cycle from leaving two polling loops running.
            this.StopAllCoroutines();
            this.StartCoroutine(CheckerCoroutine());
        }

        private IEnumerator CheckerCoroutine()
        {
            yield return new WaitForEndOfFrame();

            while (true)
            {
                // This guard and the wait below both use the five-second interval, measured from
                // when the previous check finished.
                if (Time.time - previousCheckTime > interval)
                {
                    if (!IsConnectionAvailable)
                        Debug.Log("Connectivity: Checking internet connection...\n");

                    InternetCheckerJob job = new InternetCheckerJob();
                    job.url = url;
                    job.Start();
                    // The job's fields are read only after WaitFor completes.
                    yield return this.StartCoroutine(job.WaitFor());

                    // Status is copied before the property is set, so the unavailable warning logs
                    // this check's reason.
                    status = job.status;
                    previousCheckTime = Time.time;
                    IsConnectionAvailable = job.isConnectionAvailable;
                }

                yield return new WaitForSeconds(interval);
            }
        }

        public class InternetCheckerJob : ThreadedJob
        {
            private const int Timeout = 5; //seconds
            public bool isConnectionAvailable = true;
            public string url;
            public string status;

            protected override void ThreadFunction()
            {
                CheckConnection();
            }

            private void CheckConnection()
            {
                var html = GetHtmlFromUri(url);
                // An exception or a non-2xx response leaves an empty string and ends as No
                // connection. A reply whose first 80 characters lack the marker below counts as
                // redirected.
                if (html == string.Empty)
                {
                    status = "No connection";
                    isConnectionAvailable = false;
                }
                else if (!html.Contains("{\"started\":")) //match on real content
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
                var html = new System.Text.StringBuilder();
                var req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(resource);
                req.Timeout = Timeout * 1000;

                try
                {
                    using (var resp = (System.Net.HttpWebResponse)req.GetResponse())
                    {
                        // Accepts status codes from 200 up to, but not including, 299.
                        bool isSuccess = ((int)resp.StatusCode < 299) && ((int)resp.StatusCode >= 200);
                        if (isSuccess)
                        {
                            using (var reader = new System.IO.StreamReader(resp.GetResponseStream()))
                            {
                                //We are limiting the array to 80 so we don't have
                                //to parse the entire html document
                                char[] cs = new char[80];
                                // A single Read of at most 80 characters, so the content check in
                                // CheckConnection sees only this prefix.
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
