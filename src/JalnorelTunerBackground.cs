/*
 * Shows the landscape or portrait background to match the screen, checked every frame but
 * reapplied only when the orientation changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class JalnorelTunerBackground : MonoBehaviour {
	ScreenOrientation orientation;
	[SerializeField]
	Image landscape;
	[SerializeField]
	Image portrait;

	void Start(){
		UpdateOrientation ();
	}
		
	void Update(){
		UpdateOrientation ();
	}

	void UpdateOrientation(){
		ScreenOrientation nextOrientation = Screen.orientation;
		// Face-up, face-down and unknown orientations hide both images.
		if (nextOrientation != orientation) {
			orientation = nextOrientation;
			landscape.gameObject.SetActive ((orientation == ScreenOrientation.LandscapeLeft) || (orientation == ScreenOrientation.LandscapeRight));
			portrait.gameObject.SetActive ((orientation == ScreenOrientation.Portrait) || (orientation == ScreenOrientation.PortraitUpsideDown));
		}
	}

}
