/*
 * Judges note input against a queue of expected chords, using the audio session's playback
 * position as the clock. ExpectChord queues a chord with the pitch set for its simplified name.
 * OnTriggerNote and OnReleaseNote track held pitches and mark a pending chord detected once the
 * notes struck in its window plus the held pitches cover its pitch set. Each frame, and before
 * each note, chords whose window has passed are removed and onMissedChord is raised for any not
 * detected, while onDetectedChord fires at the moment of detection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SymbolicChordDynamicDetector : MonoBehaviour {
    public const float TimingFailureThreshold = 0.125f;

    public ChordDetectionEvent onDetectedChord;
    public ChordDetectionEvent onMissedChord;
	public UnityEventWithInt onCorrectNoteDetected;
	public UnityEventWithInt onIncorrectNoteDetected;

    FourChordsAudioSession audioSession; 
    readonly Dictionary<string, HashSet<int>> chordToPitches = new Dictionary<string, HashSet<int>>();
    List<Chord> expectedChords = new List<Chord>();
    HashSet<int> activePitches = new HashSet<int>();
    /// <summary>
    /// All ranges start disabled, so each pitch set is empty until SetNoteRangeEnabled turns one
    /// on.
    /// </summary>
    bool[] rangeToIsEnabled = new bool[ChordService.NoteRangeCount];

    void Start() {
        UpdateChordToPitches();
    }

    void Update() {
        if (!AudioSession.IsPaused()) { 
            UpdateWithSongPosition(AudioSession.PlaybackPosition); 
        }
    }

    public void Reset() {
        expectedChords.Clear();
    }

    public bool IsNoteRangeEnabled(int rangeIndex) {
        return rangeToIsEnabled[rangeIndex];
    }

    public void SetNoteRangeEnabled(int rangeIndex, bool isEnabled) {
        rangeToIsEnabled[rangeIndex] = isEnabled;
        UpdateChordToPitches();
    }

    public void ExpectChord(string chord, float position, float length) {
        // The simplified name must be a key of chordToPitches, which holds only the basic chords.
        // The chord keeps the set instance current at this call, so a later range change does not
        // alter chords already queued.
        expectedChords.Add(new Chord(ChordService.SimplifiedChord(chord), position, length, chordToPitches[ChordService.SimplifiedChord(chord)]));
    }

    public void OnTriggerNote(int pitch) {
        bool isExpectedNote = false;
        float now = AudioSession.PlaybackPosition;

        // Handling timeouts first means chords whose window has already ended are reported missed
        // and cannot be matched by this note.
        UpdateWithSongPosition(now);

        Note trigger = new Note { pitch = pitch, position = now };
        activePitches.Add(pitch);
        foreach (Chord chord in expectedChords) {
            // A note counts as correct if any queued chord, detected or not, contains its pitch
            // within that chord's window.
            isExpectedNote = isExpectedNote || chord.Contains(trigger);
            if (! chord.isDetected) {
                UpdateChordWithTrigger(chord, trigger);
                if (chord.isDetected) {
                    onDetectedChord.Invoke(chord.name, chord.position, chord.length);
                }
            }
        }
        if (isExpectedNote) {
			onCorrectNoteDetected.Invoke(pitch);
		} else if (! AudioSession.IsPaused()) {
			onIncorrectNoteDetected.Invoke(pitch);
        }
    }

    public void OnReleaseNote(int pitch) {
        activePitches.Remove(pitch);
    }

    private void UpdateChordWithTrigger(Chord chord, Note trigger) {
        HashSet<int> expectedPitches = chord.pitches;
        HashSet<int> detectedPitches = new HashSet<int>();

        // A right pitch inside the window adds to the chord's struck notes, while a wrong pitch
        // inside the window discards them all; notes outside the window leave them unchanged.
        if (chord.SpansPosition(trigger.position)) {
            if (expectedPitches.Contains(trigger.pitch)) {
                chord.triggers.Add(trigger.pitch);
            } else {
                chord.triggers.Clear();
            }
        }
        foreach (int pitch in chord.triggers) {
            detectedPitches.Add(pitch);
        }

        // Held pitches are added until the first held pitch that is not part of the chord.
        foreach (int pitch in activePitches) {
            if (expectedPitches.Contains(pitch)) {
                detectedPitches.Add(pitch);
            } else {
                break;
            }
        }
        // Only expected pitches are ever added, so this holds once every expected pitch has been
        // struck in the window or is held.
        chord.isDetected = detectedPitches.SetEquals(expectedPitches);
    }

    private void UpdateWithSongPosition(float position) {
        foreach (Chord chord in expectedChords) {
            if (! chord.isCounted && chord.SpansPosition(position)) {
                chord.isCounted = true;
            }
            if (chord.PrecedesPosition(position)) {
                chord.isFinished = true;
            }
        }

        // Prune detected and timed out chords
        for (int i = 0; i < expectedChords.Count; ) {
            // The index advances only when nothing is removed, so RemoveAt does not skip the chord
            // that moves into this slot.
            Chord chord = expectedChords[i];
            if (chord.isFinished) {
                if (! chord.isDetected) {
                    onMissedChord.Invoke(chord.name, chord.position, chord.length);
                }
                expectedChords.RemoveAt(i);
            } else {
                ++i;
            }
        }
    }

    private void UpdateChordToPitches() {
        foreach (string chord in ChordService.BasicChords) {
            HashSet<int> pitches = new HashSet<int>();
            for (int rangeIndex = 0; rangeIndex < rangeToIsEnabled.Length; ++rangeIndex) {
                if (IsNoteRangeEnabled(rangeIndex)) {
                    // Each chord's set is the union, over the enabled ranges, of its pitches for
                    // that range, limited by the finger count the current level allows.
                    foreach (int p in ChordService.PitchesForChordForRange(chord, rangeIndex, PianokeLevelController.FingerCountForRangeForLevel(rangeIndex, PianokeLevelController.CurrentLevel))) {
                        pitches.Add(p);
                    }
                }
            }
            chordToPitches[chord] = pitches;
        }
    }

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

    private class Chord : SongPlayResult.Chord {
        public const float TimingFailureThreshold = 0.125f;

        public HashSet<int> triggers = new HashSet<int>();
        public HashSet<int> pitches = new HashSet<int>();

        public Chord(string name, float position, float length, HashSet<int> pitches) : base(name, position, length) {
            this.pitches = pitches;
        }

        /// <summary>
        /// Adds 0.125 of slack on both sides: a chord at 2 with length 1 spans 1.875 to 3.125, and
        /// PrecedesPosition turns true after 3.125.
        /// </summary>
        public bool SpansPosition(float position) {
            return this.position - TimingFailureThreshold <= position && position <= this.position + length + TimingFailureThreshold;
        }

        public bool PrecedesPosition(float position) {
            return this.position + length + TimingFailureThreshold < position;
        }

        public bool Contains(Note trigger) {
            return pitches.Contains(trigger.pitch) && SpansPosition(trigger.position);
        }

        public override string ToString() {
            return string.Format("({0}:{1})", name, position);
        }
    }

    private struct Note {
        public int pitch;
        public float position;

        public override string ToString() {
            return string.Format("{0}", pitch);
        }
    }

    [System.Serializable]
    public class ChordDetectionEvent : UnityEvent<string, float, float> {}
}
