/*
 * It lets other code fire this object's Button click handlers, but only while the component is
 * active and enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScriptedButton : MonoBehaviour {

    public void InvokeButton() {
        if (isActiveAndEnabled)
        {
            GetComponent<Button>().onClick.Invoke();
        }
    }
}
