/*
 * Holds the chord trajectory of one play-through with running hit and total counts, and raises an
 * event with the new value whenever the correct, incorrect or total count changes. AddChord stores
 * each chord as counted and finished with its detected flag and then updates the counts; Reset
 * clears everything and reports zero to each listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ChordDynamicDetectionState : MonoBehaviour {
    public UnityEventWithInt onCorrectChordCountChanged;
    public UnityEventWithInt onIncorrectChordCountChanged;
    public UnityEventWithInt onTotalChordCountChanged;

    public int TotalChordCount {
        get { return totalChordCount; }
    }

    public int CorrectChordCount {
        get { return correctChordCount; }
    }

    public int IncorrectChordCount {
        get { return totalChordCount - correctChordCount; }
    }

    /// <summary>
    /// Returns a read-only wrapper over the live list, so callers see later additions but cannot
    /// modify it.
    /// </summary>
    public IList<SongPlayResult.Chord> Trajectory {
        get {
            return trajectory.AsReadOnly();
        }
    }

    public virtual void Reset() {
        Debug.Log("Reset state, " + correctChordCount + " / " + totalChordCount + ", trajectory " + trajectory.Count + "\n");
        correctChordCount = 0;
        totalChordCount = 0;
        trajectory.Clear();

        onCorrectChordCountChanged.Invoke(0);
        onIncorrectChordCountChanged.Invoke(0);
        onTotalChordCountChanged.Invoke(0);
    }

    public void AddChord(string name, float position, float length, bool detected) {
        SongPlayResult.Chord chord = new SongPlayResult.Chord(name, position, length);
        chord.isCounted = true;
        chord.isDetected = detected;
        chord.isFinished = true;
        trajectory.Add(chord);

        if (chord.isDetected) {
            IncreaseCorrectChordCount();
        } else {
            IncreaseIncorrectChordCount();
        }    
        IncreaseTotalChordCount();
    }

    private void IncreaseCorrectChordCount() {
        ++correctChordCount;
        onCorrectChordCountChanged.Invoke(correctChordCount);
    }

    /// <summary>
    /// The incorrect count is not stored but derived as total minus correct, plus one because
    /// AddChord raises the total only after this call. Example: with total 3 and correct 1, a new
    /// miss reports 3, and the total then becomes 4.
    /// </summary>
    private void IncreaseIncorrectChordCount() {
        onIncorrectChordCountChanged.Invoke(totalChordCount - correctChordCount + 1);
    }

    private void IncreaseTotalChordCount() {
        ++totalChordCount;
        onTotalChordCountChanged.Invoke(totalChordCount);
    }

    int totalChordCount;
    int correctChordCount;
    List<SongPlayResult.Chord> trajectory = new List<SongPlayResult.Chord>();
}
