/*
 * When DevicePolicy.ShouldLimitProcessing holds, replaces this Image's sprite with a flat colour
 * from AppSettings.
 */
using UnityEngine;
using UnityEngine.UI;

public class LegacyDeviceOptimizedBackground : MonoBehaviour {

    void Start () {
        if (DevicePolicy.ShouldLimitProcessing) {
            Image bg = GetComponent<Image>();
            bg.sprite = null;
            bg.color = AppSettings.optimizedOpaqueListBackgroundColor;
        }
    }
}
