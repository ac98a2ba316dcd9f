/*
 * Shows one-time chord detection onboarding prompts. On first entry it waits for screen
 * transitions to finish and shows a before-play tutorial once per profile. When audio detection is
 * on, it then offers to switch to the Hard chord level. Later chord level changes repeat that
 * offer, but a profile flag allows it only once. Correct chords are counted per song, and reaching
 * twelve triggers a one-time during-play tutorial. Subscriptions made in Initialize are removed in
 * OnDestroy only if initialization completed.
 */
using UnityEngine;
using System.Collections;

public class ChordDetectionOnboarding : StateBehaviour {
	[SerializeField]
	private MobilePlayerOptions playerOptions;

	private const string HasPromptedForRecommendedGuitarConfigKey = "ChordDetectionOnboardingHasPromptedForRecommendedGuitarConfig";
	private const string HasPromptedForRecommendedChordLevelConfigKey = "ChordDetectionOnboardingHasPromptedForRecommendedChordLevelConfig";

	private const string HasPresentedChordRecognitionTutorialBeforePlay = "ChordDetectionOnboardingHasPresentedChordRecognitionTutorialBeforePlay";
	private const string HasPresentedChordRecognitionTutorialDuringPlay = "ChordDetectionOnboardingHasPresentedChordRecognitionTutorialDuringPlay";

	/// <summary>
	/// Counted per song, because OnSongChanged resets the count to zero.
	/// </summary>
	private const int DuringPlayTutorialChordCount = 12;

	private FourChordsAudioSession audioSession;
	private int correctChordCount = 0;

	public static bool IsAudioChordDetectionEnabled {
		get { return ChordDetectionMethodController.IsAudioChordDetectionEnabled; }
	}

	private bool isInitialized = false;

	public override void Enter() {
		base.Enter();

		if(!isInitialized) {
			StartCoroutine(Initialize());
		}
	}

	/// <summary>
	/// Runs as a coroutine: it waits out transitions plus two 0.25 s pauses, then blocks on the
	/// tutorial overlay until OK clears shouldDelayStart. The flag is saved before the overlay is
	/// shown, so it appears once even if never dismissed.
	/// </summary>
	private IEnumerator Initialize() {
		while(AnimateScreenTransition.IsTransitioning()) {
			yield return null;
		}

		yield return new WaitForSeconds(0.25f);

		yield return new WaitForSeconds(0.25f);

		if(!PlayerProfile.GetBool(HasPresentedChordRecognitionTutorialBeforePlay, false)) {
			PlayerProfile.SetBool(HasPresentedChordRecognitionTutorialBeforePlay, true);

			bool shouldDelayStart = true;

			OverlayController.Instance.ShowOverlay(
				OverlayType.Standard,
				"beforePlayTutorial_popup",
				string.Empty,
				AppStrings.StringForName("Before Play Tutorial"),
				string.Empty,
				"OK",
				string.Empty,
				false,
				null,
				null,
				null,
				delegate {
					shouldDelayStart = false;
					OverlayController.Instance.Dismiss();
				});

			while(shouldDelayStart) {
				yield return null;
			}
		}

		GuitarDiaryManager.Instance().onChordLevelChanged += OnChordLevelChanged;

		CheckChordConfig(
			LocalizationFromScriptUtil.TryGetLocalizationForTerm(
				"AudioMethodOnBoarding_RecommendedSettings",
				"Would you like to change to recommended chord settings now?"
			)
		);

		CurrentSong.OnSongChanged += OnSongChanged;

		isInitialized = true;
	}

	private void OnChordLevelChanged(ChordLevel chordLevel) {
		CheckChordConfig(
			LocalizationFromScriptUtil.TryGetLocalizationForTerm(
				"AudioMethodOnBoarding_ChangeBackRecommendedSettings",
				"Would you like to change back to recommended chord settings now?"
			)
		);
	}

	private void OnDestroy() {
		if(!isInitialized) {
			return;
		}

		GuitarDiaryManager.Instance().onChordLevelChanged -= OnChordLevelChanged;
		CurrentSong.OnSongChanged -= OnSongChanged;
	}

	private void CheckChordConfig(string question, System.Action complete = null) {
		Debug.Log("CheckChordConfig\n");

		bool chordLevelIsHard = GuitarDiaryManager.Instance().GetCurrentChordLevel() == ChordLevel.Hard;
		bool hasPromptedForRecommendedChordLevel = PlayerProfile.GetBool(HasPromptedForRecommendedChordLevelConfigKey, false);

		// The offer appears only with audio detection on, a level other than Hard, and no earlier
		// offer. Otherwise, complete runs at once.
		if(IsAudioChordDetectionEnabled && !chordLevelIsHard && !hasPromptedForRecommendedChordLevel) {
			Debug.Log("Prompt for chord config\n");

			PlayerProfile.SetBool(HasPromptedForRecommendedChordLevelConfigKey, true);

			OverlayController.Instance.ShowOverlay(
				OverlayType.Standard,
				"chordConfig_popup",
				string.Empty, 
				AppStrings.StringForName("Recommended Chord Config") + " " + question,
				string.Empty,
				LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_YES", "Yes"),
				LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_NO", "No"),
				false,
				null,
				null,
				null,
				delegate {
					// The position is kept as a fraction so playback resumes at the same spot
					// after the rebuild; for example, 30 s into a 120 s song gives 0.25 for
					// ChangeTime. Playback restarts only if it was running before.
					bool isSongPlaying = !AudioSession.IsPaused();
					float songPosInSecs = AudioSession.GetSongPosInSecs();
					float songPosOffset = songPosInSecs / CurrentSong.song.songLength;
				
					AudioSession.StopSong();
					GuitarDiaryManager.Instance().SetCurrentChordLevel(ChordLevel.Hard, true);
					ChordService.chordLevel = ChordLevel.Hard;

					AudioSession.createSong(CurrentSong.song, true);
					AudioSession.ResetSong();
					AudioSession.ChangeTime(songPosOffset);

					if(isSongPlaying) {
						AudioSession.StartSong(false);
					}

					if(complete != null) {
						complete();
					}

					OverlayController.Instance.Dismiss();
				},
				delegate {
					if(complete != null) {
						complete();
					}

					OverlayController.Instance.Dismiss();
				});
		} else if(complete != null) {
			complete();
		}
	}

	public void OnCorrectChordDetected() {
		++correctChordCount;

		// The flag is checked before the count, so after the first display further correct chords
		// only increment the counter.
		if(!PlayerProfile.GetBool(HasPresentedChordRecognitionTutorialDuringPlay, false) && correctChordCount >= DuringPlayTutorialChordCount) {
			PlayerProfile.SetBool(HasPresentedChordRecognitionTutorialDuringPlay, true);

			OverlayController.Instance.ShowOverlay(
				OverlayType.Standard,
				"duringPlayTutorial_popup",
				string.Empty,
				AppStrings.StringForName("During Play Tutorial"),
				string.Empty,
				"OK",
				string.Empty,
				false,
				null,
				null,
				null,
				OverlayController.Instance.Dismiss);
		}
	}

	/// <summary>
	/// Looks for the session on the object named Main Camera the first time it is accessed and
	/// caches it. If none is found it returns null and searches again on the next access.
	/// </summary>
	private FourChordsAudioSession AudioSession {
		get {
			if(audioSession == null) {
				GameObject mainCamera = GameObject.Find("Main Camera");
				if(mainCamera != null) {
					audioSession = mainCamera.GetComponent<FourChordsAudioSession>();
				}
			}

			return audioSession;
		}
	}

	public void OnSongChanged(Song song) {
		correctChordCount = 0;
	}
}
