/*
 * Drives a scrolling, bar-by-bar view of the current song. Each song row becomes one bar item
 * showing its chords and lyrics, and two swipers sweep across the container in step with playback.
 * States installs four callbacks on the inherited scroller, which create, fill, animate each frame
 * and reset bar items, all reading the same captured row list, then asks the scroller for states
 * keyed by each row's start beat. Update moves and fades the swipers after the base update. Start
 * creates the swipers and subscribes to the lyrics setting, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Utility.Collections;

/// <summary>
/// Wraps one instantiated bar object and caches the first chord component and the first lyrics
/// component found among its children.
/// </summary>
public class ScrollingPlaybackBar : ScrollingPlaybackItem {
  // components
  public PlayerChords chords;
  public PlayerLyrics lyrics;

  // constructor
  public ScrollingPlaybackBar(GameObject gameObject) : base(gameObject) {
    chords = gameObject.GetComponentsInChildren<PlayerChords>().First();
    lyrics = gameObject.GetComponentsInChildren<PlayerLyrics>().First();
  }
}

public class BarPlayback : ScrollingPlayback<ScrollingPlaybackBar> {
  [SerializeField] private GameObject barPrefab;
  [SerializeField] private GameObject swiperPrefab;

  // diameter of the chord visualization in its normal, not transitioning state
  [SerializeField] private float chordSizeNormal;

  // diameter of the chord visualization while it is in the center of the screen
  [SerializeField] private float chordSizeEmphasized;

  // ripple visualization diameters at the same intervals of the chord
  [SerializeField] private float rippleSizeMin;
  [SerializeField] private float rippleSizeMax;

  /// <summary>
  /// Pairs a swiper's transform with its renderer so Update can move and fade it without looking
  /// components up each frame.
  /// </summary>
  private struct Swiper {
    public RectTransform transform;
    public CanvasRenderer canvas;
  }

  /// <summary>
  /// Update uses exactly two swipers, placing the second one container width to the right of the
  /// first.
  /// </summary>
  private Swiper[] swipers = new Swiper[2];

  // overridden update functions
  protected override void Start() {
    // Create the swipers off the top
    for (int i = 0; i < swipers.Length; ++i) {
        // Each swiper is parented to the container without keeping its world position, so its
        // anchored position is measured inside the container.
        swipers[i].transform = Object.Instantiate(swiperPrefab).GetComponent<RectTransform>();
        swipers[i].transform.gameObject.name = string.Format("Swiper {0}", i);
        swipers[i].transform.SetParent(container, false);
        swipers[i].canvas = swipers[i].transform.gameObject.GetComponent<CanvasRenderer>();
    }

    base.Start();

    PlayerProfile.AddObserver("lyrics_enabled", OnLyricsEnabledChanged);
  }

  /// <summary>
  /// Ignores the passed value and rereads the setting, then shows or hides the lyrics on each item
  /// the scroller currently holds.
  /// </summary>
  private void OnLyricsEnabledChanged(string key, int value) {
    foreach (ScrollingPlaybackBar item in scroller.Items) {
      item.lyrics.gameObject.SetActive(PlayerProfile.GetBool("lyrics_enabled", false));
    }
  }

  private void OnDestroy() {
    PlayerProfile.RemoveObserver("lyrics_enabled", OnLyricsEnabledChanged);
  }

  protected override void Update() {
    base.Update();

    float width = container.rect.width;

    float playbackPosition = AudioSession.PlaybackPosition;
    // Keeps only the fractional part, the progress through the current measure: 3.8 gives 0.8.
    float measurePosition = playbackPosition - Mathf.Floor(playbackPosition);

    // Set the swiper positions
    float normalizedPosition = measurePosition < 0.5f
      ? measurePosition : measurePosition - 1.0f;
    // normalizedPosition stays in [-0.5, 0.5): the first half of a measure maps as is, and the
    // second half is shifted down by one. So 0.8 becomes -0.2, which puts the first swiper at -0.2
    // times the width and the second at 0.8 times the width.
    swipers[0].transform.anchoredPosition = new Vector2(normalizedPosition * width, 35);
    swipers[1].transform.anchoredPosition = new Vector2((normalizedPosition + 1.0f) * width, 35);

    // Modulate the swiper alphas
    swipers[0].canvas.SetAlpha(normalizedPosition < 0 ? (1.0f + normalizedPosition / 0.25f) : 1.0f);
    // The second swiper's alpha mirrors the first, so the two sum to 1: at -0.2 they are 0.2 and
    // 0.8. In the first half of a measure only the first swiper shows.
    swipers[1].canvas.SetAlpha(normalizedPosition < 0 ? (0.0f - normalizedPosition / 0.25f) : 0.0f);
  }

  protected override IEnumerable<PlaybackAnimator.State> States(Song song) {
    if (song != null) {
      // All four callbacks capture this copy and index it by the scroller's item index, which is
      // also the row index.
      List<SongRow> rows = new List<SongRow>(song.songRows);

      scroller.CreateItem = () => {
        return new ScrollingPlaybackBar(Object.Instantiate(barPrefab));
      };

      scroller.ActivateItem = (index, item) => {
        item.gameObject.name = string.Format("Bar {0}", index);

        // Activate as many chord displays as this bar has
        for (int i = 0; i < item.chords.Chords.Count; ++i) {
          // An item has a fixed set of chord displays; any beyond this row's chord count are
          // hidden.
          item.chords.Chords[i].gameObject.SetActive(i < rows[index].chords.Count);
        }

        // Set the position for each chord display
        for (int i = 0; i < rows[index].chords.Count; ++i) {
          float position = rows[index].chords[i].start;
          float measurePosition = position - Mathf.Floor(position);
          // Only the fractional part of the chord start sets its x offset inside the bar: a start
          // of 2.25 in a container 400 wide lands at 100.
          float normalizedPosition = measurePosition * container.rect.width;

          // Position
          item.chords.Chords[i].GetComponent<RectTransform>().anchoredPosition =
            new Vector2(normalizedPosition, 0.0f);

          // Image (assigning the icon and coloring it)
          item.chords.Chords[i].chordImage.sprite = ChordMediaManager.ChordSymbolForChord(
            ChordService.ChordForCurrentChordLevel(rows[index].chords[i].id));
          item.chords.Chords[i].gameObject.name = string.Format("Chord {0}",
            ChordService.ChordForCurrentChordLevel(rows[index].chords[i].id));

          // Sizes for normal display
          item.chords.Chords[i].chordTransform.sizeDelta =
            new Vector2(chordSizeNormal, chordSizeNormal);
          // The ripple starts at its minimum size and fully transparent until UpdateItem animates
          // it.
          item.chords.Chords[i].rippleTransform.sizeDelta =
            new Vector2(rippleSizeMin, rippleSizeMin);
          item.chords.Chords[i].rippleImage.color = Color.clear;
        }

        item.lyrics.gameObject.SetActive(PlayerProfile.GetBool("lyrics_enabled", true));
        item.lyrics.Text = rows[index].lyricsString;
        item.lyrics.Progress = 0;
      };

      scroller.UpdateItem = (index, item, position) => {
        float measurePosition = position - Mathf.Floor(position);
        // Converts 0.75 seconds into a fraction of one measure's duration: with 4 beats at 120 BPM
        // a measure lasts 2 s, giving 0.375.
        float rippleLength = 0.75f / ((song.timeSignature.BeatsPerMeasure * 60.0f) / AudioSession.GetBPM());

        // The lyrics progress follows the same measure fraction, so it runs from 0 to 1 across
        // each measure.
        item.lyrics.Progress = measurePosition;

        for (int i = 0; i < rows[index].chords.Count; ++i) {
          float chordStart = rows[index].chords[i].start;
          float chordEnd = chordStart + rows[index].chords[i].length;

          // A chord is enlarged only while the position lies in the half-open span from its start
          // to its start plus its length.
          if (chordStart <= position && position < chordEnd) {
            item.chords.Chords[i].chordTransform.sizeDelta =
              new Vector2(chordSizeEmphasized, chordSizeEmphasized);
          } else {
            item.chords.Chords[i].chordTransform.sizeDelta =
              new Vector2(chordSizeNormal, chordSizeNormal);
          }

          // The ripple plays only during the first rippleLength after the chord starts, and only
          // while audio is not paused. For example, 0.15 past the start with a length of 0.375
          // gives a progress of 0.4: the ripple is 40 percent of the way to its maximum size at
          // alpha 0.6.
          if (chordStart <= position && position < (chordStart + rippleLength)
              && !AudioSession.IsPaused()) {
            float progress = (position - chordStart) / rippleLength;
            float size = Mathf.Lerp(rippleSizeMin, rippleSizeMax, progress);

            item.chords.Chords[i].rippleTransform.sizeDelta = new Vector2(size, size);
            item.chords.Chords[i].rippleImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - progress);

            // Checking activeSelf first avoids calling SetActive on every frame of the ripple.
            if (!item.chords.Chords[i].rippleTransform.gameObject.activeSelf) {
              item.chords.Chords[i].rippleTransform.gameObject.SetActive(true);
            }
          } else if (item.chords.Chords[i].rippleTransform.gameObject.activeSelf) {
            // Reached when the ripple window has passed or playback is paused while the ripple is
            // still shown. It resets the ripple once, so idle chords are not touched every frame.
            item.chords.Chords[i].rippleTransform.sizeDelta = new Vector2(rippleSizeMin, rippleSizeMin);
            item.chords.Chords[i].rippleImage.color = Color.clear;
            item.chords.Chords[i].rippleTransform.gameObject.SetActive(false);
          }
        }
      };

      // Restores normal chord sizes and hidden ripples, so the item carries no leftover emphasis
      // when it is activated again.
      scroller.DeactivateItem = (index, item) => {
        item.lyrics.Progress = 0;

        for (int i = 0; i < rows[index].chords.Count; ++i) {
          item.chords.Chords[i].chordTransform.sizeDelta =
            new Vector2(chordSizeNormal, chordSizeNormal);
          item.chords.Chords[i].rippleTransform.sizeDelta = new Vector2(rippleSizeMin, rippleSizeMin);
          item.chords.Chords[i].rippleImage.color = Color.clear;
          item.chords.Chords[i].rippleTransform.gameObject.SetActive(false);
        }
      };

      // One scroller item per row, each starting at that row's start beat.
      return scroller.States(rows.Count, (index) => rows[index].startBeat);
    }

    // Without a song, the scroller is asked for zero items and gets no start function.
    return scroller.States(0, null);
  }
}
