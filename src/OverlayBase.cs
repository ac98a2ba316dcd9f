/*
 * Abstract base for pop-up overlays whose parts are found by child object names and cached in
 * fields on first access. Show fills in the analytics name, title, description, background,
 * confirm button and close button, and activates the object only at the end. Dismiss ends the
 * overlay's life: it strips the button listeners, then detaches and destroys the object.
 */
using Peldevio.Remoting.Components;
using UnityEngine;
using UnityEngine.UI;

public abstract class OverlayBase : Peldevio.BasicUIComponent, IOverlay {
	private Text title;
	private Text description;
	private Color backgroundColor;
	private Sprite backgroundImage;
	private Button confirmButton;
	private Button closeButton;
	private bool showCloseButton;

	protected OverlayBase () {
	}
    
	/// <summary>
	/// Searches active descendants for an object named "Title" and keeps the last match. It returns
	/// null when there is none, and the search repeats on every call until one is found.
	/// </summary>
	public Text Title {
		get {
			if (!title) {
				var children = gameObject.GetComponentsInChildren<Transform> ();
				foreach (var child in children) {
					if (child.gameObject.name == "Title") {
						title = child.GetComponent<Text> ();
					}
				}
			}
			return title;
		}
		set {
			title = value;
		}
	}

	public Text Description {
		get {
			if (!description) {
				var children = gameObject.GetComponentsInChildren<Transform> ();
				foreach (var child in children) {
					if (child.gameObject.name == "Description") {
						description = child.GetComponent<Text> ();
					}
				}
			}
			return description;
		}
		set {
			description = value;
		}
	}

	public Color BackgroundColor {
		get {
			return backgroundColor;
		}
		set {
			backgroundColor = value;
		}
	}

	/// <summary>
	/// With no sprite stored, reads the sprite of the Image on the child found by
	/// Find("BackgroundView"). GetComponentInChildren&lt;Transform&gt; returns this object's own
	/// transform, so Find looks among its direct children.
	/// </summary>
	public Sprite BackgroundImage {
		get {
			if (!backgroundImage) {
				backgroundImage = gameObject.GetComponentInChildren<Transform>().Find("BackgroundView").GetComponent<Image>().sprite;
			}
			return backgroundImage;
		}
		set {
			backgroundImage = value;
		}
	}

	public Button ConfirmButton {
		get {
			if (!confirmButton) {
				var children = gameObject.GetComponentsInChildren<Transform> ();
				foreach (var child in children) {
					if (child.gameObject.name == "ConfirmButton") {
						confirmButton = child.GetComponent<Button> ();
					}
				}
			}

			return confirmButton;
		}
		set {
			confirmButton = value;
		}
	}

	public Button CloseButton {
		get {
			if (!closeButton) {
				var children = gameObject.GetComponentsInChildren<Transform> ();
				foreach (var child in children) {
					if (child.gameObject.name == "CloseButton") {
						closeButton = child.GetComponent<Button> ();
					}
				}
			}
			return closeButton;
		}
		set {
			closeButton = value;
		}
	}

	/// <summary>
	/// Toggles the button only when the value changes. Show sets the button's visibility directly
	/// and leaves this field unchanged.
	/// </summary>
	public bool ShowCloseButton {
		get {
			return showCloseButton;
		}
		set {
			if (showCloseButton != value) {
				showCloseButton = value;
				if (showCloseButton) {
					CloseButton.gameObject.SetActive(true);
				} else {
					CloseButton.gameObject.SetActive(false);
				}
			}
		}
	}

	public void Show(string name = "", string title = "", string description = "", Color? backgroundColor = null,
		Sprite backgroundImage = null, string confirmButtonText = "", bool showCloseButton = false,
		System.Action onConfirmButtonPressed = null, System.Action onCloseButtonPressed = null) {
		// Keeps exactly one PopupViewAnalytics on the object, so repeated Show calls rename the
		// same component.
		if (gameObject.GetComponent<PopupViewAnalytics>() == null) {
			gameObject.AddComponent<PopupViewAnalytics>();
		}
		gameObject.GetComponent<PopupViewAnalytics>().Name = name;
		// A null or empty title hides the Title text instead of showing a blank line.
		if (string.IsNullOrEmpty(title)) {
			Title.gameObject.SetActive(false);
		} else {
			Title.text = title;
			Title.gameObject.SetActive(true);
		}

		if (string.IsNullOrEmpty (description)) {
			Description.gameObject.SetActive(false);
		} else {
			Description.text = description;
			Description.gameObject.SetActive(true);
		}

		// When no color is given, the default is black at 0.96 alpha.
		BackgroundColor = backgroundColor.HasValue ? backgroundColor.Value : new Color (0, 0, 0, 0.96f);
		// Passing null stores null, so the getter later falls back to the BackgroundView sprite.
		BackgroundImage = backgroundImage;

		// The text is always written, even when empty. The confirm button is never hidden here.
		ConfirmButton.GetComponentInChildren<Text> ().text = confirmButtonText;
		ConfirmButton.onClick.RemoveAllListeners ();
		CloseButton.onClick.RemoveAllListeners ();
		if (onConfirmButtonPressed != null) {
			ConfirmButton.onClick.AddListener (() => {
				onConfirmButtonPressed ();
			});
		}

		// Dismiss is registered before the caller's close callback, so it is the first listener to
		// be added.
		if (showCloseButton) {
			CloseButton.gameObject.SetActive(true);
			CloseButton.onClick.AddListener (() => {
				Dismiss ();
			});
			if (onCloseButtonPressed != null) {
				CloseButton.onClick.AddListener (() => {
					onCloseButtonPressed ();
				});
			}
		} else {
			CloseButton.gameObject.SetActive(false);
		}

		// Activated last, so the overlay appears already configured.
		gameObject.SetActive (true);
	}

	/// <summary>
	/// Listeners are cleared first so no callback can fire again. Unparenting takes the object out
	/// of its parent's hierarchy at once, because Destroy only takes effect at the end of the
	/// frame.
	/// </summary>
	public virtual void Dismiss () {
		ConfirmButton.onClick.RemoveAllListeners ();
		CloseButton.onClick.RemoveAllListeners ();

		gameObject.transform.SetParent (null);
		GameObject.Destroy (gameObject);
	}
}
