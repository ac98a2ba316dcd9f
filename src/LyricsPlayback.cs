/*
 * Drives the scrolling lyric rows for a song, plus two swiper graphics that slide horizontally
 * once per unit of playback position. States turns each song row into a lyrics item through the
 * scroller's callbacks, keyed by row index, with the row's startBeat as the time that row reaches
 * the current line. Update runs the base animation first and then sets the swipers' height to
 * scroller.currentLocation, so they sit on the current line. A change to the lyrics_enabled
 * preference shows or hides the lyric text in every live item.
 */
using UnityEngine;
using UnityEngine.UI;

public class LyricsPlayback : ScrollingPlayback<ScrollingPlaybackLyrics>
{

  [SerializeField]
  GameObject lyricsPrefab;

  [SerializeField]
  GameObject swiperPrefab;

  private struct Swiper
  {
    public RectTransform transform;
    public CanvasRenderer canvas;
  }

  /// <summary>
  /// Two swipers that Update places one container width apart, with alphas that cross-fade between
  /// them.
  /// </summary>
  private Swiper[] swipers = new Swiper[2];

  protected override void Start()
  {
    for(int ix = 0; ix < swipers.Length; ++ix)
    {
      swipers[ix].transform = Instantiate(swiperPrefab).GetComponent<RectTransform>();
      swipers[ix].transform.gameObject.name = string.Format("Swiper {0}", ix);
      swipers[ix].transform.SetParent(container, false);
      swipers[ix].canvas = swipers[ix].transform.gameObject.GetComponent<CanvasRenderer>();
    }

    base.Start();

    PlayerProfile.AddObserver("lyrics_enabled", OnLyricsEnabledChanged);
  }

  private void OnLyricsEnabledChanged(string key, int value)
  {
    // Re-reads the stored preference instead of using the value argument.
    foreach(ScrollingPlaybackLyrics lyrics in scroller.Items)
    {
      lyrics.lyrics.gameObject.SetActive(PlayerProfile.GetBool("lyrics_enabled", false));
    }
  }

  private void OnDestroy()
  {
    PlayerProfile.RemoveObserver("lyrics_enabled", OnLyricsEnabledChanged);
  }

  protected override void Update()
  {
    base.Update();

    float containerWidth = container.rect.width;
    float songPosition = AudioSession.PlaybackPosition;
    float progress = songPosition - Mathf.Floor(songPosition);
    // Maps the fractional part into [-0.5, 0.5): position 3.75 gives progress 0.75 and then -0.25,
    // so swiper 0 sits a quarter width left and swiper 1 three quarters right.
    float position = progress < 0.5f ? progress : progress - 1.0f;

    swipers[0].transform.anchoredPosition = new Vector2(position * containerWidth, 0.0f);
    swipers[1].transform.anchoredPosition = new Vector2((position + 1.0f) * containerWidth, 0.0f);

    swipers[0].transform.localPosition = new Vector2(
      swipers[0].transform.localPosition.x,
      scroller.currentLocation
    );

    swipers[1].transform.localPosition = new Vector2(
      swipers[1].transform.localPosition.x,
      scroller.currentLocation
    );

    // Cross-fade: at position -0.125, swiper 0 gets 1 - 0.5 = 0.5 and swiper 1 gets 0.5; at any
    // position of zero or more, swiper 0 is opaque and swiper 1 is hidden.
    swipers[0].canvas.SetAlpha(position < 0.0f ? 1.0f + position / 0.25f : 1.0f);
    swipers[1].canvas.SetAlpha(position < 0.0f ? 0.0f - position / 0.25f : 0.0f);
  }

  protected override System.Collections.Generic.IEnumerable<PlaybackAnimator.State> States(Song song)
  {
    if (song == null)
    {
      // With a count of zero the scroller never calls the position delegate, so passing null is
      // accepted here.
      return scroller.States(0, null);
    }
    // Copied so the closures below index a fixed list.
    System.Collections.Generic.List<SongRow> rows = new System.Collections.Generic.List<SongRow>(song.songRows);
    scroller.CreateItem = () =>
    {
      return new ScrollingPlaybackLyrics(Instantiate(lyricsPrefab));
    };

    scroller.ActivateItem = (index, item) =>
    {
      item.gameObject.name = string.Format("Lyrics {0}", index);
      item.lyrics.gameObject.SetActive(PlayerProfile.GetBool("lyrics_enabled", true));
      item.lyrics.Text = rows[index].lyricsString;
      item.lyrics.Progress = 0.0f;
    };

    scroller.UpdateItem = (index, item, position) =>
    {
      // Fill progress is the fractional part of the playback position, so a row's text fills once
      // per unit; for example, 5.3 gives 0.3.
      float progress = position - Mathf.Floor(position);
      item.lyrics.Progress = progress;
    };

    scroller.DeactivateItem = (index, item) =>
    {
      item.lyrics.Progress = 0.0f;
    };

    return scroller.States(rows.Count, index =>
    {
      return rows[index].startBeat;
    });
  }
}
