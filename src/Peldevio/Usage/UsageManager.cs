using System;
using System.Collections.Generic;
using Peldevio.Utility;

namespace Peldevio.Usage
{
    /// <summary>
    /// Orchestrates in app usage.
    /// Should be one of the first things to run when starting appliation.
    ///
    /// Some more thought needs to be put in the design of this class in the
    /// event that this code needs to be shared across applications.
    /// </summary>
    public class UsageManager : SingletonBehaviour<UsageManager>
    {
        public enum Property
        {
            UpgradeDate,
            SessionCountSinceInstall,
            SessionCountSinceUpgrade,
        }

        // We have to be able to differentiate between small gaps in activity and longer gaps in activity.
        const int MinimumOffSessionMinutes = 60; // 1 hour

        static Dictionary<Property, Action<Property>> propertyToAction = new Dictionary<Property, Action<Property>>();

        static readonly PlayerPrefsDate installPlayerPrefsDate = new PlayerPrefsDate(PlayerPrefsKeyUsageInstallDate);
        static readonly PlayerPrefsDate upgradePlayerPrefsDate = new PlayerPrefsDate(PlayerPrefsKeyUsageUpgradeDate);

        static DateTime sessionEndDate = DateTime.Now;

        const string PlayerPrefsKeyUsageInstalledVersion = "PlayerPrefsKeyInstalledVersion";
        const string PlayerPrefsKeyUsageInstallDate = "PlayerPrefsKeyInstallDate";
        const string PlayerPrefsKeyUsageUpgradeDate = "PlayerPrefsKeyUpgradeDate";
        const string PlayerPrefsKeyUsageSessionCountSinceInstall = "PlayerPrefsKeyUsageSessionCountSinceInstall";
        const string PlayerPrefsKeyUsageSessionCountSinceUpgrade = "PlayerPrefsKeyUsageSessionCountSinceUpgrade";

        public static Action OnInstall;
        public static Action OnUpgrade;
        public static Action OnBeginSession;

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
        
        public static int SessionCountTotal
        {
            get { return UnityEngine.PlayerPrefs.GetInt(PlayerPrefsKeyUsageSessionCountSinceInstall); }
        }

        public static int SessionCountSinceUpgrade
        {
            get { return UnityEngine.PlayerPrefs.GetInt(PlayerPrefsKeyUsageSessionCountSinceUpgrade); }
        }

        protected override void OnStart()
        {
            // Determine if this is a new install or an upgrade or a fresh session.

            // Possibilities are
            // 1. No version install prefs - new install happened since no version has ever been set
            // 2. Conflicting version install prefs - upgrade happened
            // 3. Matching version install prefs - normal subsequent app start
            //

            if (!UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKeyUsageInstalledVersion))
            {
                UnityEngine.PlayerPrefs.SetString(PlayerPrefsKeyUsageInstalledVersion, AppSettings.version);

                InstallDate = DateTime.Now;
                UpgradeDate = DateTime.Now;

                // remember how many sessions there were
                UnityEngine.PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceInstall, 1);
                UnityEngine.PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceUpgrade, 1);

                if (OnInstall != null) OnInstall();
            }
            else if (!UnityEngine.PlayerPrefs.GetString(PlayerPrefsKeyUsageInstalledVersion).Equals(AppSettings.version))
            {
                UnityEngine.PlayerPrefs.SetString(PlayerPrefsKeyUsageInstalledVersion, AppSettings.version);

                UpgradeDate = DateTime.Now;

                // remember how many sessions there were
                UnityEngine.PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceInstall, SessionCountTotal + 1);
                UnityEngine.PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceUpgrade, 1);

                if (OnUpgrade != null) OnUpgrade();

                OnPropertyChanged(Property.SessionCountSinceInstall);
                OnPropertyChanged(Property.SessionCountSinceUpgrade);
            }
            else
            {
                IncreaseSessionCount();
            }

            if (OnBeginSession != null)
            {
                OnBeginSession();
            }
        }

        protected override void OnEnterForeground()
        {
            base.OnEnterForeground();

            // Determine if this is a continuation of a session or a fresh one.
            if (sessionEndDate.AddMinutes(MinimumOffSessionMinutes) < DateTime.Now)
            {
                IncreaseSessionCount();

                if (OnBeginSession != null)
                {
                    OnBeginSession();
                }
            }
        }

        protected override void OnEnterBackground()
        {
            base.OnEnterBackground();

            sessionEndDate = DateTime.Now;
        }

        private void IncreaseSessionCount()
        {
            // remember how many sessions there were
            UnityEngine.PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceInstall, SessionCountTotal + 1);
            UnityEngine.PlayerPrefs.SetInt(PlayerPrefsKeyUsageSessionCountSinceUpgrade, SessionCountSinceUpgrade + 1);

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

        public static void RemoveObserver(Property property, Action<Property> action)
        {
            if (propertyToAction.ContainsKey(property))
            {
                propertyToAction[property] -= action;
            }
        }
    }
}
