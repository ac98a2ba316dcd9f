/*
 * Splits a Toggle's value changes into separate on and off events, and fires only when the value
 * differs from the last one seen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Toggle))]
public class ToggleDispatcher : MonoBehaviour
{
    public UnityEvent onToggleChangedOn;
    public UnityEvent onToggleChangedOff;

    private Toggle toggle;
    private bool isOn;

    void Start()
    {
        toggle = GetComponent<Toggle>();
        // The value at Start is the baseline, so a notification that repeats it fires nothing.
        isOn = toggle.isOn;

        toggle.onValueChanged.AddListener(OnValueChanged);
    }

    private void OnValueChanged(bool isOn)
    {
        if (isOn != this.isOn)
        {
            this.isOn = isOn;
            if (isOn)
            {
                onToggleChangedOn.Invoke();
            }
            else
            {
                onToggleChangedOff.Invoke();
            }
        }
    }
}
