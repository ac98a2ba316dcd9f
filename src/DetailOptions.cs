/*
 * Fills a reusable list of choice buttons under contentRoot and slides the panel on or off through
 * the animator's OnScreen flag. A caller passes a title, labels, disabled indices and one
 * callback. Picking a choice stores its index, passes it to that callback through
 * onDetailOptionSelected, then hides the panel, which raises the closed event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DetailOptions : MonoBehaviour {

    public GameObject choicePrefab;
    public GameObject contentRoot;
    public Text titleText;
    public SkinnedTextElement skinnedText;

    /// <summary>
    /// Holds -1 until a choice is picked, and is reset to -1 on every rebuild.
    /// </summary>
    private int choice = -1;

    public Animator animator;

    [System.Serializable]
    public class OnDetailOptionSelected : UnityEvent<int> { }
    public OnDetailOptionSelected onDetailOptionSelected;

    [System.Serializable]
    public class OnDetailOptionsClosed : UnityEvent { }
    public OnDetailOptionsClosed onDetailOptionsClosed;

    [System.Serializable]
    public class OnDetailOptionsOpened : UnityEvent { }
    public OnDetailOptionsOpened onDetailOptionsOpened;

    public void SetDetailOptions(string settingTitle, string[] choices, int[] disabledChoices, UnityAction<int> action )
    {
        // Clearing first means only the latest caller's action hears a selection, not every
        // earlier caller.
        onDetailOptionSelected.RemoveAllListeners();
        onDetailOptionSelected.AddListener(action);
        choice = -1;

		titleText.text = settingTitle;
		skinnedText.UpdateTextStyle();

		// Without a prefab the existing children are left untouched, neither relabelled nor
		// hidden.
		if ( choicePrefab != null ) 
		{
			GameObject choiceObject;
			// Walks the larger of child count and choice count so surplus children get hidden.
			// Example: 5 children and 3 choices reuse 0 to 2 and deactivate 3 and 4, while 2
			// children and 4 choices reuse 0 and 1 and instantiate 2 and 3.
			int max = contentRoot.transform.childCount > choices.Length ? contentRoot.transform.childCount : choices.Length;
            for (int i = 0 ; i < max ; i++)
			{
                if (i < choices.Length)
                {
                    if (i < contentRoot.transform.childCount)
                    {
                        choiceObject = contentRoot.transform.GetChild(i).gameObject;
                        choiceObject.SetActive(true);
                    }
                    else
                        {
                        choiceObject = GameObject.Instantiate(choicePrefab);
                        choiceObject.transform.SetParent( contentRoot.transform, false );
                    }

                    choiceObject.GetComponent<DetailOptionsChoice>().choiceNumber = i;
                    choiceObject.GetComponent<DetailOptionsChoice>().SetUpChoice(choices[i],new DetailOptionsChoice.OnChoiceSelected(ChoiceSelected));
                    // Reset for every shown choice so a disabled state from an earlier list does
                    // not carry over to a reused child.
                    choiceObject.GetComponent<DetailOptionsChoice>().interactable = true;
                    if (disabledChoices != null)
                    {
                        // Any matching index disables the choice; duplicates or indices beyond the
                        // list have no effect.
                        foreach (int disabledChoice in disabledChoices)
                        {
                            if (disabledChoice == i)
                            {
                                choiceObject.GetComponent<DetailOptionsChoice>().interactable = false;
                            }
                        }
                    }
                }
                else if (i < contentRoot.transform.childCount)
                {
                    contentRoot.transform.GetChild(i).gameObject.SetActive(false);
                }
            }
		}
	}

    public void ChoiceSelected( int choiceNumber )
    {
        choice = choiceNumber;
        onDetailOptionSelected.Invoke(choice);
        HideDetailOptions();
    }

    public void OpenDetailOptions(string settingTitle, string[] choices, int[] disabledChoices, UnityAction<int> action)
    {
        SetDetailOptions(settingTitle, choices, disabledChoices, action);
        OpenDetailOptions();
    }

    public void OpenDetailOptions()
    {
        animator.SetBool("OnScreen", true);
        onDetailOptionsOpened.Invoke();

    }

    public void HideDetailOptions()
    {
        animator.SetBool("OnScreen", false);
        onDetailOptionsClosed.Invoke();
    }
}
