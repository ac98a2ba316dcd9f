/*
 * On each enable, compares an integer preference with a set number and makes the NaviButton on
 * this object interactable, and every child Image visible, only when the check passes.
 * SupportingInstructions marks onboarding complete when the key is the onboarding key.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class UserPrefsShowUtil : MonoBehaviour {

    [SerializeField]
    string m_userPreferencesString;
    [SerializeField]
    int m_valueToCompare;
    [SerializeField]
    bool m_shouldBeEqual;
    NaviButton m_attachedButton;

    public void Awake()
    {
        // OnEnable sets interactable on this reference, so it needs a NaviButton on this same
        // object.
        m_attachedButton = GetComponent<NaviButton>();
    }

    public void OnEnable()
    {
        // The result is (stored == target) == shouldBeEqual, with a missing key read as 0.
        bool enableThis = (PlayerPrefs.GetInt(m_userPreferencesString) == m_valueToCompare) == m_shouldBeEqual;
        EnableAndShowElement(enableThis);
        if (!Onboard.isBoarding && !enableThis)
        {
            EnableAndShowElement(false);
            return;
        }
    }

    private void EnableAndShowElement( bool stringCheck )
    {
        m_attachedButton.interactable = stringCheck;
        // GetComponentsInChildren includes this object's own Image and, by default, only active
        // children.
        Image[] children = transform.GetComponentsInChildren<Image>();
        
        for(int child = 0 ; child < children.Length ; ++child)
        {
            children[child].enabled = stringCheck;
        }
    }

    public void SupportingInstructions()
    {
        if (m_userPreferencesString == "HasAlreadyBeenOnBoarded")
            Onboard.MarkBoardingComplete();
    }
}
