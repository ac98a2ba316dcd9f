/*
 * Drives one shared text-input prompt whose static instance is set in Awake. ShowInputPrompt fills
 * the labels, upper-cases both button captions, sets the placeholder hint and stores the callback.
 * UserAnswered then reports the result through that callback and hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputPrompt : MonoBehaviour {

    private static InputPrompt _instance;

    public GameObject popup;
    public Text infoText;
    public Text positiveText;
    public Text negativeText;
    public InputField inputField;

    public delegate void OnUserAnswered (bool answer, string input);
    OnUserAnswered onUserAnswered;

    private void Awake() {
        _instance = this.gameObject.GetComponent<InputPrompt>();
    }

    public static void ShowInputPrompt (string infoText, string positiveAnswer, string negativeAnswer, string inputHint, OnUserAnswered onAnswer) {
        _instance.onUserAnswered = onAnswer;
        _instance.infoText.text = infoText;
        _instance.positiveText.text = positiveAnswer.ToUpper();
        _instance.negativeText.text = negativeAnswer.ToUpper();

        _instance.inputField.placeholder.GetComponent<Text>().text = inputHint;
        _instance.popup.SetActive(true);
    }

    /// <summary>
    /// Only a positive answer passes the typed text; a negative one always reports an empty string.
    /// </summary>
    public void UserAnswered (bool answer) {
        if (answer) {
            onUserAnswered(answer, inputField.text);
        }
        else {
            onUserAnswered(answer, string.Empty);
        }
        popup.SetActive(false);
    }
}
