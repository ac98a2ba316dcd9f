/*
 * Tracks which chord of the current song is due next from the audio session's playback position
 * and announces it through three events carrying the chord name at the current chord level, its
 * start and its length. Enter subscribes to the session's start, stop and position events, which
 * refresh the chord at once, and Exit unsubscribes and clears both chord fields. Each Update fires
 * onChordPosition once when the pending chord's start is reached, and moves to the next chord once
 * the current one is far enough behind the playback position.
 */
using UnityEngine;
using UnityEngine.Events;

public class ChordScheduler : StateBehaviour {
    /// <summary>
    /// Passed through BeatsToBars, this lets onChordPosition fire 0.025 ahead of a chord's start.
    /// </summary>
    private const float ChordPositionLatencyCompensation = 0.1f;
    private const float BarsToBeatsFactor = 4;

    public UnityEventWithString onChordChanged;
    public UnityEvent onChordPosition;
    public ChordEventWithPosition onChordWithPositionChanged;
    public ChordEventWithPositionAndLength onChordWithPositionAndLength;

    /// <summary>
    /// currentChord is the chord last announced; upcomingChord is that same chord until
    /// onChordPosition has fired for it, then null.
    /// </summary>
    Chord currentChord;
    Chord upcomingChord;
    /// <summary>
    /// Divided by four before use; a positive value delays moving past a chord's start, while a
    /// negative value moves on ahead of the chord's end, as traced in Update.
    /// </summary>
    public float chordUpdateDelayBeats = 0.5f;

    public override void Enter() {
        base.Enter();

        if (AudioSession != null) {
            AudioSession.OnSongStart.AddListener(OnSongStart);
            AudioSession.OnSongStop.AddListener(OnSongStop);
            AudioSession.OnSongPosition.AddListener(OnSongPosition);
            UpdateCurrentChord();
        }
    }

    public override void Exit() {
        base.Exit();

        if (AudioSession != null) {
            AudioSession.OnSongStart.RemoveListener(OnSongStart);
            AudioSession.OnSongStop.RemoveListener(OnSongStop);
            AudioSession.OnSongPosition.RemoveListener(OnSongPosition);
        }
        Reset();
    }

    private void OnSongStart() {
        UpdateCurrentChord();
    }

    private void OnSongPosition(float position) {
        UpdateCurrentChord();
    }

    private void OnSongStop() {
        Reset();
    }

    private void Reset() {
        currentChord = null;
        upcomingChord = null;
    }

    private static float BarsToBeats(float bars) {
        return BarsToBeatsFactor * bars;
    }

    private static float BeatsToBars(float beats) {
        return beats / BarsToBeatsFactor;
    }

    private void UpdateCurrentChord() {
        float beatsPosition = AudioSession.GetSongPosInBeats();

        // The first chord starting at or after the position becomes both current and pending;
        // nothing is announced when no chord remains.
        currentChord = UpcomingChordForBarPosition(beatsPosition);
        upcomingChord = currentChord;
        if (currentChord != null) {
            onChordChanged.Invoke(ChordService.ChordForCurrentChordLevel(currentChord.id));
            onChordWithPositionChanged.Invoke(ChordService.ChordForCurrentChordLevel(currentChord.id), currentChord.start);
            onChordWithPositionAndLength.Invoke(ChordService.ChordForCurrentChordLevel(currentChord.id), currentChord.start, currentChord.length);
        }
    }

    protected override void Update() {
        base.Update();

        // No chord progress is made while playback is paused or a strumming tab is playing.
        if (AudioSession.IsPaused()) { return; }

        if (StrummingTab.StrummingPlaying) {
            return;
        }

        float beatsPosition = AudioSession.GetSongPosInBeats();

        if (upcomingChord != null && upcomingChord.start <= beatsPosition + BeatsToBars(ChordPositionLatencyCompensation)) {
            onChordPosition.Invoke();
            upcomingChord = null;
        }
        // With the default delay of 0.5, a chord is replaced once its start is more than 0.125
        // behind the position. With a negative delay its length also counts: at delay -0.5, a
        // chord starting at 8 with length 4 is replaced once the position passes 11.875.
        if (
            currentChord == null || currentChord.start < 
            beatsPosition - (
                chordUpdateDelayBeats >= 0 ? 
                    0 : currentChord.length
            ) - BeatsToBars(chordUpdateDelayBeats)) {

            Chord newChord = UpcomingChordForBarPosition(beatsPosition);

            // When no later chord exists the current one is kept, so this check repeats on each
            // frame.
            if (newChord != null) {
                currentChord = newChord;
                upcomingChord = newChord;

                onChordChanged.Invoke(ChordService.ChordForCurrentChordLevel(currentChord.id));
                onChordWithPositionChanged.Invoke(ChordService.ChordForCurrentChordLevel(currentChord.id), currentChord.start);
                onChordWithPositionAndLength.Invoke(ChordService.ChordForCurrentChordLevel(currentChord.id), currentChord.start, currentChord.length);
            }
        }
    }

    private Chord UpcomingChordForBarPosition(float position) {
        if (AudioSession.currentSong != null) {
            // Scans from the row holding the position to the end of the song and returns the first
            // chord starting at or after the position, taking the chords of each row in their
            // stored order.
            for (int rowIndex = AudioSession.currentSong.getCurrentRowForBeat(position); 
                rowIndex < AudioSession.currentSong.songRows.Count; ++rowIndex) {
                SongRow row = AudioSession.currentSong.songRows[rowIndex];
                foreach (Chord chord in row.chords) {
                    if (chord.start >= position) {
                        return chord;
                    }
                }
            }
        }
        return null;
    }

    FourChordsAudioSession AudioSession {
        get { return FourChordsAudioSession.Instance; }
    }

    [System.Serializable]
    public class ChordEventWithPosition : UnityEvent<string, float > {}

    [System.Serializable]
    public class ChordEventWithPositionAndLength : UnityEvent<string, float , float > {}
}
