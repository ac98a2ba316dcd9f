/*
 * Writes a number into the Text on this object through a composite format string, set by the value
 * property or by either SetValue overload.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class ValueDisplay : MonoBehaviour {
    private Text textComponent;
    /// <summary>
    /// {0} takes the number; e.g. "{0:0.0}s" with 2.46f gives "2.5s", using the current culture's
    /// decimal mark.
    /// </summary>
    public string format = "{0}";

    private Text Display
    {
        get
        {
            if (textComponent == null) {
                textComponent = GetComponent<Text> ();
            }
            return textComponent;
        }
    }

    public int value {
        set {
            Display.text = string.Format(format, value);
        }
    }

    public void SetValue(int value) {
        Display.text = string.Format(format, value);
    }

    public void SetValue(float value) {
        Display.text = string.Format(format, value);
    }
}
