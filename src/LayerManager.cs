/*
 * Switches which of several layer objects is shown and animates the change. ActivateLayer records
 * the outgoing layer, activates the new one and sets animState to INIT. FixedUpdate then runs
 * InitAnim once to place the new layer off-screen or prepare a crossfade. It steps UpdateAnim each
 * physics tick until that reports done, notifies postTransitionListener, and hides the outgoing
 * layer. BackToPreviousLayer replays the last switch in the opposite direction.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayerManager : MonoBehaviour {
	public enum Transition {
		NONE,
		SWIPE_LEFT,
		SWIPE_RIGHT,
		SWIPE_UP,
		SWIPE_DOWN,
		CROSSFADE
	}

	public GameObject[] parentGameObjects;
	public GameObject activeGameObject;
	/// <summary>
	/// During a slide, the outgoing layer moves together with the incoming one, offset by
	/// tempGameObjectOffset, so the two stay edge to edge.
	/// </summary>
	private GameObject tempGameObject;
	private Vector3 tempGameObjectOffset;
	private GameObject lastActive;
	public Transition lastTransition;


	private bool fading;
	private float fadeAt;


	public PostTransitionListener postTransitionListener;
	private Transition activeTransition;
	private enum AnimState {
		IDLE,
		INIT,
		ANIM,
		FIN
	};
	private AnimState animState;

	void Start () {
		tempGameObject = activeGameObject;
		tempGameObjectOffset = Vector3.zero;
		animState = AnimState.IDLE;
		activeTransition = Transition.NONE;

		foreach (GameObject go in parentGameObjects) {
			// activate current
			if (go == activeGameObject) {
				go.SetActive(true);
			} else {
				go.SetActive(false);
			}
		}    
	}

	void FixedUpdate () {

		switch (animState) {
			case AnimState.INIT:
				InitAnim();
				animState++;
				break;

			case AnimState.ANIM:
				if (UpdateAnim()) {
					animState++;
					postTransitionListener.TransitionEnded(activeGameObject);
				}
				break;

			// FIN stays set after a transition, so the outgoing layer is deactivated on every
			// later tick until the next ActivateLayer.
			case AnimState.FIN:
				tempGameObject.SetActive(false);
				break;
		}
	}

	bool UpdateAnim () {
		if (fading) {
			// Alpha rises by 3 per second of fixed time, so a crossfade takes about a third of a
			// second. With the default 0.02 s step that is 0.06 per tick, or 17 ticks.
			fadeAt += Time.fixedDeltaTime*3;
			if (fadeAt >= 0.999f) {
				fadeAt = 1;
			}
			if (activeGameObject.GetComponent<Image>() != null) {
				SetImageAlphaTo(activeGameObject.GetComponent<Image>(), fadeAt);
			}
			if (lastActive.GetComponent<Image>() != null) {
				SetImageAlphaTo(lastActive.GetComponent<Image>(), 1 - fadeAt);
			}
			// Once the fade is complete, the outgoing layer is hidden and its alpha reset to 1 so
			// it shows normally the next time it is activated.
			if (fadeAt >= 0.9999f) {
				lastActive.SetActive(false);
				if (lastActive.GetComponent<Image>() != null) {
					SetImageAlphaTo(lastActive.GetComponent<Image>(), 1);
				}
				fading = false;
				return true;
			}
			return false;
		}
		else {
			Vector3 pos = activeGameObject.transform.localPosition;
			// A lerp factor of 7*fixedDeltaTime covers about 14% of the remaining distance per
			// 0.02 s tick, so a 1080 offset becomes about 929 after one tick. The slide eases out
			// and counts as done once within 1 unit of the origin.
			pos = Vector3.Lerp(pos, Vector3.zero, 7*Time.fixedDeltaTime);
			activeGameObject.transform.localPosition = pos;
			// Keeps the outgoing layer one offset behind: in a 1080-wide SWIPE_LEFT it moves from
			// 0 to about -1080 while the new layer moves from 1080 to 0.
			tempGameObject.transform.localPosition = pos - tempGameObjectOffset;

			if (Vector3.Distance(pos, Vector3.zero) < 1) {
				return true;
			}
			return false;
		}
	}

	void InitAnim () {
		RectTransform rt = activeGameObject.GetComponent<RectTransform>();
		// Slides start the incoming layer one full width or height away, measured on its own
		// RectTransform. CROSSFADE and NONE leave it at the origin, which makes NONE finish on its
		// first UpdateAnim.
		fading = false;
		Vector3 offsetPos = Vector3.zero;
		switch (activeTransition) {
			case Transition.SWIPE_LEFT:
				// Move new to x = width (move it to the right of the main container)
				// Moving the main container  x = -width move it to the left.
				offsetPos = new Vector3(rt.rect.width, 0, 0);
				break;

			case Transition.SWIPE_RIGHT:
				offsetPos = new Vector3(-rt.rect.width, 0, 0);
				break;

			case Transition.SWIPE_UP:
				offsetPos = new Vector3(0, -rt.rect.height, 0);
				break;

			case Transition.SWIPE_DOWN:
				offsetPos = new Vector3(0, rt.rect.height, 0);
				break;

            case Transition.CROSSFADE:
                fading = true;
                break;
		}
		tempGameObjectOffset = offsetPos;
		activeGameObject.transform.localPosition = offsetPos;
	}

	public void BackToPreviousLayer () {
		if (lastActive != null) {
			// Each swipe is reversed, and CROSSFADE and NONE map to themselves. ActivateLayer then
			// records the current layer and the reversed transition, so calling this twice toggles
			// between the two layers.
			Transition trans = Transition.NONE;
			switch (lastTransition) {
				case Transition.SWIPE_DOWN:
					trans = Transition.SWIPE_UP;
					break;
				case Transition.SWIPE_UP:
					trans = Transition.SWIPE_DOWN;
					break;
				case Transition.SWIPE_LEFT:
					trans = Transition.SWIPE_RIGHT;
					break;
				case Transition.SWIPE_RIGHT:
					trans = Transition.SWIPE_LEFT;
					break;
				case Transition.CROSSFADE:
					trans = Transition.CROSSFADE;
					break;
			}
			ActivateLayer(lastActive, trans);
		}
	}

	// Activates the layer and plays the transition.
	public void ActivateLayer (GameObject layer, Transition transition) {
		Debug.Log("activate layer " + layer.name + " using " + transition);

		// Asking for the layer already shown changes nothing, not even the animation state.
		if (layer == activeGameObject) {
			return;
		}
		lastActive = activeGameObject;
		lastTransition = transition;

		// Move temp layer to current layer.
		activeTransition = transition;
		tempGameObject = activeGameObject;

		foreach (GameObject go in parentGameObjects) {
			// activate internal
			if (go == layer) {
				activeGameObject = go;
				go.SetActive(true);
				animState = AnimState.INIT;
				continue;
			}

			// Deactivate all but previous when using animations
			if ((go == tempGameObject) && (transition != Transition.NONE)) {
				continue;
			}
			go.SetActive(false);
		}

		// A crossfade starts with the new layer's Image fully transparent and the old one opaque,
		// and UpdateAnim ramps the two from there.
		if (transition == Transition.CROSSFADE) {
			fadeAt = 0;
			if (activeGameObject.GetComponent<Image>() != null) {
				SetImageAlphaTo(activeGameObject.GetComponent<Image>(), 0);
			}
			if (lastActive.GetComponent<Image>() != null) {
				SetImageAlphaTo(lastActive.GetComponent<Image>(), 1);
			}
		}
	}

    private void SetImageAlphaTo (Image image, float newAlphaValue) {
		Color color = image.color;
		color.a = newAlphaValue;
		image.color = color;
	}
}
