using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using Utility;

/// Analyzes an audio signal to verify that its frequency contents does contain particular notes.
/// This implementation is sensed for solving "passive" dynamic songs where user chords (plucks/strums) are compared to an expected chord schedule.
public class AudioChordDynamicDetector : MonoBehaviour {

	/// Chord detection events: chord name followed by chord position.
	[System.Serializable]
	public class ChordDetectionEvent : UnityEvent<string, float, float> { }
	public ChordDetectionEvent onDetectedChord, onMissedChord;
    public UnityEngine.Events.UnityEventWithFloat onCorrectChordAt;

	/// Delay chord detection by this many seconds. Allow user to respond and hit the right chords.
	public float timingDelayToleranceSeconds = 1.5f;

	/// Mark a chord "passed" this many bars after it's supposed to be pressed
	public float timingFailureThreshold = 0.25f;

	/// in seconds
	public float timingDelayCompensation;
	/// in measures
	private float timingDelayTolerance = 0.5f;

	/// Current song playback position.
	private float currentSongPosition;
	// Distance between current strum and best matching chord pattern.
	private float DetectionDistanceThreshold = 5;

	private List<SongPlayResult.Chord> expectedChords = new List<SongPlayResult.Chord>();

	#region Unity

	public void Start() {
		DetectionDistanceThreshold = iOSAudio.GetProperty("recognitionAcceptDistance");
		DetailLog = iOSAudio.GetProperty("log") > 0;
		AudioSession.OnSongTempo.AddListener(OnTempoChanged);
	}

	public virtual void Reset() {
		currentSongPosition = 0;
		expectedChords.Clear();
	}

	private void OnTempoChanged(float tempo) {
		timingDelayTolerance = TimeConversion.millisToBars(1000 * timingDelayToleranceSeconds, tempo,
			CurrentSong.song != null ? CurrentSong.song.timeSignature.BeatsPerMeasure : 4f);
	}

	public void Update() {
		// Update internal clock.
		if (AudioSession.IsPaused())
			return;
		UpdateWithSongPosition(AudioSession.PlaybackPosition);
	}
	#endregion

	#region Songs

	protected FourChordsAudioSession AudioSession {
		get {
			if (audioSession == null) {
				var audioBehaviour = GameObject.Find("Main Camera");
				if (audioBehaviour != null) {
					audioSession = audioBehaviour.GetComponent<FourChordsAudioSession>();
				}
			}
			return audioSession;
		}
	}
	private FourChordsAudioSession audioSession;

	public void ExpectChord(string chord, float position, float length) {
		expectedChords.Add(new SongPlayResult.Chord(ChordService.SimplifiedChord(chord), position, length));
	}

	#endregion

	#region Detection

	/// Update with candidate chords list along with recognition scores.
	/// Chords are listed in descending order of predominance in the audio spectrum.
	public void UpdateWithChordScores(List<string> chords, List<float> scores) {
		if (DetailLog)
			Debug.Log("Scores " + Utility.Extensions.Join(", ", Enumerable.Range(0, chords.Count).Select(i => string.Format("{0} : {1}", chords[i], scores[i])), null) +
				" expecting " + Utility.Extensions.Join(", ", expectedChords.Select(c => string.Format("{0} : {1}", c.name, c.position)), null) +
				" at " + currentSongPosition + "\n");
		// ASSUMPTION: The first identified chord in the list is the assumed best response.
		float bestScore = 0f;
		for (int i = 0; i < chords.Count; i++) {
			var chord = chords[i];
			if (chord.EndsWith("_A") || chord.EndsWith("_E") || chord.EndsWith("_AE"))
				continue;
			bestScore = scores[i];
			break;
		}

		for (int i = 0; i < chords.Count; i++) {
			var chord = chords[i];
			var hasOpenA = false;
			var hasOpenE = false;
			if (chord.EndsWith("_0")) {
				chord = chord.Substring(0, chord.Length - 2);
			} else if (chord.EndsWith("_A")) {
				hasOpenA = true;
				chord = chord.Substring(0, chord.Length - 2);
			} else if (chord.EndsWith("_E")) {
				hasOpenE = true;
				chord = chord.Substring(0, chord.Length - 2);
			} else if (chord.EndsWith("_AE")) {
				hasOpenA = true;
				hasOpenE = true;
				chord = chord.Substring(0, chord.Length - 3);
			}

			foreach (var expectedChord in expectedChords.Where(c => c.name.Equals(chord) && !c.isDetected)) {
				float position = currentSongPosition - expectedChord.position - timingDelayCompensation;
				float distance = bestScore - scores[i];
				if (distance < DetectionDistanceThreshold
					&& position > -timingFailureThreshold // Chord strummed too early.
					&& position < timingFailureThreshold + timingDelayTolerance) {
					expectedChord.isDetected = true;
					onDetectedChord.Invoke(expectedChord.name, expectedChord.position, expectedChord.length);
                    onCorrectChordAt.Invoke(expectedChord.position);
                    if (hasOpenA) {
						expectedChord.excess.Add(45f);// Open A string.
					}
					if (hasOpenE) {
						expectedChord.excess.Add(40f);// Open low E string.
					}
					break;
				}
			}
		}

		// Clean up old chords.
		for (int i = 0; i < expectedChords.Count;) {
			if (expectedChords[i].isDetected) {
				expectedChords.RemoveAt(i);
			}
			else {
				i++;
			}
		}
	}

	// Check status of expected chords.
	private void UpdateWithSongPosition(float position) {
		currentSongPosition = position;
		foreach (var expectedChord in expectedChords) {
			if (!expectedChord.isCounted && expectedChord.position < currentSongPosition) {
				expectedChord.isCounted = true;
			}
			if (expectedChord.position + timingDelayCompensation + timingDelayTolerance + timingFailureThreshold < currentSongPosition) {
				expectedChord.isFinished = true;
				if (!expectedChord.isDetected) {
					onMissedChord.Invoke(expectedChord.name, expectedChord.position, expectedChord.length);
				}
			}
		}

		// Clean up old chords.
		for (int i = 0; i < expectedChords.Count;) {
			if (expectedChords[i].isFinished) {
				expectedChords.RemoveAt(i);
			}
			else {
				i++;
			}
		}
	}

	private bool DetailLog;

	#endregion
}
