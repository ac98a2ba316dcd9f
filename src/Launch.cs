/*
 * Runs startup as a coroutine. It fixes the frame rate and landscape rotation, converts the stored
 * branding and access data, and starts a one-time backend sync and a free-trial eligibility check.
 * It then polls every 0.1 seconds until the register-and-login wizard is finished or inactive and
 * OnSongCatalogAvailable has been called. Finally it activates the entry screen and deactivates
 * its own GameObject. Nothing in the coroutine waits for the backend callbacks.
 */
using Peldevio.Persistence;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Video;

public class Launch : MonoBehaviour
{
    public RegisterAndLoginWizard registerAndLoginWizard;
    public GameObject entryScreen;
    public GameObject trialEndedVipPopup;
    public GameObject previewEndPopup;
    public bool resetOnboarding = false;
    public bool resetPlayerPrefs = false;

    private bool isSongCatalogInitialized = false;
    private const string guitarCodeIssuerKey = "guitar_code_issuer";
    /// <summary>
    /// Kept across launches, so the backend sync below runs only until one fetch callback
    /// completes.
    /// </summary>
    private SecurePersistentValue<bool> hasCachedBackendData = new SecurePersistentValue<bool>("cached_premium_data_exists");

    private bool HasCachedBackendData
    {
        get { return hasCachedBackendData.Value; }
        set { hasCachedBackendData.Value = value; }
    }

    private void Awake()
    {
    }

    IEnumerator Start()
    {
        OldDeviceIntroVideoDisableHack();

        Application.targetFrameRate = 60;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.orientation = ScreenOrientation.AutoRotation;

        BrandingManager.ConvertPersistentStore();
        AccessManager.ConvertPersistentStore();
        AccessManager.UpdatePremiumStatus();

        if (!HasCachedBackendData)
        {
            Debug.Log("Synchronize persistent store with backend...\n");

            BackendStoreManager.Fetch(AppSettings.Instance().kiiPremiumDataBucket, delegate (Dictionary<string, object> data)
            {
                if (data != null)
                {
                    BrandingManager.Update(data);
                    AccessManager.Update(data);
                    GuitarCodeManager.Update(data);
                    Debug.Log("...guitar code issuer is " + GuitarCodeManager.GuitarCodeIssuer + ".\n");
                }
                else
                {
                    Debug.Log("...no backend data...\n");
                }
                // Set even when no data came back, so an empty response also ends later sync
                // attempts.
                HasCachedBackendData = true;
                Debug.Log("...persistent store synchronized.\n");
            });
        }


        // NoHassle regwall: 
        // If we're not already tracking this 
        // (ie if this is not a device re-install and we already granted access from a previous registration) 
        // then check NoHassle to see if they're eligible for a trial.
        if (PlayerProfile.isPremium == false && AccessManager.IsOnFreeTrial == false && AccessManager.HasUsedFreeTrial == false)
        {
            Debug.Log("Check for free trial eligibility...\n");

            BackendStoreManager.Fetch(AppSettings.Instance().kiiFCNoHassleBucket, delegate (Dictionary<string, object> data) {
                // Any record returned from the trial bucket denies the trial.
                if (data != null)
                {
                    Debug.Log("...free trial used.\n");

                    MellevelAnalytics.Instance().FlurryLogEvent("NoHassle - denied reuse", new Dictionary<string, string>
                    {
                        { "devID", BackendStoreManager.DeviceID },
                    });
                }
                else
                {
                    // An empty record is stored first, and premium for freeTrialDays is enabled
                    // only in that store's success callback.
                    BackendStoreManager.StoreValues(new Dictionary<string, object>(), AppSettings.Instance().kiiFCNoHassleBucket, delegate ()
                    {
                        Debug.Log("...starting free trial.\n");
                        AccessManager.IsOnFreeTrial = true;
                        AccessManager.EnablePremium(AppSettings.Instance().freeTrialDays, false);
                    }, null);
                }
                // Marked in both branches, so later launches skip this check whatever the outcome.
                AccessManager.HasUsedFreeTrial = true;
            });
        }

        if (resetOnboarding)
            ResetOnboarding();

        GuitarDiaryManager.Instance();
        ReportGuitarCodeIssuer();

        // A missing or inactive wizard skips this wait.
        while (registerAndLoginWizard != null && registerAndLoginWizard.gameObject.activeSelf && !registerAndLoginWizard.HasCompletedWizard)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Nothing else in this class sets the flag, so the coroutine waits here until another
        // object calls OnSongCatalogAvailable.
        while (!isSongCatalogInitialized)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Switch to entry screen.
        Debug.Log("Activating main screen\n");

        if (entryScreen != null)
        {
            entryScreen.SetActive(true);
        }

        gameObject.SetActive(false);
    }

    public void OnSongCatalogAvailable()
    {
        isSongCatalogInitialized = true;
    }

    private void ReportGuitarCodeIssuer()
    {
        // Writes to PlayerPrefs only when the issuer is non-empty and differs from the stored one.
        if (!string.IsNullOrEmpty(GuitarCodeManager.GuitarCodeIssuer) && PlayerPrefs.GetString(guitarCodeIssuerKey, string.Empty) != GuitarCodeManager.GuitarCodeIssuer)
        {
            PlayerPrefs.SetString(guitarCodeIssuerKey, GuitarCodeManager.GuitarCodeIssuer);
        }
    }

    public void ResetOnboarding()
    {
        Debug.Log("Reset onboarding\n");
        Onboard.Reset();
    }

    private static void OldDeviceIntroVideoDisableHack()
    {
        GameObject go = GameObject.Find("BackgroundVideoPlayer");
        if (go != null)
        {
            VideoPlayer videoPlayer = go.GetComponent<VideoPlayer>();
            // Enables the player only when the video is not yet marked as seen and memory is not
            // limited. Otherwise the player's enabled state is left as it was.
            if (videoPlayer != null && !PlayerPrefs.HasKey("SeenTheVideo") && !DevicePolicy.ShouldLimitMemory)
            {
                videoPlayer.enabled = true;
            }
        }

    }
}
