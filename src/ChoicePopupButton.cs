using UnityEngine;
using UnityEngine.UI;

public abstract class ChoicePopupButton : MonoBehaviour
{
	public string[] choices;
	public int[] disabledChoices;
	public string titleOfChoice;

	public Text currentChoice;

	// Required by the ChoicePopupModal callbacks
	public abstract void ChoiceCancelled ();

	public virtual void ChangeChoice ()
	{
        ChoicePopupModal.Instance().OpenModalWithChoices(LocalizationFromScriptUtil.TryGetLocalizationForTerm (titleOfChoice,titleOfChoice),
                                                         choices, disabledChoices,
                                                         ChoiceSelected, ChoiceCancelled);
	}
	
	// Optionally override to provide custom behavior (i.e. modifications to other objects)
	public virtual void ChoiceSelected (int selection)
	{
		currentChoice.text = choices [selection];
	}
}
