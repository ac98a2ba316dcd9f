/*
 * Decides whether this app version is blocked by downloading a plain-text list. On a match it
 * activates the content object and records the version in PlayerPrefs. Once recorded, later checks
 * for that version block at once without downloading, while a different version passes that test
 * because the stored string no longer matches. Only one download runs at a time, guarded by
 * isChecking.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The server-side kill switch is checked on launch, so we need to detect a new launch.
// Android sends minimize/restore rather than sleep/resume, and restoring the app runs
// Awake and Start again, so the check is repeated on resume only after Time.realtimeSinceStartup
// shows that enough time has passed since the last check.
public class KillSwitch : MonoBehaviour
{
    public static string Url = "https://mellevel.net/appversioninfo";
    private const string AppVersionPlayerPrefsKey = "KillSwitchAppVersion";
    /// <summary>
    /// Measured in seconds against Time.realtimeSinceStartup, so a resume repeats the check only
    /// when more than an hour has passed since the last successful download.
    /// </summary>
    private const float CheckInterval = 3600;

    [SerializeField]
    private GameObject content;

    private Downloader downloader;
    private bool isChecking;
    private float lastCheckTime;

    private Downloader Downloader
    {
        get
        {
            if (downloader == null)
            {
                downloader = gameObject.AddComponent<Downloader>();
            }
            return downloader;
        }
    }

    void Awake()
    {
        
    }

    void Start()
    {
        CheckStatus();
    }

    private bool isPaused = true;
    void OnApplicationPause(bool isPaused)
    {
        // The parameter shadows the field, so the check runs only on a change from paused to
        // running. The field is updated after the test.
        if (!isPaused && (isPaused != this.isPaused) && (Time.realtimeSinceStartup - lastCheckTime) > CheckInterval)
        {
            CheckStatus();
        }
        this.isPaused = isPaused;
    }

    private void CheckStatus()
    {
        if (isChecking)
        {
            Utility.Log.Message("...already checking for blacklist status...");
        }
        else
        {
            Utility.Log.Message("Checking for blacklist status...");
            // A stored match skips the network, so a blocked version stays blocked while offline.
            if (PlayerPrefs.HasKey(AppVersionPlayerPrefsKey) && PlayerPrefs.GetString(AppVersionPlayerPrefsKey).Equals(AppSettings.version))
            {
                Kill();
            }
            else
            {
                isChecking = true;
                Downloader.Load(Url, new Dictionary<string, string>(), false, (Downloader.Result result) =>
                {
                    isChecking = false;
                    // Set only on success, so after a failed download the next resume can retry
                    // once the interval since the last success, or since startup, has passed.
                    lastCheckTime = Time.realtimeSinceStartup;
                    if (ShouldKill(result.text))
                    {
                        Kill();
                    }
                    else
                    {
                        Utility.Log.Message("...still alive, not blacklisted.");
                    }

                }, () =>
                {
                    Utility.Log.Message("...fetching blacklist failed.");
                    isChecking = false;
                }, (progress) =>
                {

                });
            }
        }
    }

    private void Kill()
    {
        PlayerPrefs.SetString(AppVersionPlayerPrefsKey, AppSettings.version);
        content.SetActive(true);
        Peldevio.Remoting.RemotingManager.Analytics.Track("kill_switch");
    }

    private static bool ShouldKill(string text)
    {
        const string platform = "android";
        foreach (string line in text.Split('\n'))
        {
            if (!line.Trim().StartsWith("#"))
            {
                // A matching line needs at least three space- or tab-separated columns: the bundle
                // ID, the platform "android" in any letter case, and the exact version. Lines that
                // start with "#" after trimming are skipped.
                string[] columns = line.Split(new char[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length >= 3 && columns[0].Trim().Equals(AppSettings.bundleId) && columns[1].Trim().Equals(platform, StringComparison.OrdinalIgnoreCase) && columns[2].Trim().Equals(AppSettings.version))
                {
                    return true;
                }
            }
        }
        return false;
    }
}
