/*
 * Sets a Slider from code, firing its onValueChanged only when sendCallback is true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    public static class SliderExtensions
    {
        public static void Set(this Slider slider, float value, bool sendCallback)
        {
            if (sendCallback)
                slider.value = value;
            else
                slider.SetValueWithoutNotify(value);
        }
    }
}
