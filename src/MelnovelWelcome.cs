/*
 * Shows the intro video once per player profile. When the seen flag is unset, it raises a curtain
 * and plays the local intro after one second. The flag is set only when that video reports
 * completion, so an intro that never completes shows again next time.
 */
using UnityEngine;

public class MelnovelWelcome : MonoBehaviour {
	public static string MelnovelWelcomeKey = "seen_melnovel_welcome";
	public GameObject curtain;
	public MelnovelVideoPlayer melnovelVideoPlayer;

	public bool ShowMelnovelWelcomeIfNotSeen() {
		if (!PlayerProfile.GetBool(MelnovelWelcomeKey, false)) {
			curtain.SetActive(true);
			Invoke ("DelayedPlayIntroVideo", 1.0f);
			gameObject.SetActive(true);
			return true;
		} else {
			Invoke ("DelayedPassIntroVideo", 0);
			return false;
		}
	}

    void DelayedPlayIntroVideo() {
		Peldevio.Remoting.RemotingManager.Analytics.Track ("intro_video_begin");
		melnovelVideoPlayer.OpenLocalMelnovelVideo ("fourchords_intro", IntroVideoComplete);
	}

	void DelayedPassIntroVideo() {
		Peldevio.Remoting.RemotingManager.Analytics.Track ("intro_video_pass");
		gameObject.SetActive(false);
	}
		
	public void IntroVideoComplete(float duration) {
		// The duration is floored to whole seconds, so 42.7 becomes 42.
		Peldevio.Remoting.RemotingManager.Analytics.Track("intro_video_end", "activity_duration", Mathf.FloorToInt(duration));
		
		PlayerProfile.SetBool (MelnovelWelcomeKey, true);
		curtain.SetActive (false);
		gameObject.SetActive (false);
	}
}
