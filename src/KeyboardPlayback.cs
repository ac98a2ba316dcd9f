using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(PlaybackAnimator))]
public class KeyboardPlayback : PlaybackBehaviour {
  private const float PreferredTransitionDuration = 0.25f;

  [SerializeField] private Keyboard keyboard;

  private PlaybackAnimator animator;

  // currently visible indices
  private bool isLowerNoteRangeEnabled = true;
  private bool isUpperNoteRangeEnabled = true;

  // whether or not to layout for a tablet or a phone screen
  private static bool UseTabletLayout {
    get {
      return DevicePolicy.IsIpad;
    }
  }

  // note ranges for the lower and upper staves
  private static ChordService.Range LowerNoteRange => ChordService.NoteRangeForIndex(0);
  private static ChordService.Range UpperNoteRange => ChordService.NoteRangeForIndex(1);

  // enable or disable specific staves
  public void SetNoteRangeEnabled(int index, bool enabled) {
    if (index == 0) {
      isLowerNoteRangeEnabled = enabled;
    } else if (index == 1) {
      isUpperNoteRangeEnabled = enabled;
    }

    if (CurrentSong.song != null) {
      animator.CurrentState =  null;
      keyboard.Reset();
      animator.SetStates(States(CurrentSong.song));
    }
  }

  // Monobehaviour functions
  private void Awake() {
    keyboard.SetPitchRange(
      UseTabletLayout ? LowerNoteRange.Min : LowerNoteRange.Max, UpperNoteRange.Max);
  }

  protected override void Start() {
    base.Start();
    animator = GetComponent<PlaybackAnimator>();

    OnSongChanged(CurrentSong.song);
    CurrentSong.OnSongChanged += OnSongChanged;
  }

  // action functions
  protected void OnSongChanged(Song song) {
    UpdateStates(song);
  }

  protected override void OnSongTranspose(TransposeType transpose) {
    UpdateStates(CurrentSong.song);
  }

  // animation functions
  private void UpdateStates(Song song) {
    keyboard.Reset();
    animator.SetStates(States(song));
  }

  private IEnumerable<PlaybackAnimator.State> States(Song song) {
    // create a listing of chords for this song, and use it to drive animation
    if (song == null) {
      yield break;
    }
    List<Chord> chords = new List<Chord>(song.Chords());
    for (int i = 0; i < chords.Count + 1; ++i) {
      int chordIndex = i;

      // Get the current and next chords' colors
      Color nextUpperColor =
        chordIndex < chords.Count ? UpperColor(chords[chordIndex]) : Color.clear;
      Color nextLowerColor =
        chordIndex < chords.Count ? LowerColor(chords[chordIndex]) : Color.clear;
      Color currentUpperColor =
        chordIndex > 0 ? UpperColor(chords[chordIndex - 1]) : Color.clear;
      Color currentLowerColor =
        chordIndex > 0 ? LowerColor(chords[chordIndex - 1]) : Color.clear;

      bool chordIsChanging = chordIndex == 0 || chordIndex == chords.Count
        || chords[chordIndex].id != chords[chordIndex - 1].id;

      float previousBegin = chordIndex > 0 ? chords[chordIndex - 1].start : -1;
      float transitionEnd = chordIndex < chords.Count
        ? chords[chordIndex].start : previousBegin + chords[chordIndex - 1].length + 0.5f;
      float transitionBegin = Mathf.Max(transitionEnd - PreferredTransitionDuration,
        previousBegin + 16.0f / 256.0f);

      List<int> nextPitches = chordIndex < chords.Count
        ? PitchesForChord(ChordService.SimplifiedChord(chords[chordIndex].id))
        : new List<int>();
      List<int> currentPitches = chordIndex > 0
        ? PitchesForChord(ChordService.SimplifiedChord(chords[chordIndex - 1].id))
        : new List<int>();

      // this state is the period of time between when the last chord ends and the next chord transitions
      yield return new PlaybackAnimator.State(previousBegin, transitionBegin,
        () => {
          // set colors to the chord without progress
          foreach (int pitch in currentPitches) {
            keyboard.SetColorForPitch(pitch,
              IsUpperNoteRange(pitch) ? currentUpperColor : currentLowerColor);
            keyboard.SetColorIntensityForPitch(pitch, 1.0f);
          }

          // set colors for next chord to be completely unlit
          foreach (int pitch in nextPitches) {
            keyboard.SetProgressForPitch(pitch, 0.0f);
            keyboard.SetProgressColorForPitch(pitch,
              IsUpperNoteRange(pitch) ? nextUpperColor : nextLowerColor);
            keyboard.SetProgressColorIntensityForPitch(pitch, 1.0f);
          }
        }, (position) => {
          if (!chordIsChanging) {
            // fade between one chord to the next without progress
            float dimness = 1.0f - (position - previousBegin) / (transitionEnd - previousBegin);
            foreach (int pitch in currentPitches) {
              keyboard.SetColorIntensityForPitch(pitch, dimness);
            }
          }
        }, () => {
          if (AudioSession.IsPaused()) {
            // hide colors for the current chord
            foreach (int pitch in currentPitches) {
              keyboard.SetColorIntensityForPitch(pitch, 0.0f);
            }
          }

          // hide colors for the next chord
          foreach (int pitch in nextPitches) {
            keyboard.SetProgressColorIntensityForPitch(pitch, 0.0f);
          }
        });

      // this state is the time between a chord starting to transition and the next chord beginning
      yield return new PlaybackAnimator.State(transitionBegin, transitionEnd,
        () => {
          // set colors to the chord without progress
          foreach (int pitch in currentPitches) {
            keyboard.SetColorForPitch(pitch,
              IsUpperNoteRange(pitch) ? currentUpperColor : currentLowerColor);
          }

          // set colors for next chord to be completely unlit
          foreach (int pitch in nextPitches) {
            keyboard.SetProgressForPitch(pitch, 0.0f);
            keyboard.SetProgressColorForPitch(pitch,
              IsUpperNoteRange(pitch) ? nextUpperColor : nextLowerColor);
            keyboard.SetProgressColorIntensityForPitch(pitch, 1.0f);
          }
        }, (position) => {
          // fade to progress
          float progress = (position - transitionBegin) / (transitionEnd - transitionBegin);

          if (!chordIsChanging) {
            // fade between one chord to the next without progress
            float dimness = 1.0f - (position - previousBegin) / (transitionEnd - previousBegin);
            foreach (int pitch in currentPitches) {
              keyboard.SetColorIntensityForPitch(pitch, dimness);
            }
          } else {
            foreach (int pitch in currentPitches) {
              keyboard.SetColorIntensityForPitch(pitch, 1.0f - progress);
            }
          }

          // configure progress portion of the keyboard
          foreach (int pitch in nextPitches) {
            keyboard.SetProgressForPitch(pitch, progress);
          }
        }, () => {
          // hide colors for the current chord
          foreach (int pitch in currentPitches) {
            keyboard.SetColorIntensityForPitch(pitch, 0.0f);
          }

          // hide colors for the next chord
          foreach (int pitch in nextPitches) {
            keyboard.SetProgressColorIntensityForPitch(pitch, 0.0f);
            keyboard.FlashTimingForPitch(pitch);
          }
        });
    }
  }

  // color functions
  private static Color UpperColor(Chord chord) {
    return ChordMediaManager.GetColorForChord(chord.id);
  }

  private static Color LowerColor(Chord chord) {
    Color color = UpperColor(chord);
    return new Color(0.5f * color.r, 0.5f * color.g, 0.5f * color.b);
  }

  // note range convenience functions
  private static bool IsLowerNoteRange(int pitch) {
    return pitch >= LowerNoteRange.Min && pitch <= LowerNoteRange.Max;
  }

  private static bool IsUpperNoteRange(int pitch) {
    return pitch >= UpperNoteRange.Min && pitch <= UpperNoteRange.Max;
  }

  // pitch generation
  private List<int> PitchesForChord(string chord) {
    // Generate the pitch list based on visible ranges
    List<int> pitches = (UseTabletLayout && isLowerNoteRangeEnabled)
      ? new List<int>(ChordService.PitchesForChordForRange(chord, 0, 1)) : new List<int>();

    if (isUpperNoteRangeEnabled) {
      pitches.AddRange(ChordService.PitchesForChordForRange(chord, 1,
        PianokeLevelController.FingerCountForRangeForLevel(1, PianokeLevelController.CurrentLevel)));
    }

    return pitches;
  }
}
