using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using Utility;

/// Analyzes an audio signal to verify that its frequency contents does contain particular notes.
/// This implementation is suited for solving "passive" static songs where user chords (plucks/strums) are compared to an expected chord schedule.
public class AudioChordStaticDetector : MonoBehaviour {

	private string expectedChord;

	public UnityEngine.Events.UnityEventWithString onExpectedChordDetected;

	private float DetectionDistanceThreshold = 5;

	public string ExpectedChord { 
		get {
			return expectedChord;
		} set {
			expectedChord = ChordService.SimplifiedChord(value);
		} 
	}

	#region Unity

	public void Start() {
		DetectionDistanceThreshold = iOSAudio.GetProperty("recognitionAcceptDistance");
		DetailLog = iOSAudio.GetProperty("log") > 0;
	}

	public virtual void Reset() {
		expectedChord = null;
	}
	#endregion

	#region Detection

	/// Update with candidate chords list along with recognition scores.
	/// Chords are listed in descending order of predominance in the audio spectrum.
	public void UpdateWithChordScores(List<string> chords, List<float> scores) {
		if (DetailLog)
			Debug.Log("Scores " + Utility.Extensions.Join(", ", Enumerable.Range(0, chords.Count).Select(i => string.Format("{0} : {1}", chords[i], scores[i])), null) +
				" expecting " + expectedChord + "\n");

		for (int i = 0; i < chords.Count; i++) {
			var chord = chords[i];
			if (chord.EndsWith("_0")) {
				chord = chord.Substring(0, chord.Length - 2);
			} else if (chord.EndsWith("_A")) {
				chord = chord.Substring(0, chord.Length - 2);
			} else if (chord.EndsWith("_E")) {
				chord = chord.Substring(0, chord.Length - 2);
			} else if (chord.EndsWith("_AE")) {
				chord = chord.Substring(0, chord.Length - 3);
			}

			float distance = scores[0] - scores[i];

			if (expectedChord != null && expectedChord.Equals(chord) && distance < DetectionDistanceThreshold) {
				onExpectedChordDetected.Invoke(expectedChord);
				break;
			}
		}
	}

	private bool DetailLog;

	#endregion
}
