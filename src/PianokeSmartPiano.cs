/*
 * Passes note presses and releases to a FourChordsAudioSession looked up on the "Main Camera"
 * object and cached after it is first found. At the beginner level, releases of the six mapped
 * pitches are dropped rather than passed on.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Peldevio;
using UnityEngine.Events;
using Peldevio.UI;
using Peldevio.Utility;
using MoreLinq;

public class PianokeSmartPiano : MonoBehaviour {

    FourChordsAudioSession audioSession;
    /// <summary>
    /// Only the keys are read here, as the set of pitches whose release is skipped at beginner
    /// level.
    /// </summary>
    readonly Dictionary<int, string> pitchToChord = new Dictionary<int, string>
        {
            {62, "Dm"},
            {64, "Em"},
            {65, "F"},
            {67, "G"},
            {69, "Am"},
            {72, "C"},
        };

    FourChordsAudioSession AudioSession
    {
        get
        {
            // The lookup runs again on every access until a session is found; if the camera or
            // component is missing, the getter returns null.
            if (audioSession == null)
            {
                var main = GameObject.Find("Main Camera");
                if (main != null)
                {
                    audioSession = main.GetComponent<FourChordsAudioSession>();
                }
            }
            return audioSession;
        }
    }

    public void TriggerNote(int note)
    {
        AudioSession.TriggerNote(note);
    }

    public void ReleaseNote(int note)
    {
        // Levels other than beginner always pass the release through.
        if (GuitarDiaryManager.Instance().UserLevel == GuitarDiaryManager.PianokeLevelBeginner)
        {
            if (pitchToChord.ContainsKey(note))
            {
                // Ignore releases for chords.
                return;
            }
        }
        AudioSession.ReleaseNote(note);
    }

}
