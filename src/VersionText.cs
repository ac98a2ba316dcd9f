/*
 * Each time the object is enabled, shows AppSettings.version after a fixed label in the Text on
 * this object.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class VersionText : MonoBehaviour {
    private Text text;  

    private void OnEnable()
    {
        if (text == null) {
            text = GetComponent<Text>();
        }
        text.text = "FourChords version: " + AppSettings.version;
    }
}
