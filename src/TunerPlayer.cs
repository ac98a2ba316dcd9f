/*
 * Plays the reference tone for a string. The index is reversed into a string number, the
 * open-string pitch is looked up, and the matching clip is played.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TunerPlayer : MonoBehaviour {
	[Serializable]
    public class Note {
		public int pitch;
		public AudioClip audio;
    }

    public Note[] notes;
    public AudioSource audioSource;

    private Dictionary<int, AudioClip> pitchToClip;
    private Dictionary<int, AudioClip> PitchToClip {
        get {
            if (pitchToClip == null) {
                pitchToClip = new Dictionary<int, AudioClip>();
                foreach (Note note in this.notes) {
                    // The pitch-to-clip map is built on first use; if notes share a pitch, the
                    // later clip wins.
                    pitchToClip[note.pitch] = note.audio;
                }
            }
            return this.pitchToClip;
        }
    }

    public void PlayAudio(int index) {
        if (this.gameObject.activeSelf) {
            // A pitch with no clip makes the dictionary lookup throw KeyNotFoundException. Nothing
            // plays while this object is inactive.
            this.audioSource.clip = this.PitchToClip[ChordService.PitchForFretOnString(ChordService.StringCount - 1 - index, 0)];
            this.audioSource.Play();
        }
    }

    public void StopAudio() {
        this.audioSource.Stop();
    }
}
