/*
 * Shows one chord as a tile: setting Chord picks the background sprite and builds the label from
 * the base note plus the chord type in a smaller size.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChordScoreChart : MonoBehaviour {
	[SerializeField]
	private Image background;

	[SerializeField]
	private Text label;

	public Image foreground;

	string chord;
	[SerializeField]
	int detailSize = 40;
	float value = 1f;

	public string Chord {
		get { return chord; }
		set {
			chord = value;
			background.sprite = ChordMediaManager.ChordBackgroundForChord(chord);
			label.text = ChordService.BaseNoteForChord(chord);
			string type = ChordService.TypeForChord(chord);
			if (! string.IsNullOrEmpty(type)) {
				label.text += "<size=" + detailSize + ">" + type + "</size>";
			}
		}
	}

	public float Value {
		get { return value; }
		set {
			this.value = value;
			// The fill drains as the value rises: a value of 0.25 leaves a fill of 0.75, and
			// values outside 0 to 1 are clamped by Lerp.
			foreground.fillAmount = Mathf.Lerp(1, 0, value);
		}
	}
}
