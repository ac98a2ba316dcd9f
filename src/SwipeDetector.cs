/*
 * Turns the first touch on screen into tap, one-shot swipe and continuous swipe events for a UI
 * area. Each frame Update passes touch zero to HandleTouch. On Began it decides whether the touch
 * belongs to the area. On Moved it adds up finger travel as a fraction of screen size and compares
 * that against the thresholds. On Ended or Canceled it fires a tap if nothing else fired, then
 * clears all per-touch state, so the private fields below only hold meaning between one Began and
 * the next Ended or Canceled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class SwipeDetector : MonoBehaviour
{
    /// <summary>
    /// Screen rectangle a touch must begin inside before any event can fire for that touch.
    /// </summary>
    public RectTransform swipeArea;
    /// <summary>
    /// Axis that continuous events are locked to for the current touch; NONE lets the next
    /// continuous event pick one.
    /// </summary>
    private enum SwipeAxis { NONE, VERTICAL, HORIZONTAL }; 
    private SwipeAxis swipeAxis;      // Swipe State
    private Vector2 lastFingerPos;

    /// <summary>
    /// Travel in pixels since the touch began or since the last event fired; every fired event sets
    /// it back to zero.
    /// </summary>
    private Vector2 fingerMovedBy;
    private float slideMagnitudeX;    // Should be normalized
    private float slideMagnitudeY;    // Should be normalized
    private Vector2 cacheVector2;     // Used for non-garbage positions
    private bool triggered;           // Used for delaying swipe detect events until the finger is up.
    private bool touchBeganInsideArea;  // touches always get received, so we need to track whether the touch started inside the area

    /// <summary>
    /// Set by any one-shot or continuous event during the current touch, and it stops the tap from
    /// firing on release.
    /// </summary>
    private bool detectedSwipe;           // if a swipe is detected

    /// <summary>
    /// Thresholds are fractions of Screen.width for X and Screen.height for Y, so 0.2 on a
    /// 1080-pixel-wide screen is 216 pixels of travel.
    /// </summary>
    [Tooltip("Normalized value. 1.0 is a swipe across screen")]
    public float swipeMagnitudeXForAction = 0.2f;
    [Tooltip("Normalized value. 1.0 is a swipe across screen")]
    public float swipeMagnitudeYForAction = 0.2f;
    [Tooltip("Normalized value. 1.0 is a swipe across screen")]
    public float swipeMagnitudeXContinuousForAction = 0.05f;
    [Tooltip("Normalized value. 1.0 is a swipe across screen")]
    public float swipeMagnitudeYContinuousForAction = 0.05f;
    /// <summary>
    /// When false, the axis lock is cleared on every move, so continuous events may switch between
    /// vertical and horizontal within one touch.
    /// </summary>
    public bool lockDirectionsForDurationOfTouch = true;

    /// <summary>
    /// Each direction is tested only when it has subscribers, so an unsubscribed direction never
    /// stops a later direction from firing.
    /// </summary>
    public event Action swipeUpAction;
    public event Action swipeDownAction;
    public event Action swipeLeftAction;
    public event Action swipeRightAction;

    /// <summary>
    /// Continuous handlers receive the signed normalized travel since the previous event, negative
    /// for down and left.
    /// </summary>
    public event Action<float> swipeUpContinuousAction;
    public event Action<float> swipeDownContinuousAction;
    public event Action<float> swipeLeftContinuousAction;
    public event Action<float> swipeRightContinuousAction;

    /// <summary>
    /// Raised on release only when the touch began unblocked inside the area and no one-shot or
    /// continuous event fired.
    /// </summary>
    public event Action tapAction;

    // Use this for initialization
	void Start ()
    {
    }
	
	// Update is called once per frame
	void Update ()
    {
        // If a touch occurs, handle it.
        if(Input.touchCount > 0)
        {
            // Only the first touch is read; any other fingers are ignored.
            Touch touch = Input.touches[0];
            HandleTouch(touch.fingerId, touch.position, touch.phase);
        }

    }

    // Main Handler method for touches
    void HandleTouch(int fingerId, Vector2 screenPos, TouchPhase touchPhase)
    {
        // Perform action for each different phase
        switch (touchPhase)
        {
            // A new touch clears the travel left over from the previous one before the area test.
            case TouchPhase.Began:
                lastFingerPos = screenPos;
                fingerMovedBy = Vector2.zero;
                slideMagnitudeX = 0f;
                slideMagnitudeY = 0f;

                // now check how many UI elements we hit
                if(RectTransformUtility.RectangleContainsScreenPoint(swipeArea, lastFingerPos))
                {
                    // first, raycast
                    PointerEventData pointer = new PointerEventData(EventSystem.current);
                    pointer.position = screenPos;
                    List<RaycastResult> raycastResults = new List<RaycastResult>();

                    // Collects every UI element under the point so the code can tell whether
                    // something is drawn in front of this object.
                    EventSystem.current.RaycastAll(pointer, raycastResults);

                    bool doesThisObjectBlock = false;

                    // set the depth of the swipe area first
                    int swipeAreaDepth = 0;
                    // swipeAreaDepth stays 0 if this object was not hit, so then any other hit
                    // with a positive depth counts as blocking.
                    if(raycastResults.Count > 0)
                    {
                        for(int i = 0; i < raycastResults.Count; i++)
                        {
                            if(raycastResults[i].gameObject == this.gameObject)
                                swipeAreaDepth = raycastResults[i].depth;
                        }

                        // Any hit on another object with a greater depth, meaning it is drawn in
                        // front, blocks the touch; hits at equal or lower depth do not.
                        for(int i = 0; i < raycastResults.Count; i++)
                        {
                            // if this item is forward of the swipearea
                            if(raycastResults[i].depth > swipeAreaDepth)
                            {
                                if(raycastResults[i].gameObject != this.gameObject)
                                {
                                    doesThisObjectBlock = true;
                                    break;
                                }
                            }
                        }

                    }

                    // With no blocking hit, including an empty raycast, the touch is claimed; an
                    // outside or blocked touch leaves the flag false, so Moved and Ended ignore
                    // it.
                    if(!doesThisObjectBlock)
                        touchBeganInsideArea = true;
                }

                break;
            case TouchPhase.Moved:

                // dont allow more than one tigger per hold.
                if(!triggered && touchBeganInsideArea)
                {
                    // Get the new delta
                    fingerMovedBy += screenPos - lastFingerPos;
                    lastFingerPos = screenPos;

                    // Calculate Magnitude
                    slideMagnitudeX = fingerMovedBy.x / Screen.width;
                    slideMagnitudeY = fingerMovedBy.y / Screen.height;

                    if(!lockDirectionsForDurationOfTouch)
                        swipeAxis = SwipeAxis.NONE;

                    // We want to test for directions that have events created for them.
                    if(swipeUpAction != null && slideMagnitudeY >= swipeMagnitudeYForAction)
                    {
                        // Checks run in the order up, down, left, right, so a diagonal past both
                        // thresholds fires only the vertical event. Setting triggered stops all
                        // further Moved handling until the finger lifts.
                        swipeUpAction();
                        triggered = true;
                        detectedSwipe = true;
                        fingerMovedBy = Vector2.zero;
                    }
                    else if(swipeDownAction != null && slideMagnitudeY <= -swipeMagnitudeYForAction)
                    {
                        swipeDownAction();
                        triggered = true;
                        detectedSwipe = true;
                        fingerMovedBy = Vector2.zero;
                    }
                    else if(swipeLeftAction != null && slideMagnitudeX <= -swipeMagnitudeXForAction)
                    {
                        swipeLeftAction();
                        triggered = true;
                        detectedSwipe = true;
                        fingerMovedBy = Vector2.zero;
                    }
                    else if(swipeRightAction != null && slideMagnitudeX >= swipeMagnitudeXForAction)
                    {
                        swipeRightAction();
                        triggered = true;
                        detectedSwipe = true;
                        fingerMovedBy = Vector2.zero;
                    }
                    else
                    {
                        // Reached only when no one-shot event fired on this move. Each continuous
                        // event resets fingerMovedBy, so both the next continuous event and any
                        // one-shot event must build their travel up again from zero.
                        if(swipeUpContinuousAction != null && slideMagnitudeY >= swipeMagnitudeYContinuousForAction
                            && (swipeAxis == SwipeAxis.NONE || swipeAxis == SwipeAxis.VERTICAL))
                        {
                            swipeUpContinuousAction(slideMagnitudeY);
                            // The first continuous event locks the touch to its axis. Later moves
                            // along the other axis are then ignored until release, unless the lock
                            // is cleared on each move.
                            swipeAxis = SwipeAxis.VERTICAL;
                            detectedSwipe = true;
                            fingerMovedBy = Vector2.zero;
                        }
                        else if(swipeDownContinuousAction != null && slideMagnitudeY <= -swipeMagnitudeYContinuousForAction
                            && (swipeAxis == SwipeAxis.NONE || swipeAxis == SwipeAxis.VERTICAL))
                        {
                            swipeDownContinuousAction(slideMagnitudeY);
                            swipeAxis = SwipeAxis.VERTICAL;
                            detectedSwipe = true;
                            fingerMovedBy = Vector2.zero;
                        }
                        else if(swipeLeftContinuousAction != null && slideMagnitudeX <= -swipeMagnitudeXContinuousForAction
                            && (swipeAxis == SwipeAxis.NONE || swipeAxis == SwipeAxis.HORIZONTAL))
                        {
                            swipeLeftContinuousAction(slideMagnitudeX);
                            swipeAxis = SwipeAxis.HORIZONTAL;
                            detectedSwipe = true;
                            fingerMovedBy = Vector2.zero;
                        }
                        else if(swipeRightContinuousAction != null && slideMagnitudeX >= swipeMagnitudeXContinuousForAction
                            && (swipeAxis == SwipeAxis.NONE || swipeAxis == SwipeAxis.HORIZONTAL))
                        {
                            swipeRightContinuousAction(slideMagnitudeX);
                            swipeAxis = SwipeAxis.HORIZONTAL;
                            detectedSwipe = true;
                            fingerMovedBy = Vector2.zero;
                        }
                    }

                }

                break;
            case TouchPhase.Canceled:
            case TouchPhase.Ended:

                // Canceled touches clear state like Ended but never count as a tap.
                if(touchPhase == TouchPhase.Ended && !triggered && !detectedSwipe && touchBeganInsideArea)
                {
                    if(tapAction != null)
                        tapAction();
                }

                // revert
                swipeAxis = SwipeAxis.NONE;
                touchBeganInsideArea = false;
                triggered = false;
                detectedSwipe = false;
                lastFingerPos = Vector2.zero;
                fingerMovedBy = Vector2.zero;
                slideMagnitudeX = 0;
                slideMagnitudeY = 0;
                break;


        }
    }
}
