/*
 * Colors the path-complete badge as locked or unlocked and plays the congratulations video when
 * asked. SetUnlocked stores the state, toggles the button and recolors. Start applies the same
 * layout, so the badge looks locked until SetUnlocked(true) is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class PathCompleteElement : MonoBehaviour {
    bool complete;

	public Text completeText;
	public Image mainImage;
	public Image[] solidBackgroundImages;
	public Image[] transparentBackgroundImages;
	public Button button;

	public Color lockedTextColor;
	public Color unlockedTextColor;

	public Color lockedBackgroundColor;
	public Color unlockedBackgroundColor;

	public Color lockedBackgroundColorTransparent;
	public Color unlockedBackgroundColorTransparent;

	public Color lockedMainImageColor;
	public Color unlockedMainImageColor;
	
	void Start () {
		UpdateLayout ();
	}

    public void SetUnlocked (bool unlocked) {
        complete = unlocked;
		button.interactable = unlocked;

        UpdateLayout();
    }

    public void PlayCongratulationsVideo () {
		// Instance is null until the video player has run Start, so the call is skipped before
		// then.
		if (MelnovelVideoPlayer.Instance != null) {
			MelnovelVideoPlayer.Instance.OpenMelnovelVideo ("congratulations");
		}
    }

	void UpdateLayout () {
		// Solid and transparent backgrounds use separate locked and unlocked color pairs.
		completeText.color = complete ? unlockedTextColor : lockedTextColor;
		mainImage.color = complete ? unlockedMainImageColor : lockedMainImageColor;
		foreach (var image in this.solidBackgroundImages) {
			image.color = complete ? unlockedBackgroundColor : lockedBackgroundColor;
		}

		foreach (var image in this.transparentBackgroundImages) {
			image.color = complete ? unlockedBackgroundColorTransparent : lockedBackgroundColorTransparent;
		}
	}
}
