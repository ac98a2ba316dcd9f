/*
 * Maps a slider index to a filtered list of screen resolutions, shows the chosen one as text, and
 * applies it through graphicsSettings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class ResolutionSlider : MonoBehaviour {

    public FourchordsSystemSettings graphicsSettings;
    public Text textElement;
    Slider slider;

    private List<Resolution> availableResolutions = new List<Resolution>();
    void Awake()
    {
        foreach(Resolution res in Screen.resolutions)
        {
            // Keeps modes larger than 700x500 with an aspect above 1.4: 1280x720 (1.78) passes,
            // 1024x768 (1.33) does not.
            if(res.width > 700 && res.height > 500 && ((float)res.width / res.height > 1.4f))
            {
                availableResolutions.Add(res);
            }
        }
        slider = GetComponent<Slider>();
        // An empty list gives a maximum of -1.
        slider.maxValue = availableResolutions.Count-1;
        slider.onValueChanged.AddListener(ResolutionSliderChanged);
    }

    void OnEnable()
    {
        textElement.text = graphicsSettings.selectedResolution.ToString();
        SetSliderToResolution(graphicsSettings.selectedResolution);
    }

    void SetSliderToResolution(Resolution res)
    {
        for(int i = 0; i < availableResolutions.Count; i++)
        {
            if(availableResolutions[i].Equals(res))
            {
                // Assigning a different value raises onValueChanged, which calls
                // ResolutionSliderChanged; if no entry matches, the slider keeps its value.
                slider.value = i;
                break;
            }
        }
    }

    public void ResolutionSliderChanged(float value){

        // Reads the slider rather than the argument and truncates the value to an index.
        int resolutionIndex = (int)slider.value;
        if(resolutionIndex < availableResolutions.Count)
        {
            textElement.text = availableResolutions[resolutionIndex].ToString();
            graphicsSettings.SetResolution(availableResolutions[resolutionIndex]);
        }
	}
}
