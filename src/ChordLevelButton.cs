/*
 * Chord level picker button whose label shows a localized "Chords:" prefix in the option_title
 * text color, followed by the current level's choice. It follows the level held by
 * GuitarDiaryManager through its change event, and writes a new selection back to it, to
 * ChordService and to the practice controller.
 */
using UnityEngine;


public class ChordLevelButton : ChoicePopupButton {

    public PracticeController practiceController;
    /// <summary>
    /// choices is indexed by the ChordLevel's integer value, so its order must match the enum.
    /// </summary>
    private void OnEnable()
    {
        //set to default item
        currentChoice.text = "<color=#" + UnityEngine.ColorUtility.ToHtmlStringRGBA(SkinManager.Instance.GetTextStyle("option_title").fontColor) + ">" + LocalizationFromScriptUtil.TryGetLocalizationForTerm("PracticeController_Chords", "Chords") + ": </color>" + choices[(int)GuitarDiaryManager.Instance().GetCurrentChordLevel()];
    }
    
    void Start () {
        GuitarDiaryManager.Instance().onChordLevelChanged += OnChordLevelChanged;
	}

    private void OnChordLevelChanged(ChordLevel chordLevel)
    {
            currentChoice.text = "<color=#" + UnityEngine.ColorUtility.ToHtmlStringRGBA(SkinManager.Instance.GetTextStyle("option_title").fontColor) + ">" + LocalizationFromScriptUtil.TryGetLocalizationForTerm("PracticeController_Chords", "Chords") + ": </color>" + choices[(int)chordLevel];
    }

    /// <summary>
    /// Removes the handler added in Start so the manager no longer calls into a destroyed button.
    /// </summary>
    private void OnDestroy()
    {
        GuitarDiaryManager.Instance().onChordLevelChanged -= OnChordLevelChanged;
    }
	
    public override void ChangeChoice()
    {
        base.ChangeChoice();
    }

    /// <summary>
    /// Only a level different from the current one is applied; the label prefix is then prepended
    /// to whatever text the base call left.
    /// </summary>
    public override void ChoiceSelected(int selection)
    {
        
        if((int)GuitarDiaryManager.Instance().GetCurrentChordLevel() != selection)
        {
            GuitarDiaryManager.Instance().SetCurrentChordLevel((ChordLevel)selection, true);
            ChordService.chordLevel = (ChordLevel)selection;
            practiceController.LevelChanged();
        }
        
        base.ChoiceSelected(selection);
        
        //add label color
        currentChoice.text = "<color=#" + UnityEngine.ColorUtility.ToHtmlStringRGBA(SkinManager.Instance.GetTextStyle("option_title").fontColor) + ">" + LocalizationFromScriptUtil.TryGetLocalizationForTerm("PracticeController_Chords", "Chords") + ": </color>" + currentChoice.text;
    }
    /// <summary>
    /// Cancelling leaves the level and the label as they are; the base method is not called.
    /// </summary>
    public override void ChoiceCancelled()
    {
        
    }
}
