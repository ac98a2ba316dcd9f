/*
 * Tracks app usage in PlayerPrefs: the installed version, install and upgrade dates, and session
 * counts since install and since upgrade. Start sorts each launch into install, upgrade or
 * ordinary new session by comparing the stored version with AppSettings.version.
 * OnApplicationPause counts a resume as a new session only after a long enough break. Static
 * actions announce install, upgrade and session start, and observers added with AddObserver hear
 * about session-count changes. Observers and the last pause time are static, so every instance
 * shares them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UsageManager : MonoBehaviour
{
    /// <summary>
    /// A resume counts as a new session only if the app was paused for more than this many minutes.
    /// </summary>
    private const int MinimumOffSessionMinutes = 60;

    public enum Property
    {
        UpgradeDate,
        SessionCountSinceInstall,
        SessionCountSinceUpgrade
    }

    public static Action OnInstall;
    public static Action OnUpgrade;
    public static Action OnBeginSession;

    private const string PlayerPrefsKeyUsageInstalledVersion = "PlayerPrefsKeyInstalledVersion";
    private const string PlayerPrefsKeyUsageInstallDate = "PlayerPrefsKeyInstallDate";
    private const string PlayerPrefsKeyUsageUpgradeDate = "PlayerPrefsKeyUpgradeDate";
    private const string PlayerPrefsKeyUsageSessionCountSinceInstall = "PlayerPrefsKeyUsageSessionCountSinceInstall";
    private const string PlayerPrefsKeyUsageSessionCountSinceUpgrade = "PlayerPrefsKeyUsageSessionCountSinceUpgrade";

    /// <summary>
    /// Multicast handlers per property. An entry can remain with a null value after its last
    /// handler is removed, and OnPropertyChanged skips such entries.
    /// </summary>
    private static Dictionary<Property, Action<Property>> propertyToAction = new Dictionary<Property, Action<Property>>();

    /// <summary>
    /// Starts true, so the first OnApplicationPause(false) is treated as a resume. That resume
    /// counts as a new session only if more than 60 minutes have passed since the initial
    /// sessionEndDate.
    /// </summary>
    private bool isPaused = true;
    private static readonly PlayerPrefsDate installPlayerPrefsDate = new PlayerPrefsDate(PlayerPrefsKeyUsageInstallDate);
    private static readonly PlayerPrefsDate upgradePlayerPrefsDate = new PlayerPrefsDate(PlayerPrefsKeyUsageUpgradeDate);
    private static DateTime sessionEndDate = DateTime.Now;

    public static DateTime InstallDate
    {
        get { return installPlayerPrefsDate.dateTime; }
        private set { installPlayerPrefsDate.dateTime = value; }
    }

    public static DateTime UpgradeDate
    {
        get { return upgradePlayerPrefsDate.dateTime; }
        private set { upgradePlayerPrefsDate.dateTime = value; }
    }

    /// <summary>
    /// PlayerPrefs.GetInt returns 0 for a missing key, so both counts read 0 before the first
    /// Start.
    /// </summary>
    public static int SessionCountTotal
    {
        get { return PlayerPrefs.GetInt(PlayerPrefsKeyUsageSessionCountSinceInstall); }
    }

    public static int SessionCountSinceUpgrade
    {
        get { return PlayerPrefs.GetInt(PlayerPrefsKeyUsageSessionCountSinceUpgrade); }
    }

    void Start()
    {
        // No stored version means a first launch. Both counts start at 1, and only OnInstall
        // fires, not the property observers.
        if (!PlayerPrefs.HasKey(PlayerPrefsKeyUsageInstalledVersion))
        {
            // install
            PlayerPrefs.SetString(PlayerPrefsKeyUsageInstalledVersion, AppSettings.version);

            InstallDate = DateTime.Now;
            UpgradeDate = DateTime.Now;
            PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceInstall, 1);
            PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceUpgrade, 1);

            if (OnInstall != null)
            {
                OnInstall();
            }
        }
        else if (!PlayerPrefs.GetString(PlayerPrefsKeyUsageInstalledVersion).Equals(AppSettings.version))
        {
            // upgrade
            PlayerPrefs.SetString(PlayerPrefsKeyUsageInstalledVersion, AppSettings.version);

            UpgradeDate = DateTime.Now;
            // On an upgrade this launch is added to the total, the since-upgrade count restarts at
            // 1, and observers are told after OnUpgrade.
            PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceInstall, SessionCountTotal + 1);
            PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceUpgrade, 1);

            if (OnUpgrade != null)
            {
                OnUpgrade();
            }

            OnPropertyChanged(Property.SessionCountSinceInstall);
            OnPropertyChanged(Property.SessionCountSinceUpgrade);
        }
        else
        {
            // create new session
            IncreaseSessionCount();
        }

        // Runs on every launch path, after the counts are stored.
        if (OnBeginSession != null)
        {
            OnBeginSession();
        }
    }

    void OnApplicationPause(bool isPaused)
    {
        // Only changes of state matter, so repeated calls with the same flag are ignored.
        if (isPaused != this.isPaused)
        {
            this.isPaused = isPaused;

            if (isPaused)
            {
                sessionEndDate = DateTime.Now;
            }
            else
            {
                // More than 60 minutes are needed: paused at 10:00 and resumed at 11:05 starts a
                // new session, while resuming at 10:59 continues the old one.
                if (sessionEndDate.AddMinutes(MinimumOffSessionMinutes) < DateTime.Now)
                {
                    IncreaseSessionCount();
                    
                    if(OnBeginSession != null)
                    {
                        OnBeginSession();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one to each count based on its stored value, then notifies the observers of each
    /// property.
    /// </summary>
    private void IncreaseSessionCount()
    {
        PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceInstall, SessionCountTotal + 1);
        PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceUpgrade, SessionCountSinceUpgrade + 1);

        OnPropertyChanged(Property.SessionCountSinceInstall);
        OnPropertyChanged(Property.SessionCountSinceUpgrade);
    }

    static void OnPropertyChanged(Property property)
    {
        if (propertyToAction.ContainsKey(property) && propertyToAction[property] != null)
        {
            propertyToAction[property](property);
        }
    }

    /// <summary>
    /// Combines handlers per property, so adding the same handler twice makes it run twice.
    /// </summary>
    public static void AddObserver(Property property, Action<Property> action)
    {
        if (!propertyToAction.ContainsKey(property))
        {
            propertyToAction[property] = action;
        }
        else
        {
            propertyToAction[property] += action;
        }
    }

    /// <summary>
    /// Removing under a key that was never added does nothing; removing the last handler leaves a
    /// null entry.
    /// </summary>
    public static void RemoveObserver(Property property, Action<Property> action)
    {
        if (propertyToAction.ContainsKey(property))
        {
            propertyToAction[property] -= action;
        }
    }

}
