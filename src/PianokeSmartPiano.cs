using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Peldevio.IO.Storage.Prefs;
using Peldevio.Audio.Sounds;
using Peldevio.Reports;
using Peldevio;
using UnityEngine.Events;
using Peldevio.Apps;
using Peldevio.Apps.Pianoke;
using Peldevio.Telemetry;
using Peldevio.Gui;
using Peldevio.Gui.Transitions;
using Peldevio.UI;
using Peldevio.Gui.Components;
using Peldevio.IO.Storage;
using Peldevio.Time;
using Peldevio.Debugging;
using Peldevio.Utility;
using MoreLinq;
using Peldevio.Policy;
using Peldevio.Tutorials.PianokeTutorials;
using Peldevio.Tutorials;
using Peldevio.IO.Pools;

public class PianokeSmartPiano : MonoBehaviour {

    FourChordsAudioSession audioSession;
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
