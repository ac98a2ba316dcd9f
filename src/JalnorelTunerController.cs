/*
 * Runs the standalone tuner scene: migrates the tutorial-seen flag, keeps the screen awake, raises
 * orientation events, pauses the chromatic tuner and its microphone during onboarding, and loads
 * another scene behind a fade. LoadScene attaches one self-removing listener to the fader's
 * finished animation; from portrait it forces landscape-left and waits for the rotation before
 * loading, otherwise it restricts autorotation to landscape and loads at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Peldevio.Utility.Collections;

public class JalnorelTunerController : MonoBehaviour {
	const string HasSeenJalnorelTunerTutorialLegacyKey = "hasSeenTutorial";
	const string HasSeenJalnorelTunerTutorialKey = "HasSeenJalnorelTunerTutorial";

	[SerializeField]
	ChromaticTuner chromaticTuner;
	[SerializeField]
	GameObject loadingBackground;
	[SerializeField]
	GameObject loadingContent;
	[SerializeField]
	FadeableUIWidget loadingFader;
	public UnityEvent onBeginLandscape;
	public UnityEvent onBeginPortrait;
	ScreenOrientation orientation;
	UnityAction<bool> loadSceneListener;

	void Awake() {
		// Migrates only when the old key exists and the new one does not, so a value already under
		// the new key is never overwritten; the old key is then deleted.
		if (PlayerProfile.HasProperty (HasSeenJalnorelTunerTutorialLegacyKey) &&
		   !PlayerProfile.HasProperty (HasSeenJalnorelTunerTutorialKey)) {
			PlayerProfile.SetBool (HasSeenJalnorelTunerTutorialKey, PlayerProfile.GetBool (HasSeenJalnorelTunerTutorialLegacyKey, false));
			PlayerProfile.DeleteProperty (HasSeenJalnorelTunerTutorialLegacyKey);
		}
	}

	IEnumerator Start () {
		SceneManager.sceneUnloaded += SceneUnloaded;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		iOSAudio.Initialize ();
		yield return null;
		Peldevio.Remoting.RemotingManager.Analytics.Track("tuner_started", new Dictionary<string, object> { { "source", "jalnorel_tuner" } });
	}

	void Update() {
		ScreenOrientation nextOrientation = Screen.orientation;
		// Events fire only on a change; face-up, face-down and unknown fire neither and leave the
		// last layout in place.
		if (orientation != nextOrientation) {
			orientation = nextOrientation;
			if ((orientation == ScreenOrientation.LandscapeLeft) || (orientation == ScreenOrientation.LandscapeRight)) {
				onBeginLandscape.Invoke ();
			} else if ((orientation == ScreenOrientation.Portrait) || (orientation == ScreenOrientation.PortraitUpsideDown)) {
				onBeginPortrait.Invoke ();
			}
		}
	}

	public void OnStartOnboarding() {
		chromaticTuner.gameObject.SetActive (false);
		chromaticTuner.enabled = false;
		// Passing true lets First() find the MicrophoneInput even while inactive; the tuner must
		// have one in its children.
		chromaticTuner.GetComponentsInChildren<MicrophoneInput>(true).First().gameObject.SetActive(false);
	}

	public void OnFinishOnboarding() {
		// Stores the tutorial flag under the new key before re-enabling the tuner and its
		// microphone.
		PlayerProfile.SetBool (HasSeenJalnorelTunerTutorialKey, true);
		chromaticTuner.enabled = true;
		chromaticTuner.GetComponentsInChildren<MicrophoneInput>(true).First().gameObject.SetActive(true);
		chromaticTuner.gameObject.SetActive(true);
	}

	public void LoadScene(int sceneId) {
		Debug.Log("Setting scene to " + sceneId + "\n");
		Peldevio.Remoting.RemotingManager.Analytics.Track("launch_songbook");
		// Only Portrait takes the rotate-and-wait path; PortraitUpsideDown and every other value
		// load directly below.
		if (Screen.orientation == ScreenOrientation.Portrait) {
			Peldevio.Utility.Log.Attention("Loading in portrait");
			// The listener removes itself first so another finished-animation event cannot start a
			// second load; its isVisible argument is ignored.
			SetLoadSceneListener((bool isVisible) => {
				SetLoadSceneListener(null);
				StartCoroutine(LoadSceneCoroutine(sceneId));
			});
			loadingFader.ShowFast();
		}
		else {
			SetLoadSceneListener((bool isVisible) => {
				SetLoadSceneListener(null);
				Screen.autorotateToLandscapeLeft = true;
				Screen.autorotateToLandscapeRight = true;
				Screen.autorotateToPortrait = false;
				Screen.autorotateToPortraitUpsideDown = false;
				SceneManager.LoadScene(sceneId);
			});
			loadingFader.Show();
		}
	}

	public void SceneUnloaded(Scene unloadedScene) {
		Debug.Log("Scene unloaded\n");
	}

	void OnDestroy() {
		SceneManager.sceneUnloaded -= SceneUnloaded;
	}

	/// <summary>
	/// Keeps at most one listener on the fader: the previous one is removed before the new one is
	/// stored, and null just clears it.
	/// </summary>
	private void SetLoadSceneListener(UnityAction<bool> action) {
		if (loadSceneListener != null) {
			loadingFader.onAnimationFinished.RemoveListener(loadSceneListener);
		}
		loadSceneListener = action;
		if (action != null) {
			loadingFader.onAnimationFinished.AddListener(action);
		}
	}

	private IEnumerator LoadSceneCoroutine(int sceneId) {
		yield return null;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		// Landscape-left is now allowed, so it can be forced; loading waits until the screen
		// reports it plus another 0.25 seconds.
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		yield return new WaitWhile(() => Screen.orientation != ScreenOrientation.LandscapeLeft);
		yield return new WaitForSeconds(0.25f);
		SceneManager.LoadScene(sceneId);
	}
}
