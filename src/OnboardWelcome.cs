/*
 * Whenever the welcome screen is enabled, it sends welcome analytics and schedules first-time
 * notifications, but only for users whose saved onboarded flag is not 1. It then resets the
 * button's look and marks onboarding as started. A volume reminder is shown once ever, tracked by
 * a saved preference, and fades out before the let's-go timer starts; otherwise the timer starts
 * at once. SkipTutorial and LetsGo are button handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class OnboardWelcome : MonoBehaviour
{

    public Image volumeReminder;
    public Image letGoButton;

	private bool hasFiguredOutLetGoButton;

	private float letsGoReminderStartTime;

    public void OnEnable() {
        if (PlayerPrefs.GetInt("HasAlreadyBeenOnBoarded", 0) != 1)
        {
            MellevelAnalytics.Instance().MixpanelLogEvent("Onboard - Welcome", null);
            MellevelAnalytics.Instance().FlurryLogEvent("Onboard - Welcome", (string[])null);
            LocalNotificationManager.ShouldSetUpFirstTimeNotifications();
        }
        letGoButton.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        // An x scale of -1 mirrors the button horizontally.
        letGoButton.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        Onboard.MarkIsBoarding();

        int hasSeenVolumeReminder = PlayerPrefs.GetInt("hasSeenVolumeReminder", 0);
        if (hasSeenVolumeReminder != 1)
        {
            // The preference is saved before the reminder is shown, so it appears at most once
            // even if the screen is left during the fade.
            PlayerPrefs.SetInt("hasSeenVolumeReminder", 1);
            PlayerPrefs.Save();
            volumeReminder.gameObject.SetActive(true);
            // Set voiceover time longer
            volumeReminder.gameObject.transform.parent.gameObject.GetComponent<TutorialVoiceOver>().waitSeconds = 4;
            StartCoroutine("FadeOutVolumeReminder");
        }
        else
        {
			volumeReminder.gameObject.SetActive(false);
			StartLetsGoReminder ();
        }
    }

    /// <summary>
    /// After 3 seconds, alpha falls from 1 to 0 over 0.25 seconds as elapsed grows from about 0 by
    /// each frame's delta. For example, at an elapsed time of 0.1 the alpha is 0.6. The reminder
    /// must have a CanvasGroup.
    /// </summary>
    public System.Collections.IEnumerator FadeOutVolumeReminder() {
        yield return new WaitForSeconds(3f);
        float start = Time.realtimeSinceStartup;
        float elapsed = Time.realtimeSinceStartup - start;
        while (elapsed < 0.25f) {
            volumeReminder.GetComponent<CanvasGroup>().alpha = 1.0f - elapsed / 0.25f;
            elapsed += Time.deltaTime;
            yield return null;
        }
        volumeReminder.gameObject.SetActive(false);
		StartLetsGoReminder();
    }

	private void StartLetsGoReminder() {
		letsGoReminderStartTime = Time.realtimeSinceStartup;
	}

    public void SkipTutorial() {
		// The skipped flag is set before onboarding is marked complete.
		Onboard.skippedTutorial = true;
		Onboard.MarkBoardingComplete ();
        string[] paramArray = new string[] { "from:Welcome" };
        MellevelAnalytics.Instance().FlurryLogEvent("OnBoarding - Skipped", paramArray);
        MellevelAnalytics.Instance().MixpanelLogEvent("OnBoarding - Skipped", new Dictionary<string, object>() {{"From", "Welcome Screen"}});
    }

    public void LetsGo() {
        GetComponent<AnimateScreenTransition>().Transition();
        string[] paramArray = new string[] { "to:GenreSelection" };
        MellevelAnalytics.Instance().FlurryLogEvent("OnBoarding - Proceeding", paramArray);
    }

}
