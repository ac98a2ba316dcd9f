/*
 * Choice popup button that picks a transpose direction for the current song and shows it after a
 * localized, skin-coloured "Transposing:" heading. Choice index 0 means up, 1 means normal and 2
 * means down, matching the calls in ChoiceSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransposingButton : ChoicePopupButton {
    public PlaybackController playbackController;

    private void OnEnable() {
        if(CurrentSong.song != null) {
            // Indexes choices by the numeric value of selectedTranspose, so the order of choices
            // must match the TransposeType values.
            currentChoice.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(SkinManager.Instance.GetTextStyle("option_title").fontColor) + ">" + LocalizationFromScriptUtil.TryGetLocalizationForTerm("PracticeController_Transposing:", "Transposing") + ": </color>" + choices[(int) CurrentSong.song.selectedTranspose];
        }
    }

    /// <summary>
    /// Disables up (0) and down (2) when the song cannot move further that way; for example, a song
    /// that can go up but not down gets {2}.
    /// </summary>
    public override void ChangeChoice() {
        if(!CurrentSong.song.CanTransposeDown()) {
            if(!CurrentSong.song.CanTransposeUp()) {
                disabledChoices = new int[] { 0, 2 };
            } else {
                disabledChoices = new int[] { 2 };
            }
        } else if(!CurrentSong.song.CanTransposeUp()) {
            disabledChoices = new int[] { 0 };
        } else {
            disabledChoices = new int[] { };
        }
        base.ChangeChoice();
    }

    public override void ChoiceSelected(int selection) {
        switch(selection) {
            case 0:
                playbackController.TransposeUp();
                break;
            case 1:
                playbackController.TransposeNormal();
                break;
            case 2:
                playbackController.TransposeDown();
                break;
        }
        base.ChoiceSelected(selection);
        currentChoice.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(SkinManager.Instance.GetTextStyle("option_title").fontColor) + ">" + LocalizationFromScriptUtil.TryGetLocalizationForTerm("PracticeController_Transposing:", "Transposing") + ": </color>" + currentChoice.text;
    }

    public override void ChoiceCancelled() {
        
    }
}
