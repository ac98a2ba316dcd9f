/*
 * Empties the linked InputField's text when ClearInputField is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClearButton : MonoBehaviour
{
    public InputField inputField;

    public void ClearInputField()
    {
        inputField.text = string.Empty;
    }
}
