/*
 * Runs launch-time bookkeeping: it records the install date if absent and logs the app version on
 * every start. PlayerPrefs flags make sure the version-change event, the first-launch event and
 * the what's-new flag are each handled only once. The first-launch branch and the what's-new
 * branch exclude each other, so the what's-new flag is only set from the second launch on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class AndroidTools : MonoBehaviour
{
    public UnityEvent onAppStartedFirstTime;

    public GuitarCodeBranding guitarCodeBranding;
    public GameObject whatsNewPopup;

    private string _whatsNewKey = "seen_whats_new_version";

	void Start ()
    {
        FCUtils.MaybeSetInstallDate();
        MellevelAnalytics.Instance().FlurryLogEvent("APP_VERSION", new Dictionary<string, string>() { { "version", AppSettings.version } });

        // PlayerPrefs.GetString returns an empty string for a missing key, so a fresh install also
        // counts as a version change and logs once to Mixpanel.
        string oldVer = PlayerPrefs.GetString("app_version");
        if (oldVer != AppSettings.version)
        {
            MellevelAnalytics.Instance().MixpanelLogEvent("APP_VERSION", new Dictionary<string, object>() { { "version", AppSettings.version } });
            PlayerPrefs.SetString("app_version", AppSettings.version);
            PlayerPrefs.Save();
        }

        string playerPrefsName = "APP_STARTED_FOR_THE_FIRST_TIME";
        // A missing key reads as 0, which marks the very first launch; the flag is written before
        // the listeners of onAppStartedFirstTime run.
        if (PlayerPrefs.GetInt(playerPrefsName) == 0)
        {
            PlayerPrefs.SetInt(playerPrefsName, 1);
            onAppStartedFirstTime.Invoke();
            MellevelAnalytics.Instance().FlurryLogEvent(playerPrefsName);
            MellevelAnalytics.Instance().MixpanelLogEvent(playerPrefsName, null);
        }
        else
        {
            if(PlayerPrefs.GetInt(_whatsNewKey, 0) == 0)
            {
                if (whatsNewPopup != null)
                {
                    PlayerPrefs.SetInt(_whatsNewKey, 1);
                }
            }
        }


        //Check if this is a guitarcode user
        if (GuitarCodeManager.IsGuitarCodeUser)
		{
			string guitarCodeCode = GuitarCodeManager.GuitarCodeCode;
			if (guitarCodeCode != null && guitarCodeCode.Length > 0)
			{
			}

			string guitarCodeIssuer = GuitarCodeManager.GuitarCodeIssuer;
			if (guitarCodeIssuer != null && guitarCodeIssuer.Length > 0)
			{
			}
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		MellevelAnalytics.Resume();
	}
}
