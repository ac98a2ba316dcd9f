/*
 * Scores chord play against song time. The song supplies the expected chord and its position,
 * strums are compared with it, and two counters track the chords passed and the chords hit. Each
 * frame, unless the audio session is paused, the session's position in beats is fed in, and a
 * chord joins the total once that position passes it. A strum of the expected chord within
 * timingFailureThreshold of its position counts once as correct. A chord that is replaced before
 * it is hit is reported as missed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Analytics;

public class PlayLogic : MonoBehaviour
{
    public string chord;
    public float chordPosition;
    public int totalChordCount;
    public int correctChordCount;

    public float timingFailureThreshold = 0.25f;

    public UnityEventWithString onChordPlayed;
    public UnityEventWithInt onCorrectChordCountChanged;
    public UnityEventWithInt onTotalChordCountChanged;
    public SymbolicChordDynamicDetector.ChordDetectionEvent onDetectedChord = null;
    public SymbolicChordDynamicDetector.ChordDetectionEvent onMissedChord = null;
    public UnityEventWithFloat onCorrectChordAt = null;

    private float currentSongPosition = 0.0f;
    /// <summary>
    /// The first flag stops a chord from being counted twice in the total. The second stops a
    /// second correct hit and also marks the chord as not missed.
    /// </summary>
    private bool isCurrentChordCounted = false;
    private bool isCurrentChordStrummed = false;
    private FCAudioSession _audioSession;

    public void Update()
    {
        if (audioSession.IsPaused())
            return;

        UpdateWithSongPosition(audioSession.GetSongPosInBeats());
    }

    public void Reset()
    {
        totalChordCount = 0;
        correctChordCount = 0;
        currentSongPosition = 0;
        isCurrentChordCounted = false;
        isCurrentChordStrummed = false;
    }

    public void SetChordWithPosition(string chord, float position)
    {
        if (!string.IsNullOrEmpty(this.chord) && !isCurrentChordStrummed)
        {
            // The missed event gets the old chord, its position and the span up to the new chord;
            // for example, old at 8 and new at 12 gives a length of 4.
            onMissedChord.Invoke(this.chord, chordPosition, position - chordPosition);
        }

        this.chord = chord;
        chordPosition = position;

        isCurrentChordCounted = false;
        isCurrentChordStrummed = false;
    }


    public void UpdateWithChordStrum(string chord)
    {
        if (chord.Equals(this.chord))
        {
            float errorInTimingInSeconds = currentSongPosition - chordPosition;

            // For example, with threshold 0.25 and the chord at 8.0, a strum at 7.8 (error -0.2)
            // scores and one at 8.3 does not. Early strums count too, because the absolute value
            // is used.
            if (Mathf.Abs(errorInTimingInSeconds) < timingFailureThreshold && !isCurrentChordStrummed)
            {
                IncreaseCorrectChordCount();
                onDetectedChord.Invoke(chord, chordPosition, 1.0f);
                onCorrectChordAt.Invoke(currentSongPosition);
                isCurrentChordStrummed = true;
            }
        }

        // Every strum is reported, matched or not.
        onChordPlayed.Invoke(chord);
    }

    public void UpdateWithSongPosition(float position)
    {
        currentSongPosition = position;

        // The total counts a chord as soon as the song passes its position, hit or not. An empty
        // chord marks the step as counted without adding to the total.
        if (!isCurrentChordCounted && chordPosition < currentSongPosition)
        {
            isCurrentChordCounted = true;

            if (!string.IsNullOrEmpty(chord))
            {
                IncreaseTotalChordCount();
            }
        }
    }

    private void IncreaseCorrectChordCount()
    {
        correctChordCount++;
        onCorrectChordCountChanged.Invoke(correctChordCount);
    }

    private void IncreaseTotalChordCount()
    {
        totalChordCount++;
        onTotalChordCountChanged.Invoke(totalChordCount);
    }

    FCAudioSession audioSession
    {
        get
        {
            // The session is looked up on "Main Camera" the first time and then cached. If that
            // object is missing, null is returned and the lookup repeats on the next call.
            if (_audioSession == null)
            {
                GameObject mainCamera = GameObject.Find("Main Camera");
                if (mainCamera != null)
                    _audioSession = mainCamera.GetComponent<FCAudioSession>();
            }

            return _audioSession;
        }
    }
}
