/*
 * Records each expected chord of a song as hit or missed into the shared
 * ChordDynamicDetectionState, and in symbolic mode slows the audio session's tempo after misses.
 * Detector events call OnDetectedChord or OnMissedChord, which append to the state's trajectory
 * and then run UpdateTempo over its last five chords. Song start, stop and quit toggle two
 * feedback objects by how many chords were recorded, and quitting raises onDisplaySongPlayResults
 * at most once per new set of results. A static instance set in Awake lets Results and
 * PlayedEnough read the latest awakened controller, and a song change through CurrentSong resets
 * the state once Initialize has subscribed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class ChordDynamicDetectionController : StateBehaviour {
    private const string HasPromptedForRecommendedGuitarConfigKey = "ChordRecognitionControllerHasPromptedForRecommendedGuitarConfig";
    private const string HasPromptedForRecommendedChordLevelConfigKey = "ChordRecognitionControllerHasPromptedForRecommendedChordLevelConfig";
    private const string HasPresentedChordRecognitionTutorialBeforePlay = "HasPresentedChordRecognitionTutorialBeforePlay";
    private const string HasPresentedChordRecognitionTutorialDuringPlay = "HasPresentedChordRecognitionTutorialDuringPlay";
    /// <summary>
    /// When chord detection is enabled, trajectories shorter than this keep feedbackAvailable
    /// hidden and, once at least one chord exists, show feedbackUnavailable instead.
    /// </summary>
    private const int FeedbackMinimumChordCount = 4;
    private const int DuringPlayTutorialChordCount = 12;

    public GameObject[] startAfterTransition;
    public GameObject feedbackAvailable;
    public GameObject feedbackUnavailable;
    public ChordDynamicDetectionState state;
    public UnityEventWithChordTrajectory onDisplaySongPlayResults;

    private FourChordsAudioSession audioSession;
    /// <summary>
    /// Trajectory length at the last DisplayResults call, so OnSongQuit does not show the same
    /// results again; zeroed on quit.
    /// </summary>
    private int hasSeenChordCount;
    private bool isInitialized;

    private static ChordDynamicDetectionController instance;

    /// <summary>
    /// Builds a result from the latest awakened controller's trajectory, or returns null when there
    /// is no such controller.
    /// </summary>
    public static SongPlayResult.IResult Results() {
        if (instance != null) {
            return SongPlayResult.ResultForTrajectory(instance.state.Trajectory);
        }
        return null;
    }

    private void Awake() {
        instance = this;

        // Output filtering is on only while audio goes to the speakers and the audio detection
        // method is selected; this listener recomputes it on each routing change.
        AudioRouting.Instance.OnRoutingChanged.AddListener(
            routing => {
                AudioSession.ShouldFilterOutput = routing == AudioRouting.Routing.Speakers 
                    && ChordDetectionMethodController.CurrentMethod == ChordDetectionMethodController.Method.Audio;
            });
    }

    public override void Enter() {
        base.Enter();

        AudioSession.ShouldFilterOutput = AudioRouting.Instance.CurrentRouting == AudioRouting.Routing.Speakers && ChordDetectionMethodController.IsAudioChordDetectionEnabled;
        // Initialization is skipped once it has completed, so later entries only refresh the
        // filter flag.
        if (!isInitialized) {
            StartCoroutine(Initialize());
        }
    }

    public override void Exit() {
        base.Exit();
        // Filtering is switched off whenever this state is left, whatever the routing.
        AudioSession.ShouldFilterOutput = false;
    }

    private IEnumerator Initialize() {
        // Waits frame by frame until the screen transition ends, then a further half second,
        // before showing the startAfterTransition objects; null entries are skipped.
        while (AnimateScreenTransition.IsTransitioning()) {
            yield return null;
        }
        yield return new WaitForSeconds(0.25f);
        yield return new WaitForSeconds(0.25f);
        foreach (GameObject go in startAfterTransition) {
            if (go != null) {
                go.SetActive(true);
            }
        }
        feedbackAvailable.SetActive(false);
        feedbackUnavailable.SetActive(false);
        // Removing before adding keeps at most one OnSongChanged subscription from this
        // controller.
        CurrentSong.OnSongChanged -= OnSongChanged;
        CurrentSong.OnSongChanged += OnSongChanged;
        isInitialized = true;
    }

    public void OnDetectedChord(string chord, float position, float length) {
        state.AddChord(chord, position, length, true);
        UpdateTempo(true);
    }

    public void OnMissedChord(string chord, float position, float length) {
        state.AddChord(chord, position, length, false);
		UpdateTempo(false);
    }

	public void UpdateTempo(bool detected) {
		// Runs only while smart tempo is enabled and applicable, with more than ten recorded
		// chords, so the five-chord window below never starts before index zero, and with at least
		// one hit.
		if (isSmartTempoEnabled && shouldApplySmartTempo && state.Trajectory.Count > 10 && state.CorrectChordCount > 0) {
			int incorrectChordStreakCount = 0;
			int correctChordStreakCount = 0;
			// Over the last five chords, incorrectChordStreakCount counts every miss while
			// correctChordStreakCount ends as the run of hits at the very end. Example: hit, miss,
			// hit, miss, miss gives zero trailing hits and three misses.
			for (int i = state.Trajectory.Count - 5; i < state.Trajectory.Count; i ++) {
				if (! state.Trajectory[i].isDetected) {
					incorrectChordStreakCount += 1;
					correctChordStreakCount = 0;
				} else {
					correctChordStreakCount += 1;
				}
			}

            // Expresses the song's bpm as a fraction of the range from TEMPO_MIN to TEMPO_MAX; a
            // bpm halfway between them gives 0.5.
            float originalTempo = (CurrentSong.song.tempo.bpm - FCAudioSession.TEMPO_MIN) / 
                (FCAudioSession.TEMPO_MAX - FCAudioSession.TEMPO_MIN);

			// A hit as the latest chord restores the song's tempo; otherwise one or two misses in
			// the window give 75 percent, three give 50 and four or five give 25. In the example
			// above, three misses turn 0.5 into 0.25.
			if (correctChordStreakCount >= 1) {
				AudioSession.ChangeTempo(originalTempo);
			} else if (incorrectChordStreakCount <= 2) {
                AudioSession.ChangeTempo(0.75f * originalTempo);
			} else if (incorrectChordStreakCount <= 3) {
                AudioSession.ChangeTempo(0.50f * originalTempo);
			} else {
                AudioSession.ChangeTempo(0.25f * originalTempo);
			}			
		}
	}

    public void DisplayResults() {
        // Marking the current length as seen stops OnSongQuit from invoking the results event
        // again for the same trajectory.
        hasSeenChordCount = state.Trajectory.Count;
        onDisplaySongPlayResults.Invoke(state.Trajectory);
    }

	public void DisableSmartTempoForCurrentSong() {
		shouldApplySmartTempo = false;
	}

	public void Reset() {
        feedbackAvailable.SetActive(false);
        feedbackUnavailable.SetActive(false);

        state.Reset();

        // After a reset smart tempo applies only for the symbolic method, and the tempo returns to
        // the song's own value so an earlier slowdown does not carry over.
        shouldApplySmartTempo = isSmartTempoEnabled && ChordDetectionMethodController.CurrentMethod == ChordDetectionMethodController.Method.Symbolic;
        if (shouldApplySmartTempo) {
            float originalTempo = (CurrentSong.song.tempo.bpm - FCAudioSession.TEMPO_MIN) / 
                (FCAudioSession.TEMPO_MAX - FCAudioSession.TEMPO_MIN);
            AudioSession.ChangeTempo(originalTempo);
        }
	}

	public void OnSongStart() {
		feedbackAvailable.SetActive(false);
		feedbackUnavailable.SetActive(false);
	}

    public void OnSongStop() {
		// With detection on, one to three recorded chords show the unavailable hint and four or
		// more show the available one; an empty trajectory shows neither.
		feedbackUnavailable.SetActive(ShouldDisplayFeedbackHelp);
        feedbackAvailable.SetActive(
            ChordDetectionMethodController.IsChordDetectionEnabled &&
            IsFeedbackAvailable);
    }

    public void OnSongQuit() {
        // Results are shown on quit only with enough chords and only if the trajectory grew since
        // the last DisplayResults.
        if (ChordDetectionMethodController.IsChordDetectionEnabled && IsFeedbackAvailable && hasSeenChordCount != state.Trajectory.Count) {
            DisplayResults();
        }
        feedbackAvailable.SetActive(false);
        feedbackUnavailable.SetActive(false);
        hasSeenChordCount = 0;
    }

    public void OnChordDetectionMethodChanged(ChordDetectionMethodController.Method method) {
        AudioSession.ShouldFilterOutput = AudioRouting.Instance.CurrentRouting == AudioRouting.Routing.Speakers 
            && method == ChordDetectionMethodController.Method.Audio;

        // Changing the method re-arms or clears smart tempo for the current song: it applies only
        // to the symbolic method and only while enabled.
        shouldApplySmartTempo = isSmartTempoEnabled && method == ChordDetectionMethodController.Method.Symbolic;
    }

    private void OnSongChanged(Song song) {
        Reset();
    }

    private void OnDestroy() {
        CurrentSong.OnSongChanged -= OnSongChanged;
    }

    bool ShouldDisplayFeedbackHelp {
        get {
            return ChordDetectionMethodController.IsChordDetectionEnabled && 
                state.Trajectory.Count > 0 && !IsFeedbackAvailable;
        }
    }

    bool IsFeedbackAvailable {
        get { return state.Trajectory.Count >= FeedbackMinimumChordCount; }
    }
    public static bool PlayedEnough {
		get {	
			if (instance != null) {			
				return instance.IsFeedbackAvailable;
			}
			return false;
		}
	}

    public bool IsSmartTempoEnabled {
		get { return isSmartTempoEnabled; }
        set {
            isSmartTempoEnabled = value;
            // Disabling clears shouldApplySmartTempo, but enabling does not set it again; that
            // waits for Reset or a method change.
            shouldApplySmartTempo = shouldApplySmartTempo && isSmartTempoEnabled;
        }
    }

    /// <summary>
    /// Finds the session on the object named Main Camera on first use and caches it; while no such
    /// object or component exists it stays null and the lookup is retried.
    /// </summary>
    FourChordsAudioSession AudioSession {
        get {
			if (audioSession == null) {
				GameObject mainCamera = GameObject.Find("Main Camera");
				if (mainCamera != null) {
					audioSession = mainCamera.GetComponent<FourChordsAudioSession>();
				}
			}
            return audioSession;
        }
    }

    bool shouldApplySmartTempo = true;
	bool isSmartTempoEnabled = true;

    [System.Serializable]
    public class UnityEventWithChordTrajectory : UnityEvent<IList<SongPlayResult.Chord>> { }
}
