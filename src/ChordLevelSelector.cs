/*
 * Keeps a slider and a sprite display in step with the diary manager's chord level: moving the
 * slider stores the new level, and the manager's change event redraws slider and sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChordLevelSelector : MonoBehaviour {

	public Slider slider;
	public Image display;

	public Sprite[] levelSprites = new Sprite[3];

	// Use this for initialization
	void Start () {
		slider.onValueChanged.AddListener(OnValueChanged);
		GuitarDiaryManager.Instance().onChordLevelChanged += OnChordLevelChanged;
		var chordLevel = GuitarDiaryManager.Instance().GetCurrentChordLevel();
		UpdateDisplay(chordLevel);
	}

	void OnDestroy () {
		GuitarDiaryManager.Instance().onChordLevelChanged -= OnChordLevelChanged;
	}

	public void OnValueChanged(float value) {
		// Rounds the slider's float to the nearest whole level before casting it to the enum, e.g.
		// 1.6 becomes level 2.
		var chordLevel = (ChordLevel)Mathf.RoundToInt(value);
		GuitarDiaryManager.Instance().SetCurrentChordLevel(chordLevel, logMixpanel: true);
		ChordService.chordLevel = chordLevel;
	}

	public void OnChordLevelChanged(ChordLevel chordLevel) {
		UpdateDisplay(chordLevel);
	}

	private void UpdateDisplay(ChordLevel chordLevel) {
		var intValue = (int)chordLevel;
		slider.value = intValue;
		// The integer level indexes levelSprites directly, so the array needs one sprite for every
		// level value the slider can reach.
		display.sprite = levelSprites[intValue];
	}
}
