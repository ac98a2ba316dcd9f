/*
 * Turns per-string fret and stroke events into chord strum events. SetFretForString keeps the
 * fretting of every string and picks the first entry of chords that matches it.
 * StrokeFretWithString records each stroke and steps a None, Possible, Strumming state machine
 * that raises onStrumBegan, onStrumCompleted or onStrumFailed. chords must be assigned before
 * either call, and array sizes come from ChordService.StringCount at Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class StrumDetector : MonoBehaviour
{
  public const int MutedStringFretIndex = -1;
  public const int OpenStringFingerIndex = 0;

  public UnityEventWithString onStrumBegan;
  public UnityEventWithString onStrumCompleted;
  public UnityEventWithString onStrumFailed;

  public IEnumerable<string> chords;

  /// <summary>
  /// Largest gap allowed between consecutive strokes; a whole strum may span six times this, 1.2 s
  /// by default.
  /// </summary>
  public float maximumStrokeTimeSpan = 0.2f;
  public float maximumStrumTimeSpan
  {
    get { return 6f * maximumStrokeTimeSpan; }
  }

  /// <summary>
  /// Strokes arriving sooner than this after a completed strum are ignored and not recorded.
  /// </summary>
  public float minimumStrumTimeSeparation = 0.05f;

  public bool allowStrokesOnMutedStrings;
  public bool detectSingleStringChords;

  public string chord { get; set; }

  /// <summary>
  /// An array of structs, so each field is written in place through the index.
  /// </summary>
  private StrokeEvent[] strokeOnString;
  private int[] currentFretOnString;

  private int previousStrokedString;

  private float previousStrumTimestamp;
  private StrumState state;

  private static int StringCount
  {
    get { return ChordService.StringCount; }
  }

  private void Awake()
  {
    strokeOnString = new StrokeEvent[StringCount];
    currentFretOnString = new int[StringCount];

    Reset();
  }

  /// <summary>
  /// Every string returns to fret 0 and to a muted stroke with time 0.
  /// </summary>
  public void Reset()
  {
    for (int i = 0; i < StringCount; i++)
    {
      strokeOnString[i].timestamp = 0;
      strokeOnString[i].fretIndex = MutedStringFretIndex;
      currentFretOnString[i] = 0;
    }

    previousStrokedString = 0;

    previousStrumTimestamp = 0;
    state = StrumState.None;
  }

  public void SetFretForString(int fretIndex, int stringIndex)
  {
    currentFretOnString[stringIndex] = fretIndex;

    // The first matching chord in enumeration order wins. With no match the chord becomes null,
    // which fails any strum in progress.
    foreach (string chord in chords)
    {
      if (IsCurrentFretPositionMatchingChord(chord))
      {
        SetChord(chord);
        return;
      }
    }

    SetChord(null);
  }

  public void StrokeFretWithString(int fretIndex, int stringIndex)
  {
    float time = Time.time;

    bool strumDisallowedDueToInterval = 
      time - previousStrumTimestamp < minimumStrumTimeSeparation;

    if (strumDisallowedDueToInterval)
    {
      return;
    }

    // Single-string mode raises began and completed together and returns without recording the
    // stroke or updating previousStrokedString.
    if (detectSingleStringChords)
    {
      chord = ChordForSingleStringStrum(fretIndex, stringIndex);

      if (chord != null)
      {
        onStrumBegan.Invoke(chord);
        onStrumCompleted.Invoke(chord);
      }

      InvalidateStrokes();

      previousStrumTimestamp = time;
      state = StrumState.None;

      return;
    }

    // Without a recognized chord, the stroke is still recorded but the state does not move. This
    // runs before the stroke is stored below, because it measures the gap from the previous
    // stroke's timestamp, which may be on this same string.
    if (chord != null)
    {
      UpdateStrumStateWithStroke(fretIndex, stringIndex);
    }

    strokeOnString[stringIndex].timestamp = time;
    strokeOnString[stringIndex].fretIndex = fretIndex;
    previousStrokedString = stringIndex;
    
    // A strum completes only after a second stroke close enough in time has moved the state to
    // Strumming.
    if (state == StrumState.Strumming && DetectStrum(chord))
    {
      onStrumCompleted.Invoke(chord);
      
      InvalidateStrokes();
      
      previousStrumTimestamp = time;
      state = StrumState.None;
    }
  }

  private string ChordForSingleStringStrum(int fretIndex, int stringIndex)
  {
    foreach (string chord in chords)
    {
      // Always uses the Easy chord level, unlike the other lookups, which use
      // ChordService.chordLevel.
      int chordFretIndex = ChordService.FretIndex(
        chord, stringIndex, ChordLevel.Easy);

      bool isMatchingChord = chordFretIndex != MutedStringFretIndex;
      bool isMatchingFret = fretIndex == chordFretIndex;

      for (int i = 0; i < StringCount; i++)
      {
        if (i == stringIndex)
        {
          continue;
        }

        // Any other string held above fret 0 rules the chord out. With every other string at 0,
        // striking the chord's fret on this string matches.
        bool fretForStringIsOpen = currentFretOnString[i] > 0;

        if (fretForStringIsOpen)
        {
          isMatchingChord = false;
          break;
        }
      }

      if (isMatchingChord && isMatchingFret)
      {
        return chord;
      }
    }    

    return null;
  }

  private bool IsCurrentFretPositionMatchingChord(string chord)
  {
    for (int i = 0; i < StringCount; i++)
    {
      int chordFretIndex = ChordService.FretIndex(
        chord, i, ChordService.chordLevel);

      // Strings the chord mutes accept any fret.
      bool isChordParameterMuted = chordFretIndex == MutedStringFretIndex;

      bool fretIndexIsMatchingChord = isChordParameterMuted ||
        currentFretOnString[i] == chordFretIndex;

      if (!fretIndexIsMatchingChord)
      {
        return false;
      }
    }

    return true;
  }

  private void SetChord(string chord)
  {
    // A strum in progress fails when the chord changes to a different one or to none; setting the
    // same chord again lets it continue.
    bool chordHasBeenMuted = 
      (chord != null && !chord.Equals(this.chord)) ||
      (chord == null && this.chord != null);
    bool strumIsInMiddle = state != StrumState.None;

    if (strumIsInMiddle && chordHasBeenMuted)
    {
      state = StrumState.None;
      onStrumFailed.Invoke(this.chord);
    }
        
    this.chord = chord;
  }

  private void UpdateStrumStateWithStroke(int fretIndex, int stringIndex)
  {
    switch (state)
    {
      case StrumState.None:
        // On the first stroke, old timestamps are cleared so strokes from before this strum cannot
        // complete it.
        InvalidateStrokes();
        state = StrumState.Possible;
        onStrumBegan.Invoke(chord);
        break;

      case StrumState.Possible:
      case StrumState.Strumming:
        float time = Time.time;
        float pastStringLifetime = time -
          strokeOnString[previousStrokedString].timestamp;

        // With default settings, a 0.15 s gap continues the strum and a 0.25 s gap fails it.
        bool strokeTimespanIsWithinTimeout =
          pastStringLifetime < maximumStrokeTimeSpan;
        
        if (strokeTimespanIsWithinTimeout)
        {
          if (state == StrumState.Possible)
          {
            state = StrumState.Strumming;
          }
        }
        else
        {
          state = StrumState.None;
          onStrumFailed.Invoke(chord);
          // The state is now None, so this call starts a new strum from the current stroke, and
          // the recursion goes only one level deep.
          UpdateStrumStateWithStroke(fretIndex, stringIndex);
        }
        break;
    }
  }

  private bool DetectStrum(string chord)
  {
    float time = Time.time;

    for (int i = 0; i < StringCount; i++)
    {
      int chordFretIndex = ChordService.FretIndex(
        chord, i, ChordService.chordLevel);

      bool stringIsNotMuted = chordFretIndex != MutedStringFretIndex;

      if (stringIsNotMuted)
      {
        StrokeEvent stroke = strokeOnString[i];

        // Each string the chord plays must have its last stroke at the chord's fret within
        // maximumStrumTimeSpan. A cleared timestamp of 0 counts as too old once play time exceeds
        // that span.
        if (stroke.fretIndex != chordFretIndex ||
            time - stroke.timestamp > maximumStrumTimeSpan)
        {
          return false;
        }
      }
      else if (!allowStrokesOnMutedStrings &&
        time - strokeOnString[i].timestamp < maximumStrumTimeSpan)
      {
        // A muted chord string struck within the span blocks completion unless
        // allowStrokesOnMutedStrings is set.
        return false;
      }
    }

    return true;
  }

  private void InvalidateStrokes()
  {
    for (int i = 0; i < StringCount; i++)
    {
      // Only timestamps are cleared; each string keeps its last fret, but it cannot match once too
      // old.
      strokeOnString[i].timestamp = 0;
    }
  }
  
  private struct StrokeEvent
  {
    public float timestamp;
    public int fretIndex;
  }
  
  private enum StrumState
  {
    None,
    Possible,
    Strumming
  }
}
