/*
 * Animates the switch from one RectTransform screen to another by sliding or crossfading, and
 * keeps a history so TransitionBackToPrevious can return with the reverse motion. Transition
 * records fromRect and the direction on the top layer of a static stack of navigation stacks and
 * enables the target. It then runs TransitionBegin, TransitionUpdate with a phase from 0 to 1 and
 * TransitionEnd, either over frames in a coroutine or all at once. The transitioning flag is
 * static, so while any instance animates, every other transition request is ignored.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Events;

public class AnimateScreenTransition : MonoBehaviour
{
    public static bool AndroidBackEnabled = true;

    public RectTransform fromRect;
    public RectTransform toRect;
    public TransitionDirection direction;

    public UnityEvent onAnimationFinished;
    public float duration = 0.5f;

    private RectTransform tempToRect;
    private TransitionDirection tempDirection;
    /// <summary>
    /// Shared by all instances; it is set in Transition and cleared only in TransitionEnd.
    /// </summary>
    private static bool transitioning;
    /// <summary>
    /// Set by TransitionBackToPrevious so the next Transition uses the popped target and the
    /// reversed direction instead of toRect and direction, and records no history.
    /// </summary>
    private bool backTransition;
    /// <summary>
    /// True while the transition in progress was started by this instance.
    /// </summary>
    private bool ownsTransition;
    private float startParamToRect;
    private float endParamFromRect;
    private Vector2 fromRectStartPos;

    /// <summary>
    /// One navigation layer: rects holds the screens left behind and transitions holds the
    /// direction used to leave each one; the two are pushed and popped in pairs.
    /// </summary>
    private struct NavigationStack
    {
        public Stack<RectTransform> rects;
        public Stack<TransitionDirection> transitions;
    }

    private static Stack<NavigationStack> navigationContext;

    /// <summary>
    /// Created on first use with one base layer for Peek to read; PushNavigationStack and
    /// PopNavigationStack calls must pair up so that base layer stays.
    /// </summary>
    private static Stack<NavigationStack> NavigationContext
    {
        get
        {
            if (navigationContext == null)
            {
                navigationContext = new Stack<NavigationStack>();
                navigationContext.Push(new NavigationStack() { rects = new Stack<RectTransform>(), transitions = new Stack<TransitionDirection>() });
            }

            return navigationContext;
        }
    }

    public void Transition()
    {
        if (!transitioning)
        {
            TooltipViewer.DismissTooltips();
            transitioning = true;
            ownsTransition = true;

            if (!backTransition)
            {
                tempToRect = toRect;
                tempDirection = direction;
                NavigationContext.Peek().rects.Push(fromRect);
                NavigationContext.Peek().transitions.Push(tempDirection);
            }

            // for CROSSFADE_ON type, set the alpha to 0 first and then enable the object.
            if (tempDirection == TransitionDirection.CROSSFADE_ON)
            {
                GameObject toObj = tempToRect.gameObject;
                if (toObj != null && toObj.GetComponent<CanvasGroup>() != null)
                {
                    var canvasGroup = toObj.GetComponent<CanvasGroup>();
                    canvasGroup.alpha = 0f;
                }
            }

            tempToRect.gameObject.SetActive(true);

            // A coroutine cannot run on an inactive GameObject, so in that case the transition
            // completes within this call.
            if (gameObject.activeInHierarchy)
                StartCoroutine(TransitionInner());
            else
                TransitionImmediate();

            // Cleared after starting so the next call is treated as a forward transition again.
            backTransition = false;
        }
    }

    private void OnDisable()
    {
        // Disabling stops the coroutine, so the animation is finished here; otherwise the static
        // flag would stay set and block all later transitions.
        if (ownsTransition)
            SnapAnimationToEnd();
    }

    public static bool IsTransitioning()
    {
        return transitioning;
    }

    public void TransitionTo(RectTransform target)
    {
        if (transitioning)
            return;

        toRect = target;
        Transition();
    }

    public static void ResetNavigationStack()
    {
        // Clears only the top layer's history; lower layers that were pushed earlier are kept.
        NavigationContext.Peek().transitions.Clear();
        NavigationContext.Peek().rects.Clear();
    }

    public void SnapAnimationToEnd()
    {
        if (transitioning)
        {
            TransitionUpdate(1f);
            TransitionEnd();
        }
    }

    public void PushNavigationStack()
    {
        NavigationContext.Push(new NavigationStack() { rects = new Stack<RectTransform>(), transitions = new Stack<TransitionDirection>() });
    }

    public void PopNavigationStack()
    {
        NavigationContext.Pop();
    }

    public void TransitionBackToPrevious()
    {
        if (transitioning)
            return;

        // With no screen to return to, any leftover directions are discarded so the two stacks
        // keep the same length.
        if (NavigationContext.Peek().rects.Count <= 0)
        {
            if (NavigationContext.Peek().transitions.Count > 0)
            {
                NavigationContext.Peek().transitions.Clear();
            }

            return;
        }

        RectTransform rect = NavigationContext.Peek().rects.Pop();
        TransitionDirection dir = NavigationContext.Peek().transitions.Pop();

        Debug.Log("Transition back to " + rect.gameObject.name);

        // The return uses the opposite motion: a screen entered FROM_LEFT is left FROM_RIGHT, and
        // CROSSFADE_ON becomes CROSSFADE_OFF, which fades out fromRect.
        switch (dir)
        {
            case TransitionDirection.CROSSFADE_ON:
                tempDirection = TransitionDirection.CROSSFADE_OFF;
                break;
            case TransitionDirection.FROM_LEFT:
                tempDirection = TransitionDirection.FROM_RIGHT;
                break;
            case TransitionDirection.FROM_RIGHT:
                tempDirection = TransitionDirection.FROM_LEFT;
                break;
            case TransitionDirection.FROM_UP:
                tempDirection = TransitionDirection.FROM_DOWN;
                break;
            case TransitionDirection.FROM_DOWN:
                tempDirection = TransitionDirection.FROM_UP;
                break;
        }

        tempToRect = rect;

        backTransition = true;

        Transition();
    }

    /// <summary>
    /// Places the target at its start offset and saves fromRect's position. For FROM_LEFT with both
    /// screens 1080 wide, the target starts at x = -1080 and fromRect ends at x = 1080; crossfades
    /// move nothing.
    /// </summary>
    private void TransitionBegin()
    {
        startParamToRect = 0f;
        endParamFromRect = 0f;
        fromRectStartPos = fromRect.anchoredPosition;

        switch (tempDirection)
        {
            case TransitionDirection.FROM_LEFT:

                startParamToRect = -tempToRect.rect.width;
                endParamFromRect = fromRect.rect.width;
                tempToRect.anchoredPosition = new Vector2(startParamToRect, tempToRect.anchoredPosition.y);
                break;

            case TransitionDirection.FROM_RIGHT:

                startParamToRect = tempToRect.rect.width;
                endParamFromRect = -fromRect.rect.width;
                tempToRect.anchoredPosition = new Vector2(startParamToRect, tempToRect.anchoredPosition.y);
                break;

            case TransitionDirection.FROM_UP:

                startParamToRect = tempToRect.rect.height;
                endParamFromRect = -fromRect.rect.height;
                tempToRect.anchoredPosition = new Vector2(tempToRect.anchoredPosition.x, startParamToRect);
                break;

            case TransitionDirection.FROM_DOWN:

                startParamToRect = -tempToRect.rect.height;
                endParamFromRect = fromRect.rect.height;
                tempToRect.anchoredPosition = new Vector2(tempToRect.anchoredPosition.x, startParamToRect);
                break;
        }
    }

    /// <summary>
    /// Positions both screens for a phase from 0 to 1 using SmoothStep easing, and fromRect is
    /// offset from 0 rather than from its saved position. In CROSSFADE_ON, phase 0.5 gives the
    /// target alpha 0.5 and scale 0.75; CROSSFADE_OFF shrinks fromRect from scale 1 to 0.5 while it
    /// fades out.
    /// </summary>
    private void TransitionUpdate(float phase)
    {
        switch (tempDirection)
        {
            case TransitionDirection.FROM_LEFT:
            case TransitionDirection.FROM_RIGHT:

                tempToRect.anchoredPosition = new Vector2(Mathf.SmoothStep(startParamToRect, 0f, phase), tempToRect.anchoredPosition.y);
                fromRect.anchoredPosition = new Vector2(Mathf.SmoothStep(0f, endParamFromRect, phase), fromRect.anchoredPosition.y);
                break;

            case TransitionDirection.FROM_DOWN:
            case TransitionDirection.FROM_UP:

                tempToRect.anchoredPosition = new Vector2(tempToRect.anchoredPosition.x, Mathf.SmoothStep(startParamToRect, 0f, phase));
                fromRect.anchoredPosition = new Vector2(fromRect.anchoredPosition.x, Mathf.SmoothStep(0f, endParamFromRect, phase));
                break;

            case TransitionDirection.CROSSFADE_ON:
            {
                GameObject toObj = tempToRect.gameObject;
                if (toObj != null && toObj.GetComponent<CanvasGroup>() != null)
                {
                    var canvasGroup = toObj.GetComponent<CanvasGroup>();
                    canvasGroup.alpha = phase;
                }

                tempToRect.localScale = new Vector3(0.5f + phase * 0.5f, 0.5f + phase * 0.5f, 1f);

                break;
            }

            case TransitionDirection.CROSSFADE_OFF:
            {
                GameObject fromObj = fromRect.gameObject;
                if (fromObj != null && fromObj.GetComponent<CanvasGroup>() != null)
                {
                    var canvasGroup = fromObj.GetComponent<CanvasGroup>();
                    canvasGroup.alpha = 1 - phase;
                }

                fromRect.localScale = new Vector3(1f - phase * 0.5f, 1f - phase * 0.5f, 1f);

                break;
            }
        }
    }

    private void TransitionEnd()
    {
        // fromRect's position is restored before it is hidden, and the flag is cleared before
        // onAnimationFinished is invoked so listeners can start a new transition.
        ownsTransition = false;
        fromRect.anchoredPosition = fromRectStartPos;
        fromRect.gameObject.SetActive(false);
        transitioning = false;
        onAnimationFinished.Invoke();
    }

    private IEnumerator TransitionInner()
    {
        TransitionBegin();

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;

            // Clamping makes the last update land exactly on phase 1: with duration 0.5 and
            // 0.2-second frames, the phases go 0.4, 0.8, 1.
            if (elapsed > duration)
                elapsed = duration;

            TransitionUpdate(elapsed / duration);
            yield return null;
        }

        TransitionEnd();
    }

    private void TransitionImmediate()
    {
        TransitionBegin();
        TransitionUpdate(1f);
        TransitionEnd();
    }
}
