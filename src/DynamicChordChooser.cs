/*
 * Builds a row of buttons inside a layout group, one per chord, and tracks one selected chord by
 * enlarging its image and tinting it white while the others stay small and grey. Setting Chords
 * after Awake rebuilds all buttons. A rebuild keeps the previous selection if that chord is still
 * listed and otherwise picks the first chord. Clicking a button sets the selection and raises both
 * chord events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DynamicChordChooser : MonoBehaviour
{
	[SerializeField]
	private LayoutGroup layoutGroup;
	[SerializeField]
	private Button buttonPrefab;

	public UnityEngine.Events.UnityEventWithString onChordSelected;
	public UnityEngine.Events.UnityEventWithString onChordChanged;

	private RectTransform container;

	private Dictionary<string, Image> chordToImage = new Dictionary<string, Image> ();

	private List<string> chords = new List<string>();
	private string currentChord;

	public float normalSize = 70.0f;
	public float selectedSize = 84.0f;
	public Color deselectedColor = Color.grey;

	/// <summary>
	/// Throws KeyNotFoundException for a chord that has no button; the white-based color replaces
	/// the deselected tint.
	/// </summary>
	public void SetAlphaForChord(string chord, float alpha)
	{
		chordToImage [chord].color = new Color (1.0f, 1.0f, 1.0f, alpha);
	}

	public IList<string> Chords {
		get { return chords.AsReadOnly(); }
		set { 
			chords = new List<string> (value); 

			// Before Awake the container is null, so the list is only stored and Awake builds the
			// buttons.
			if (this.container != null) {
				SetupChooserItems ();
			}
		}
	}

	public string CurrentChord {
		get { return currentChord; }
		set {
			if (currentChord != null) {
				chordToImage [currentChord].rectTransform.sizeDelta = new Vector2 (normalSize, normalSize);
				chordToImage [currentChord].color = deselectedColor;
			}
			currentChord = value;
			if (currentChord != null) {
				chordToImage [currentChord].rectTransform.sizeDelta = new Vector2 (selectedSize, selectedSize);
				chordToImage [currentChord].color = Color.white;
			}
		}
	}

	void Awake()
	{
		container = layoutGroup.GetComponent<RectTransform> ();
		SetupChooserItems ();
	}

	private void SetupChooserItems()
	{
		string previousChord = CurrentChord;
		// Cleared before the dictionary is replaced because the setter indexes chordToImage; if
		// the previous chord were missing from the new list, that lookup would fail.
		CurrentChord = null;

		chordToImage = new Dictionary<string, Image> ();

		List<GameObject> oldChildren = new List<GameObject> ();
		foreach (Transform child in container.transform) {
			oldChildren.Add (child.gameObject);
		}
		container.transform.DetachChildren ();
		foreach (GameObject oldChild in oldChildren) {
			DestroyImmediate (oldChild);
		}

		for (var i = 0; i < this.chords.Count; i++)
		{
			string chord = this.chords[i];

			Button button = Instantiate (buttonPrefab);
			button.gameObject.name = String.Format("Button {0}", chord);
			button.onClick.AddListener(() => { 
				CurrentChord = chord;
				onChordSelected.Invoke(chord);
				onChordChanged.Invoke(chord);
			});

			Image image = button.GetComponent<Image> ();
			image.sprite = ChordMediaManager.ChordSymbolForChord(chord);
			// A duplicate chord overwrites the entry, so selection only resizes the image of its
			// last button.
			chordToImage [chord] = image;

			chordToImage [chord].color = deselectedColor;

			GameObject cell = new GameObject (String.Format("Cell {0}", chord));
			RectTransform cellRect = cell.AddComponent<RectTransform> ();
			cellRect.SetParent (container, false);

			image.rectTransform.SetParent (cellRect, false);

			image.rectTransform.sizeDelta = new Vector2 (normalSize, normalSize);
			cellRect.SetAsLastSibling ();
		}

		// Keeping the old chord raises no event, while falling back to the first chord or to none
		// raises onChordChanged. For example, chords C and G with D previously selected select C
		// and fire onChordChanged("C").
		if (previousChord != null && chords.Contains (previousChord)) {
			CurrentChord = previousChord;
		} else if (chords.Count != 0) {
			CurrentChord = chords[0];
			onChordChanged.Invoke (CurrentChord);
		} else {
			onChordChanged.Invoke (null);
		}
	}
}
