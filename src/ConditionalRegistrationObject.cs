using UnityEngine;

// attach this component to an object that should will be conditionally visible or hidden
// based on the apps registration settings
public class ConditionalRegistrationObject : MonoBehaviour {
    public bool m_objectVisible;
    public AppSettings.RegistrationType[] m_objectTargets;

    void Start() {
        foreach (var type in m_objectTargets) {
            if (type == AppSettings.Instance().registration) {
                gameObject.SetActive(m_objectVisible);
                break;
            }

            gameObject.SetActive(!m_objectVisible);
        }
    }
}
