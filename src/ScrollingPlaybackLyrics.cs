/*
 * Wraps a lyrics-only scrolling item, caching the first lyrics component among its children.
 */
using UnityEngine;
using Utility.Collections;

public class ScrollingPlaybackLyrics : ScrollingPlaybackItem {
  // components
  public PlayerLyrics lyrics;

  // constructor
  public ScrollingPlaybackLyrics(GameObject gameObject) : base(gameObject) {
    lyrics = gameObject.GetComponentsInChildren<PlayerLyrics>().First();
  }
}
