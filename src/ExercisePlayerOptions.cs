/*
 * Applies a fixed audio mix for exercises: drums and bass guitar on, and chords, strums, claps and
 * metronome off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExercisePlayerOptions : PlayerOptions {

    public override void ApplyOptions()
    {
        AudioSession.ToggleChords(false);
        AudioSession.ToggleStrums(false);
        AudioSession.ToggleDrums(true);
        AudioSession.ToggleClaps(false);
        AudioSession.ToggleMetronome(false);
        AudioSession.ToggleBassGuitar(true);
    }
}
