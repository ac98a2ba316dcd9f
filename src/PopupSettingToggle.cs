/*
 * Wraps a Switch with a label and keeps its own copy of the on state. SetToggleState changes the
 * state from code without invoking onPopupSettingToggled, while both Toggled overloads do invoke
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class PopupSettingToggle : MonoBehaviour {

    [System.Serializable]
    public class PopupSettingToggled : UnityEvent<bool> { }
    public PopupSettingToggled onPopupSettingToggled;

    private bool _toggleOn;
    public Switch toggleSwitch;
    public Text settingName;
    private bool _isEnabled = true;

    public bool ToggleOn => _toggleOn;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            toggleSwitch.interactable = _isEnabled;
        }
    }

    public void SetupSettingToggle(string toggleName, bool toggleOn)
    {
        settingName.text = toggleName;

        SetToggleState(toggleOn);
    }

    public void SetToggleState( bool toggleOn )
    {
        _toggleOn = toggleOn;

        toggleSwitch.SetSwitchState( toggleOn );
    }

    public void Toggled( bool toggleOn )
    {
        // The event fires before the stored state changes, so a listener reading ToggleOn sees the
        // previous value.
        onPopupSettingToggled.Invoke( toggleOn );
        _toggleOn = toggleOn;
    }

    public void Toggled()
    {
        // Flips the stored state first, then reports the new value.
        _toggleOn = !_toggleOn;

        onPopupSettingToggled.Invoke(_toggleOn);
    }
}
