/*
 * Opens and closes a Bluetooth MIDI device list popup together with its background veil, and
 * passes the open and dismiss actions on to listeners wired through UnityEvents.
 */
using UnityEngine;


public class BTConnectHandler : MonoBehaviour
{
    public HideableUIWidget deviceListPopup;
    public FadeableUIWidget deviceListVeil;

    public UnityEngine.Events.UnityEvent onShowMidiDeviceManager;
    public UnityEngine.Events.UnityEvent onDismiss;

    public void ShowBTMIDIDevices()
    {
        Debug.Log ("Show BT connect manager\n"); 
        deviceListPopup.ShowFast ();
        deviceListVeil.Show ();
        // Listeners run only after both widgets have been told to show.
        onShowMidiDeviceManager.Invoke ();
    }

    public void HideBTMIDIDevices() {
        deviceListPopup.Hide();
        deviceListVeil.Hide();
    }

    public void OnDismiss() {
        Debug.Log ("BT connect manager dismissed.\n");
        HideBTMIDIDevices ();
        onDismiss.Invoke ();
    }
}
