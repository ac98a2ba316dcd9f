/*
 * Scrolls one item per chord across the whole song, each item showing that chord's symbol at the
 * current chord level and starting at the chord's own start position. The scroller callbacks
 * capture the chord list built for the song.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScrollingPlaybackChord : ScrollingPlaybackItem {
  // components
  public PlayerChord chord;

  // constructor
  public ScrollingPlaybackChord(GameObject gameObject) : base(gameObject) {
    chord = gameObject.GetComponent<PlayerChord>();
  }
}

public class ChordPlayback : ScrollingPlayback<ScrollingPlaybackChord> {
  [SerializeField] private GameObject chordPrefab;

  // overridden for player-specific behavior
  protected override IEnumerable<PlaybackAnimator.State> States(Song song) {
    if (song == null) {
      return scroller.States(0, null);
    }
    // Flattens the song into a single chord list; the scroller item index is the chord index.
    List<Chord> chords = new List<Chord>(song.Chords());

    scroller.CreateItem = () => {
      return new ScrollingPlaybackChord(Object.Instantiate(chordPrefab));
    };

    // Only the name and symbol are set here, because the chord items need no per-frame update.
    scroller.ActivateItem = (index, item) => {
      item.gameObject.name = string.Format("Chord {0} index {1}",
        ChordService.ChordForCurrentChordLevel(chords[index].id), index);
      item.chord.chordImage.sprite = ChordMediaManager.ChordSymbolForChord(
        ChordService.ChordForCurrentChordLevel(chords[index].id));
    };

    return scroller.States(chords.Count, (index) => chords[index].start);
  }
}
