/*
 * A single choice button that shows its label, hands its choiceNumber to a callback on click, and
 * copies its interactable flag to the button each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailOptionsChoice : MonoBehaviour {

   public delegate void OnChoiceSelected(int choice);
   public int               choiceNumber;
   public Text              choiceNameText;
   public Button            button;
   public bool              interactable = true;
	
	// Update is called once per frame
	void Update () {
        if (interactable != button.interactable)
        {
            button.interactable = interactable;
        }
	}

    public void SetUpChoice(string name, OnChoiceSelected onChoiceSelected )
    {
        choiceNameText.text = name;

        button.onClick.RemoveAllListeners();
        // The lambda reads choiceNumber at click time, so the field may be assigned before or
        // after this call.
        button.onClick.AddListener(() => onChoiceSelected(choiceNumber));
    }
}
