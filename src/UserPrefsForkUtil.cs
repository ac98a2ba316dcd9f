/*
 * Branches on a stored integer preference: it compares the value under a key with a set number and
 * fires one of two UnityEvents, on Start, on OnEnable, or whenever Invoke is called.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class UserPrefsForkUtil : MonoBehaviour {

    public UnityEvent m_onTrueAction;
    public UnityEvent m_onFalseAction;

    [Tooltip("Select this if the fork should run OnEnable instead.")]
    [SerializeField]
    bool m_runOnStart;
    [SerializeField]
    bool m_runOnEnable;
    [SerializeField]
    string m_userPreferencesString;
    [SerializeField]
    int m_valueToCompare;
    [SerializeField]
    bool m_shouldBeEqual;

    // Use this for initialization
    public void Start () {
        if( m_runOnStart )
        {
            CheckString();
        }
	}

    public void OnEnable()
    {
        if (m_runOnEnable)
        {
            CheckString();
        }
    }

    public void Invoke()
    {
        CheckString();
    }

    private void CheckString()
    {
        // m_shouldBeEqual flips the test; e.g. target 1, shouldBeEqual false, stored 0: 0 == 1 is
        // false, and false == false is true, so m_onTrueAction runs. A missing key reads as 0.
        var shouldInvokeTrue = (PlayerPrefs.GetInt(m_userPreferencesString) == m_valueToCompare) == m_shouldBeEqual;

        UnityEvent invokedEvent = shouldInvokeTrue ? m_onTrueAction : m_onFalseAction;
        invokedEvent.Invoke();
    }
}
