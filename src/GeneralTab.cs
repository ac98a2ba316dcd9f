/*
 * Shows the user's guitar make, model and photo on a tab and refreshes them through three change
 * events on the diary manager. Start fills the view and subscribes, and OnDestroy removes the same
 * three handlers. Entering the tab opens the guitar editor until the user has dismissed it once,
 * which is remembered in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class GeneralTab : StateBehaviour {

	/// <summary>
	/// PlayerPrefs key: 1, also the default when the key is unset, shows the editor, and 0, written
	/// by OnEditorDismissed, hides it.
	/// </summary>
	public const string PlayerPrefShowGuitarEditor = "show_guitar_editor";

	public Text guitarText;
	public RawImage guitarImage;
	public GameObject takePicText;
	public GameObject guitarEditor;

	public Texture2D defaultGuitarImage;

	// Use this for initialization
	void Start () {
		guitarText.text = FormatGuitarText(GuitarDiaryManager.Instance().GetGuitarMake(), GuitarDiaryManager.Instance().GetGuitarModel());
		GuitarDiaryManager.Instance().onGuitarMakeChanged += OnGuitarMakeChanged;
		GuitarDiaryManager.Instance().onGuitarModelChanged += OnGuitarModelChanged;
		var guitarImageTexture = GuitarDiaryManager.Instance().GetGuitarImage();
		// Without a stored image, the texture set in the scene and the take-picture prompt stay as
		// they are.
		if (guitarImageTexture != null) {
			guitarImage.texture = guitarImageTexture;
			takePicText.SetActive(false);
		}
		GuitarDiaryManager.Instance().onGuitarImageChanged += OnGuitarImageChanged;
	}

	void OnDestroy() {
		GuitarDiaryManager.Instance().onGuitarMakeChanged -= OnGuitarMakeChanged;
		GuitarDiaryManager.Instance().onGuitarModelChanged -= OnGuitarModelChanged;
		GuitarDiaryManager.Instance().onGuitarImageChanged -= OnGuitarImageChanged;
	}

	void OnGuitarMakeChanged(string make) {
		guitarText.text = FormatGuitarText(make, GuitarDiaryManager.Instance().GetGuitarModel());
	}

	void OnGuitarModelChanged(string model) {
		guitarText.text = FormatGuitarText(GuitarDiaryManager.Instance().GetGuitarMake(), model);
	}

	/// <summary>
	/// A null image brings back the default texture and the take-picture prompt.
	/// </summary>
	void OnGuitarImageChanged(Texture2D img) {
		if (img != null) {
			guitarImage.texture = img;
			takePicText.SetActive(false);
		} 
		else {
			guitarImage.texture = defaultGuitarImage;
			takePicText.SetActive(true);
		}
	}

	public override void Enter() {
		if (PlayerPrefs.GetInt(PlayerPrefShowGuitarEditor, 1) == 1) {
			guitarEditor.SetActive(true);
		}
	}

	public void OnEditorDismissed() {
		PlayerPrefs.SetInt(PlayerPrefShowGuitarEditor, 0);
	}

	#region Helpers

	string FormatGuitarText(string make, string model) {
		// Only both values empty gives an empty label; make "Acme" with a null model gives "ACME "
		// with a trailing space.
		if (string.IsNullOrEmpty(make) && string.IsNullOrEmpty(model)) {
			return string.Empty;
		}
		return (make + " " + model).ToUpper();
	}

	/// <summary>
	/// Maps each chord level to a short label; any other value returns null.
	/// </summary>
	string FormatLevelText(ChordLevel level) {
		switch (level) {
			case ChordLevel.Easy:
				return "1-string";
			case ChordLevel.Medium:
				return "3-strings";
			case ChordLevel.Hard:
				return "Full chords";
			case ChordLevel.Advanced:
				return "Pro chords";
			default:
				return null;
		}
	}
	#endregion

}
