/*
 * A shared popup that lists string choices as pooled rows under contentRoot and reports either the
 * picked index or a cancel to whichever caller opened it last. Callers reach it through Instance
 * and pass callbacks to OpenModalWithChoices. Each row calls back into ChoiceSelected, and both
 * that method and CancelModal fire the stored callback before hiding the popup and its background
 * fade.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ChoicePopupModal : MonoBehaviour {

	[System.Serializable]
	public class UnityEventWithInt : UnityEvent<int>
	{
	}

	static ChoicePopupModal _instance = null;

	public UnityEvent onPopupCancelled;
	public UnityEventWithInt onChoiceSelected;

	public FadeableUIWidget bgFade;
	public HideableUIWidget popupWidget;

	public Text titleText;

	public SkinnedTextElement skinnedText;

	public GameObject choicePrefab;
	public Transform contentRoot;

	private ChoicePopupModal () {}

	void Awake ()
	{
		Instance ();
	}

	/// <summary>
	/// Finds the modal by a fixed scene path on the first call and caches it; Awake calls this so
	/// the cache is filled as soon as the object wakes.
	/// </summary>
	public static ChoicePopupModal Instance ()
	{
        if(_instance == null) {
            _instance = GameObject.Find("/UI Canvas/SafeArea/ChoicePopupModal").GetComponent<ChoicePopupModal>();
        }
        
        return _instance;
	}
	
	public void OpenModalWithChoices ( string title, string[] choices, int[] disabledChoices,
	                                  UnityAction<int> choiceSelectedCallback,
	                                 UnityAction popupCancelledCallback = null )
	{
		ShowModal();

		// Clearing first leaves only the newest caller's callbacks, so a choice made in this popup
		// never reaches an earlier opener.
		onChoiceSelected.RemoveAllListeners();
		onPopupCancelled.RemoveAllListeners();

		onChoiceSelected.AddListener( choiceSelectedCallback );
		if(popupCancelledCallback != null)
			onPopupCancelled.AddListener( popupCancelledCallback );

		titleText.text = title;
		skinnedText.UpdateTextStyle ();

		if(choicePrefab != null)
		{
			GameObject go;
			// Rows are pooled: with 5 existing rows and 3 choices, rows 0 to 2 are reused and rows
			// 3 and 4 are hidden; with 2 rows and 3 choices, one row is instantiated.
			int itemsCount = contentRoot.transform.childCount > choices.Length ? contentRoot.transform.childCount : choices.Length;

			for(int i = 0; i < itemsCount; i++)
			{
				if(i < choices.Length)
				{
					if(i < contentRoot.transform.childCount)
					{
						go = contentRoot.transform.GetChild(i).gameObject;
						go.SetActive (true);
					}
					else
					{
						go = Instantiate(choicePrefab);
						go.transform.SetParent(contentRoot.transform, false);
					}

					go.GetComponent<DetailOptionsChoice>().choiceNumber = i;
					go.GetComponent<DetailOptionsChoice>().SetUpChoice(choices[i], ChoiceSelected);
					// Interactable is reset to true before disabledChoices is applied, because a
					// reused row may still be disabled from an earlier opening.
					go.GetComponent<DetailOptionsChoice>().interactable = true;
					if (disabledChoices != null) {
						foreach (int disabledChoiceNr in disabledChoices) {
							if (disabledChoiceNr == i) {
								go.GetComponent<DetailOptionsChoice>().interactable = false;
							}
						}
					}
				}
				else if (i < contentRoot.transform.childCount)
					contentRoot.transform.GetChild(i).gameObject.SetActive (false);
			}
		}

	}

	public void ShowModal ()
	{
		bgFade.Show ();
		popupWidget.Show ();
	}

	public void HideModal ()
	{
		popupWidget.Hide ();
		bgFade.Hide ();
	}

	public void CancelModal ()
	{
		onPopupCancelled.Invoke ();
		HideModal ();
	}

	public void ChoiceSelected (int choice)
	{
		onChoiceSelected.Invoke(choice);
		HideModal ();
	}
}
