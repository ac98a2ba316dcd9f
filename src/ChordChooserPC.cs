/*
 * Shows one toggle and chord symbol for each given chord and hides the rest. It also chains
 * rightward navigation through the toggles, so the last chord's toggle leads to melnovelButton and
 * that button leads back to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChordChooserPC : AbstractChordChooser {

	public Toggle[] chordToggles;
	public Image[] chordImages;
	public Selectable melnovelButton;

	#region Public API

	public override void SetChordImages(string[] chords) {
		for (int i = 0; i < chordImages.Length; i++) {
			if (i < chords.Length) {
				chordToggles[i].gameObject.SetActive(true);
				chordImages[i].sprite = ChordMediaManager.ChordSymbolForChord(chords[i]);
			}
			else {
				chordToggles[i].gameObject.SetActive(false);
			}

			var nav = chordToggles[i].navigation;
			// Navigation is a struct, so each edited copy must be assigned back. With an empty
			// array, no toggle links to melnovelButton.
			if (i == chords.Length - 1) {
				nav.selectOnRight = melnovelButton;
				chordToggles[i].navigation = nav;
				nav = melnovelButton.navigation;
				nav.selectOnLeft = chordToggles[i];
				melnovelButton.navigation = nav;
			}

			else if (i < chordToggles.Length - 1) {
				nav.selectOnRight = chordToggles[i+1];
				chordToggles[i].navigation = nav;
			}
		}
	}

	public override void SetSelectedChord(int index) {
		chordToggles[index].isOn = true;
	}

	#endregion

}
