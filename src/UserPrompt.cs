/*
 * Drives one shared yes/no popup: Awake stores the instance in a static field, ShowUserPrompt
 * fills the texts, stores the callback and shows the popup, and UserAnswered, called with the
 * chosen answer, hides the popup and passes that answer on.
 */
using UnityEngine;
using UnityEngine.UI;

/*Class that shows a dialog box to prompt the user on the screen. It gives the user options to Yes/No etc */
public class UserPrompt : MonoBehaviour
{
    public delegate void OnUserAnswered(bool answer);
    
    private static UserPrompt _instance;
    public GameObject popup;
    public Text infoText;
    public Text positiveText;
    public Text negativeText;
    public Button _default;
    private OnUserAnswered onUserAnswered;

    private void Awake()
    {
        // The last UserPrompt to wake becomes the shared instance; ShowUserPrompt needs one to
        // have woken first.
        _instance = this.gameObject.GetComponent<UserPrompt>();
    }

    /*
     Use this function is to show the user prompt and give the user two options with some text info.
     */
    
    public static void ShowUserPrompt(string infoText, string positiveAnswer, string negativeAnswer, OnUserAnswered onAnswer)
    {
        // Each call replaces the stored callback, so only the most recent caller gets the answer.
        _instance.onUserAnswered = onAnswer;
        _instance.infoText.text = infoText;
        // Button labels are upper-cased; e.g. "Yes" shows as "YES".
        _instance.positiveText.text = positiveAnswer.ToUpper();
        _instance.negativeText.text = negativeAnswer.ToUpper();
        _instance.popup.SetActive(true);
    }

    public void UserAnswered (bool answer) {
      popup.SetActive(false);
      onUserAnswered(answer);
    }
}
