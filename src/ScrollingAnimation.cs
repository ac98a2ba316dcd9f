/*
 * Builds the timeline states that scroll pooled rows through four vertical stops: spawn, next,
 * current and despawn. Each row index has one pooled item, created through CreateItem and passed
 * to ActivateItem, DeactivateItem and UpdateItem. States yields three states per round: the end of
 * a transition, a hold, and the start of the next transition. Each move therefore runs from 0.125
 * before a row's start position to 0.125 after it, split across two states. Exit hooks return rows
 * to the pool once they have left the view, or whenever no song is playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps a row's GameObject with its RectTransform and CanvasGroup; the CanvasGroup may be absent,
/// and every alpha change checks for it first.
/// </summary>
public class ScrollingPlaybackItem
{
  public GameObject gameObject;

  public RectTransform transform;

  public CanvasGroup canvasGroup;

  public ScrollingPlaybackItem(GameObject gameObject)
  {
    this.gameObject = gameObject;
    this.transform = gameObject.GetComponent<RectTransform>();
    this.canvasGroup = gameObject.GetComponent<CanvasGroup>();
  }
}

public class ScrollingPlaybackAnimation<T> where T : ScrollingPlaybackItem
{
  private const float TransitionDuration = 0.25f;
  private const float TransitionOffset = 0.125f;

  public RectTransform container;

  /// <summary>
  /// Local y coordinates of the four stops, copied in by the owner; the alpha at these stops is 0,
  /// 0.5, 1 and 0 in turn.
  /// </summary>
  public float spawnLocation;

  public float nextLocation;

  public float currentLocation;

  public float despawnLocation;

  bool isPlaying = false;

  public delegate T ItemFactory();
  public ItemFactory CreateItem = null;

  public delegate void ItemAction(int index, T item);
  public ItemAction ActivateItem = null;
  public ItemAction DeactivateItem = null;

  public delegate void ItemUpdate(int index, T item, float position);
  public ItemUpdate UpdateItem = null;

  private Pool<int, T> pool;

  public ScrollingPlaybackAnimation()
  {
    // CreateItem must be set before the pool first needs an item, and each new item is parented
    // under container. The other lambdas show or hide the object before forwarding to ActivateItem
    // or DeactivateItem, and the last one destroys it.
    pool = new Pool<int, T>(4, index =>
    {
      T item = CreateItem();
      item.transform.SetParent(container, false);
      return item;
    }, (index, item) =>
    {
      item.transform.gameObject.SetActive(true);
      if (ActivateItem != null)
        ActivateItem(index, item);
    }, (index, item) =>
    {
      item.transform.gameObject.SetActive(false);
      if (DeactivateItem != null)
        DeactivateItem(index, item);
    }, item =>
    {
      UnityEngine.Object.DestroyImmediate(item.transform.gameObject);
    });
  }

  public IEnumerable<T> Items
  {
    get
    {
      return pool.Items;
    }
  }

  public void OnSongStart()
  {
    isPlaying = true;
  }

  public void OnSongStop()
  {
    isPlaying = false;
  }

  public void Reset()
  {
    pool.Clear();
    pool.Flush();
  }

  public delegate float StartPositionForIndex(int index);
  public IEnumerable<PlaybackAnimator.State> States(int count, StartPositionForIndex IndexToPosition)
  {
    // Runs count + 1 rounds; round i holds row i-1 at the current stop, with row i behind it at
    // the next stop.
    for (int i = 0; i < count + 1; ++i)
    {
      // A copy of the loop variable, so each round's closures keep their own index instead of
      // sharing i.
      int index = i;

      // Round 0 starts at -1, and the last round ends half a unit after the last row starts. For
      // rows at 4 and 8, the rounds span [-1, 4), [4, 8) and [8, 8.5).
      float previousBegin = index > 0 ? IndexToPosition(index - 1) : -1.0f;
      float previousEnd = index < count ? IndexToPosition(index) : previousBegin + 0.5f;
      float transitionEnd = previousEnd + TransitionOffset;
      // The transition is centred on previousEnd: with previousEnd at 8 it begins at 7.875, and
      // this round's third state covers [7.875, 8).
      float transitionBegin = transitionEnd - TransitionDuration;

      yield return new PlaybackAnimator.State(previousBegin, previousBegin + TransitionOffset,
        null,
        position =>
        {
          // Continues the move begun in the previous round's third state, running progress from
          // 0.5 at previousBegin to 1.0 at previousBegin + 0.125. With previousBegin 8, position
          // 8.0625 gives (0.0625 + 0.125) / 0.25 = 0.75.
          float progress = (position - previousBegin + TransitionDuration - TransitionOffset) / TransitionDuration;

          if (index > 1)
          {
            T previous = pool.Get(index - 2);
            previous.transform.localPosition = new Vector2(
              previous.transform.localPosition.x,
              Mathf.Lerp(currentLocation, despawnLocation, progress)
            );

            if (previous.canvasGroup != null)
              previous.canvasGroup.alpha = 1.0f - progress;
          }

          if (index > 0 && index - 1 < count)
          {
            T current = pool.Get(index - 1);
            current.transform.localPosition = new Vector2(
              current.transform.localPosition.x,
              Mathf.Lerp(nextLocation, currentLocation, progress)
            );

            if (current.canvasGroup != null)
              current.canvasGroup.alpha = 0.5f + 0.5f * progress;

            if (index > 0 && UpdateItem != null)
              UpdateItem(index - 1, current, position);
          }

          if (index < count)
          {
            T next = pool.Get(index);
            next.transform.localPosition = new Vector2(
              next.transform.localPosition.x,
              Mathf.Lerp(spawnLocation, nextLocation, progress)
            );

            if (next.canvasGroup != null)
              next.canvasGroup.alpha = 0.5f * progress;
          }
        },
        () =>
        {
          // Row index-2 has reached despawn and is no longer shown.
          if (index > 1 && pool.Contains(index - 2))
          {
            pool.Remove(index - 2);
          }
          // With no song playing, every row this state used goes back to the pool, so the next
          // state entered fetches them again.
          if (!isPlaying)
          {
            if (index > 0 && index - 1 < count)
              pool.Remove(index - 1);

            if (index < count)
              pool.Remove(index);
          }
        });

      // Hold state: Enter snaps both visible rows to their stops, and Update only forwards the
      // position to the current row.
      yield return new PlaybackAnimator.State(previousBegin + TransitionOffset, transitionBegin,
        () =>
        {
          if (index < count)
          {
            T next = pool.Get(index);
            next.transform.localPosition = new Vector2(
              next.transform.localPosition.x,
              nextLocation
            );

            if (next.canvasGroup != null)
              next.canvasGroup.alpha = 0.5f;
          }

          if (index > 0)
          {
            T current = pool.Get(index - 1);
            current.transform.localPosition = new Vector2(
              current.transform.localPosition.x,
              currentLocation
            );

            if (current.canvasGroup != null)
              current.canvasGroup.alpha = 1.0f;
          }
        },
        position =>
        {
          if (index > 0 && UpdateItem != null)
            UpdateItem(index - 1, pool.Get(index - 1), position);
        },
        () =>
        {
          if (!isPlaying)
          {
            if (index < count)
              pool.Remove(index);

            if (index > 0)
              pool.Remove(index - 1);
          }
        });

      yield return new PlaybackAnimator.State(transitionBegin, previousEnd,
        null, position =>
        {
          // Runs from 0 at transitionBegin to 0.5 at previousEnd; the next round's first state
          // carries it on to 1.
          float progress = (position - transitionBegin) / TransitionDuration;

          if (index > 0)
          {
            T current = pool.Get(index - 1);
            current.transform.localPosition = new Vector2(
              current.transform.localPosition.x,
              Mathf.Lerp(currentLocation, despawnLocation, progress)
            );

            if (current.canvasGroup != null)
              current.canvasGroup.alpha = 1.0f - progress;

            if (index > 0 && UpdateItem != null)
              UpdateItem(index - 1, current, position);
          }

          if (index < count)
          {
            T next = pool.Get(index);
            next.transform.localPosition = new Vector2(
              next.transform.localPosition.x,
              Mathf.Lerp(nextLocation, currentLocation, progress)
            );

            if (next.canvasGroup != null)
              next.canvasGroup.alpha = 0.5f + 0.5f * progress;
          }

          if (index + 1 < count)
          {
            T followingNext = pool.Get(index + 1);
            followingNext.transform.localPosition = new Vector2(
              followingNext.transform.localPosition.x,
              Mathf.Lerp(spawnLocation, nextLocation, progress)
            );

            if (followingNext.canvasGroup != null)
              followingNext.canvasGroup.alpha = 0.5f * progress;
          }
        },
        () =>
        {
          if (!isPlaying)
          {
            if (index > 0 && pool.Contains(index - 1))
              pool.Remove(index - 1);

            if (index < count)
              pool.Remove(index);

            if (index + 1 < count)
              pool.Remove(index + 1);
          }
        });
    }
  }
}
