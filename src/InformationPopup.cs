/*
 * Shows one shared message popup through a static instance found by name in Start.
 * ShowInformationPopup does nothing before Start runs or if no object is named "InformationPopup".
 * DismissPopup runs the stored callback, then hides the popup. Each show replaces any earlier
 * callback, and showing without one clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class InformationPopup : MonoBehaviour {

    private static InformationPopup _instance;

    public GameObject popup;
    public Text infoText;

    public delegate void OnDismiss();
    OnDismiss onDismiss;

    private void Start () {
        _instance = GameObject.Find("InformationPopup").GetComponent<InformationPopup>();
    }

    // shorthand for public method below
    public void ShowInformation (string info) {
        InformationPopup.ShowInformationPopup(info);
    }

    public static void ShowInformationPopup(string info, OnDismiss onDismiss = null) {
        if (_instance != null) {
            _instance.infoText.text = info;
            _instance.popup.SetActive(true);
            _instance.onDismiss = onDismiss;
        }
    }

    public void DismissPopup () {
        if (this.onDismiss != null) {
            this.onDismiss();
        }
        popup.SetActive(false);
    }
}
