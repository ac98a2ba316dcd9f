/*
 * Shows a row of star images lit up to a given count. It hides itself when self-assessment is off
 * and redraws the stars with fresh sprites whenever the skin changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class AssessmentStars : MonoBehaviour {

	public string m_disabledSpriteName;
	public string m_enabledSpriteName;
	public List<Image> m_starImages;

	private int _number = 0;

    void Start () {

		SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;

        if (!AppSettings.Instance().useSelfAssessment)
        {
            this.gameObject.SetActive(false);
        }
	}

	void OnDestroy(){
		if (SkinManager.Instance != null) {
			SkinManager.Instance.onSkinWasChanged -= OnSkinWasChanged;
		}
	}

	public void OnSkinWasChanged(){
		if (SelfAssessmentManager.Instance != null) {
			SetStars (_number);
		}
	}

	public void SetStars(int number){

		Color color = SelfAssessmentManager.Instance.GetColorForValue (number);

		for (int i = 0; i < m_starImages.Count; i++) {
			// With 5 images and number 2, indices 0 and 1 get the enabled sprite and the value's
			// color, and the rest get the disabled sprite in white.
			m_starImages [i].sprite = (i < number) ? SkinManager.Instance.GetSpriteForElement(m_enabledSpriteName) : SkinManager.Instance.GetSpriteForElement(m_disabledSpriteName);
			m_starImages [i].color = (i < number) ? color : Color.white;
		}

		// Remembered so OnSkinWasChanged can redraw the same count.
		_number = number;
	}


	public void ToggleStars(bool visible){

		for (int i = 0; i < m_starImages.Count; i++) {
			m_starImages [i].gameObject.SetActive (visible);
		}
	}


}
