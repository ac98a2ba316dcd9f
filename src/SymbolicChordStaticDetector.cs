/*
 * Checks note input against the single chord named by ExpectedChord, without song timing, and
 * raises onExpectedChordDetected when the recently struck and held notes cover its pitch set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SymbolicChordStaticDetector : MonoBehaviour {
    /// <summary>
    /// Notes struck more than this many seconds of real time before the latest note no longer count
    /// toward the chord.
    /// </summary>
    private float ChordNoteTimeSpanMax = 1.5f;

	public UnityEventWithInt onExpectedNoteDetected;
	public UnityEventWithInt onUnexpectedNoteDetected;
    public UnityEventWithString onExpectedChordDetected;

    readonly Dictionary<string, HashSet<int>> chordToPitches = new Dictionary<string, HashSet<int>>();
    bool[] rangeToIsEnabled = new bool[ChordService.NoteRangeCount];
    Queue<Note> triggerQueue = new Queue<Note>(20);
	HashSet<int> activePitches = new HashSet<int>();

	void Start() {
        UpdateChordToPitches();
    }

    public string ExpectedChord { get; set; }

	public void OnTriggerNote(int pitch) {
        float now = Time.realtimeSinceStartup;

	    triggerQueue.Enqueue(new Note{pitch = pitch, position = now});
		activePitches.Add(pitch);

		// ExpectedChord must be set to a basic chord name before notes arrive. A wrong pitch
		// clears every queued note, so the chord must be struck again from the start.
		if (chordToPitches[ExpectedChord].Contains(pitch)) {
			onExpectedNoteDetected.Invoke(pitch);
		} else {
			triggerQueue.Clear();
			onUnexpectedNoteDetected.Invoke(pitch);
			return;
		}

        // Example: three chord notes struck at 0, 1 and 2 seconds and each released; at 2 the
        // first is older than 1.5 and dropped, so the chord is detected only if that note is still
        // held.
        while (triggerQueue.Count > 0 && now - triggerQueue.Peek().position > ChordNoteTimeSpanMax) {
            triggerQueue.Dequeue();
        }

        HashSet<int> expectedPitches = new HashSet<int>(chordToPitches[ExpectedChord]);
        HashSet<int> detectedPitches = new HashSet<int>();

        foreach (Note n in triggerQueue) {
            detectedPitches.Add(n.pitch);
        }
        // Any held pitch outside the chord ends the check without a detection.
        foreach (int p in activePitches) {
            if (expectedPitches.Contains(p)) {
                detectedPitches.Add(p);
            } else {
                return;
            }
        }

        if (detectedPitches.SetEquals(expectedPitches)) {
            onExpectedChordDetected.Invoke(ExpectedChord);
        }
    }

    public void OnReleaseNote(int pitch) {
        activePitches.Remove(pitch);
    }

	public bool IsNoteRangeEnabled(int rangeIndex) {
		return rangeToIsEnabled[rangeIndex];
	}

    public void SetNoteRangeEnabled(int rangeIndex, bool isEnabled) {
        rangeToIsEnabled[rangeIndex] = isEnabled;
        UpdateChordToPitches();
    }

    private void UpdateChordToPitches() {
        foreach (string chord in ChordService.BasicChords) {
            HashSet<int> pitches = new HashSet<int>();
            for (int rangeIndex = 0; rangeIndex < rangeToIsEnabled.Length; ++rangeIndex) {
                if (IsNoteRangeEnabled(rangeIndex)) {
                    foreach (int p in ChordService.PitchesForChordForRange(chord, rangeIndex, PianokeLevelController.FingerCountForRangeForLevel(rangeIndex, PianokeLevelController.CurrentLevel))) {
                        pitches.Add(p);
                    }
                }
            }
            chordToPitches[chord] = pitches;
        }
    }

    internal struct Note {
		public int pitch;
		public float position;

		public override string ToString() {
			return string.Format("{0}", pitch);
		}
	}
}
