/*
 * Sets the attached Slider from the stored volume in Start and passes each slider change on to the
 * settings' SetVolume.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class VolumeSlider : MonoBehaviour {

    public FourchordsSystemSettings fcSettings;

    Slider slider;

	void Awake () {
        slider = GetComponent<Slider>();
	}

    void Start ()
    {
        slider.value = fcSettings.selectedVolume;
    }

    public void AudioSliderChanged(float value)
    {
        fcSettings.SetVolume(value);
    }
}
