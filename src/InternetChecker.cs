using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Polls a fixed URL every few seconds once the state is entered and reports changes in
/// connectivity. Each poll runs an InternetCheckerJob on a worker thread, waits for it in a
/// coroutine, then copies its status and result back on the main thread. The IsConnectionAvailable
/// setter acts only on a change: it fires onConnectionAvailable, or it shows errorPopup and fires
/// onConnectionUnavailable.
/// </summary>
public class InternetChecker : StateBehaviour {

    private const int interval = 5; //in seconds
    public static string checkUrl = "http://connectivity-check.example/";
    private float previousCheckTime;

    /// <summary>
    /// Starts true, so a first successful check raises no event and only a failure does.
    /// </summary>
    private bool isConnectionAvailable = true;
    public bool IsConnectionAvailable {
        get {
            return isConnectionAvailable;
        }
        private set {
            if (value != isConnectionAvailable) {
                isConnectionAvailable = value;
                if (isConnectionAvailable) {
                    Debug.Log("Connection became available\n");
                    onConnectionAvailable.Invoke();
                }
                else {
                    Debug.LogWarning("Connection became unavailable - " + status + "\n");
                    if (errorPopup) {
                        errorPopup.SetActive(true);
                    }
                    onConnectionUnavailable.Invoke();
                }
            }
        }
    }

    public GameObject errorPopup;
    public string status;
    public UnityEvent onConnectionAvailable;
    public UnityEvent onConnectionUnavailable;

    public override void Enter () {
        StartCoroutine(CheckerCoroutine());
    }

    IEnumerator CheckerCoroutine () {
        yield return new WaitForEndOfFrame();
        while (true) {
            // previousCheckTime starts at 0, so while game time is still under interval seconds
            // the first pass skips the check and waits for the next loop.
            if (Time.time - previousCheckTime > interval) {
                var job = new InternetCheckerJob();
                job.Start();
                yield return StartCoroutine(job.WaitFor());
                // Status is copied before the result so that the setter's warning logs this
                // check's status.
                status = job.status;
                IsConnectionAvailable = job.isConnectionAvailable;
                previousCheckTime = Time.time;
            }
            yield return new WaitForSeconds(interval);
        }
    }

    public class InternetCheckerJob : ThreadedJob {
        private const int Timeout = 5; // in seconds
        public bool isConnectionAvailable = true;
        public string status;

        protected override void ThreadFunction () {
            CheckConnection();
        }

        /// <summary>
        /// An empty result, from an exception or a non-2xx reply, reports "No connection" and
        /// overwrites the error status set in GetHtmlFromUri. Any other body counts as online only
        /// if its first 80 characters contain the marker {"started":.
        /// </summary>
        void CheckConnection () {
            var html = GetHtmlFromUri(checkUrl);
            if (html == string.Empty) {
                status = "No connection";
                isConnectionAvailable = false;
            }
            else if (!html.Contains("{\"started\":")) {
                status = "Link was redirected";
                isConnectionAvailable = false;
            }
            else {
                status = "Connection availble";
                isConnectionAvailable = true;
            }
        }

        string GetHtmlFromUri (string resource) {
            StringBuilder htmlBuilder = new StringBuilder();
            HttpWebRequest req = (HttpWebRequest) WebRequest.Create(resource);
            // Timeout is in seconds and the request wants milliseconds, so this gives 5000 ms. Any
            // failure, including a timeout, lands in the catch and returns an empty string.
            req.Timeout = 1000 * Timeout;
            try {
                using (HttpWebResponse resp = (HttpWebResponse) req.GetResponse()) {
                    // Accepts codes 200 through 298, and other codes leave the builder empty.
                    // GetResponse itself throws for most error codes.
                    bool isSuccess = ((int) resp.StatusCode < 299) && ((int) resp.StatusCode >= 200);
                    if (isSuccess) {
                        using (StreamReader reader = new StreamReader(resp.GetResponseStream())) {
                            // Reads at most 80 characters, looping because Read may return fewer
                            // than asked. The whole buffer is appended, so a shorter body leaves
                            // trailing '\0' characters that do not affect the Contains test.
                            char[] cs = new char[80];
                            int total = 0, n;
                            while (total < cs.Length && (n = reader.Read(cs, total, cs.Length - total)) > 0) {
                                total += n;
                            }
                            htmlBuilder.Append(cs);
                        }
                    }
                }
            }
            catch {
                status = "Unspecified error";
                return string.Empty;
            }
            return htmlBuilder.ToString();
        }
    }
}
