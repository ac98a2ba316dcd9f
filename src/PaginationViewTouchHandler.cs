/*
 * Turns pointer events into tap, drag, end-drag and fast-swipe callbacks for a paged view.
 * Initialize must run before any event arrives, because it creates the lists the handlers use, and
 * each delegate is called without a null check, so all must be assigned. A pointer that drags is
 * recorded as moved. When a moved pointer's drag ends, it fires either a fast swipe or onEndDrag,
 * and on pointer up an unmoved pointer counts as a tap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PaginationViewTouchHandler : EventTrigger {
	
	public delegate void OnTapDelegeate ();                         
	public OnTapDelegeate onTap;                                 
	public delegate void OnDragDelegeate (Vector2 delta);
	public OnDragDelegeate onDrag;
	public delegate void OnEndDragDelegeate ();
	public OnEndDragDelegeate onEndDrag;
	public delegate void FastSwipeRightDelegeate ();   
	public FastSwipeRightDelegeate fastSwipeRight;
	public delegate void FastSwipeLeftDelegeate ();   
	public FastSwipeLeftDelegeate fastSwipeLeft;


	private List<PointerEventData> pointerEvents;
	private List<int> pointersThatHaveMoved;
	/// <summary>
	/// A drag event whose horizontal delta is larger than 20 in magnitude marks a fast swipe.
	/// </summary>
	private float fastThreshold = 20f;
	private bool fastSwipe;

	public void Initialize() {
		Debug.Log ("OnEnable");
		pointerEvents = new List<PointerEventData> ();
		pointersThatHaveMoved = new List<int> ();
	}

	public override void OnInitializePotentialDrag (PointerEventData data)
	{
		Debug.Log ("Pointer Down");
		pointerEvents.Add (data);
	}

	public override void OnDrag (PointerEventData data)
	{
		// Only the latest drag event sets the flag. For example, deltas of 30 and then 5 leave it
		// false, so the motion just before release decides the swipe.
		fastSwipe = false;
		if (pointersThatHaveMoved.IndexOf (data.pointerId) < 0) {
			pointersThatHaveMoved.Add (data.pointerId);
		}
		Debug.Log ("On Drag");
		onDrag (data.delta);
		if (Mathf.Abs (data.delta.x) > fastThreshold) {
			fastSwipe = true;
		}
	}

	public override void OnEndDrag (PointerEventData data)
	{
		Debug.Log ("End Drag");
		if (pointersThatHaveMoved.IndexOf (data.pointerId) >= 0) {
			if (fastSwipe) {
				// A negative final x delta triggers fastSwipeRight, and a zero or positive one
				// triggers fastSwipeLeft.
				if (data.delta.x < 0) {
					fastSwipeRight ();
				} else {
					fastSwipeLeft ();
				}
			} else {
				onEndDrag ();
			}

			pointersThatHaveMoved.Remove (data.pointerId);
		} 
	}

	public override void OnPointerUp (PointerEventData data)
	{
		Debug.Log ("Pointer Up");
		// Entries are removed by pointer id, so every entry for this pointer goes.
		pointerEvents.RemoveAll (e => e.pointerId == data.pointerId);
		// Unity's input module sends pointer up before end drag, so a dragged pointer is still
		// listed here and does not count as a tap.
		if (pointersThatHaveMoved.IndexOf (data.pointerId) < 0) {
			Debug.Log ("Tap");
			onTap ();
		} 
	}
}
