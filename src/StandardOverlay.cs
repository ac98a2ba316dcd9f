/*
 * Adds an optional second button to the overlay base. ShowStandardOverlay hands the title,
 * description, background, confirm and close setup to Show, then shows the sub button only when it
 * has text and hooks up its callback. Dismiss runs the base teardown and then clears the sub
 * button's listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class StandardOverlay : OverlayBase {
	private Button subButton;

	public StandardOverlay () {

	}

	/// <summary>
	/// Found on first use by searching the active descendants for an object named "SubButton". The
	/// loop does not break, so the last match wins, and the result is cached until a lookup fails.
	/// </summary>
	public Button SubButton {
		get {
			if (!subButton) {
				var children = gameObject.GetComponentsInChildren<Transform> ();
				foreach (var child in children) {
					if (child.gameObject.name == "SubButton") {
						subButton = child.GetComponent<Button> ();
					}
				}
			}
			return subButton;
		}
		set {
			subButton = value;
		}
	}

	public void ShowStandardOverlay(string name, string title, string description, Color? backgroundColor, Sprite backgroundImage,
		string confirmButtonText, string subButtonText, bool showCloseButton, System.Action onConfirmButtonPressed,
		System.Action onSubButtonPressed, System.Action onCloseButtonPressed) {
		Show (name, title, description, backgroundColor, backgroundImage, confirmButtonText, showCloseButton, onConfirmButtonPressed,
			onCloseButtonPressed);
      
		SubButton.onClick.RemoveAllListeners ();
		if (!string.IsNullOrEmpty(subButtonText)) {
			SubButton.gameObject.SetActive(true);
			SubButton.GetComponentInChildren<Text>().text = subButtonText;
			if (onSubButtonPressed != null) {
				SubButton.onClick.AddListener (() => {
					onSubButtonPressed();
				});
			}
		} else {
			SubButton.gameObject.SetActive(false);
		}
	}

	public override void Dismiss () {
		base.Dismiss ();
		SubButton.onClick.RemoveAllListeners ();
	}
}
