/*
 * Sets a Toggle from code, firing its onValueChanged only when sendCallback is true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    public static class ToggleExtensions
    {
        public static void Set(this Toggle toggle, bool value, bool sendCallback = true)
        {
            if (sendCallback)
                toggle.isOn = value;
            else
                toggle.SetIsOnWithoutNotify(value);
        }
    }
}
