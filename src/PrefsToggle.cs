/*
 * Sets the toggle from the PlayerPrefs int at keyName on each enable; only 1 means on, and a
 * missing key defaults to 1.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class PrefsToggle : MonoBehaviour
{
    public FourchordsSystemSettings graphicsSettings;
    public string keyName;
    Toggle toggle;

    void OnEnable()
    {
        if (toggle == null)
        {
            toggle = GetComponent<Toggle>();
        }

        toggle.isOn = PlayerPrefs.GetInt(keyName, 1) == 1 ? true : false;
    }
}
