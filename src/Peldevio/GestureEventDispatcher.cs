/*
 * Turns state changes of a Fingers gesture recognizer into UnityEvents that can be wired in the
 * Inspector, optionally logging each one. Only Executing and Ended carry data: the recognizer's
 * DeltaX and DeltaY as a Vector2. Any state not listed in the switch raises nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using DigitalRubyShared;

namespace Peldevio
{
	public class GestureEventDispatcher : MonoBehaviour
	{
		/// <summary>
		/// A concrete serializable subclass is needed because the Unity Inspector cannot show a
		/// generic UnityEvent&lt;Vector2&gt; directly.
		/// </summary>
		[System.Serializable]
		public class UnityEventWithVector2 : UnityEvent<Vector2>
		{

		}

		public bool debug;
		public UnityEvent onGesturePossible;
		public UnityEvent onGestureBegan;
		public UnityEventWithVector2 onGestureExecuting;
		public UnityEventWithVector2 onGestureEnded;
		public UnityEvent onGestureEndPending;
		public UnityEvent onGestureFailed;

		
		/// <summary>
		/// Each call raises at most one event, chosen by the recognizer's current State.
		/// </summary>
		public void OnGestureStateUpdated(GestureRecognizer gestureRecognizer)
		{
			switch (gestureRecognizer.State)
			{
				case GestureRecognizerState.Possible:
					if(debug)
						Debug.Log(gestureRecognizer.GetType() + " Possible");
					onGesturePossible.Invoke();
					break;
				case GestureRecognizerState.Began:
					if (debug)
						Debug.Log(gestureRecognizer.GetType() + " Began");
					onGestureBegan.Invoke();
					break;
				case GestureRecognizerState.Executing:
					if (debug)
						Debug.Log(gestureRecognizer.GetType() + " Executing");
					onGestureExecuting.Invoke(new Vector2(gestureRecognizer.DeltaX, gestureRecognizer.DeltaY));
					break;
				case GestureRecognizerState.Ended:
					if (debug)
						Debug.Log(gestureRecognizer.GetType() + " End");
					onGestureEnded.Invoke(new Vector2(gestureRecognizer.DeltaX, gestureRecognizer.DeltaY));
					break;
				case GestureRecognizerState.EndPending:
					if (debug)
						Debug.Log(gestureRecognizer.GetType() + " End Pending");
					onGestureEndPending.Invoke();
					break;
				case GestureRecognizerState.Failed:
					if (debug)
						Debug.Log(gestureRecognizer.GetType() + " Fail");
					onGestureFailed.Invoke();
					break;
			}
		}
		
	}
}
