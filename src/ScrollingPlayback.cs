/*
 * Base class for playback views that scroll items along four marker transforms, handing a timeline
 * to the PlaybackAnimator on the same object. Start copies the markers' y positions into the
 * scroller, connects the scroller to song start and stop, and builds states for any song set
 * before Start ran. Setting Song, calling Clear, or a transpose each rebuild the timeline from the
 * subclass's States.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PlaybackAnimator))]
public abstract class ScrollingPlayback<T> : PlaybackBehaviour where T : ScrollingPlaybackItem
{
  [SerializeField]
  protected RectTransform container;

  [SerializeField]
  private RectTransform spawnLocation;

  [SerializeField]
  private RectTransform nextLocation;

  [SerializeField]
  private RectTransform currentLocation;

  [SerializeField]
  private RectTransform despawnLocation;

  protected PlaybackAnimator animator;

  private Song currentSong;
  public Song Song
  {
    get
    {
      return currentSong;
    }
    set
    {
      currentSong = value;
      OnSongChanged(currentSong);
    }
  }

  protected abstract IEnumerable<PlaybackAnimator.State> States(Song song);

  protected ScrollingPlaybackAnimation<T> scroller = new ScrollingPlaybackAnimation<T>();

  public void Clear()
  {
    Song = null;
  }

  protected override void Start()
  {
    base.Start();
    
    animator = GetComponent<PlaybackAnimator>();

    scroller.container = container;
    scroller.spawnLocation = spawnLocation.localPosition.y;
    scroller.nextLocation = nextLocation.localPosition.y;
    scroller.currentLocation = currentLocation.localPosition.y;
    scroller.despawnLocation = despawnLocation.localPosition.y;

    AudioSession.OnSongStart.AddListener(scroller.OnSongStart);
    AudioSession.OnSongStop.AddListener(scroller.OnSongStop);

    if (currentSong != null)
      OnSongChanged(currentSong);
  }

  protected void OnSongChanged(Song song)
  {
    // animator is only looked up in Start, so a song set before then is handled at that point.
    if(animator != null)
      UpdateStates(song);
  }

  protected override void OnSongTranspose(TransposeType transpose)
  {
    if (animator != null)
      UpdateStates(currentSong);
  }

  private void UpdateStates(Song song)
  {
    // Closing the current state first lets its Exit hook return items to the pool before the pool
    // is reset.
    animator.CurrentState = null;

    scroller.Reset();

    animator.SetStates(States(song));
  }
}
