/*
 * Fires m_OnFocusLossAction once when the EventSystem selection becomes empty or moves to
 * something outside m_monitoredObjects; it is re-armed only when the component is enabled again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class FocusLossAction : MonoBehaviour {

    public List<Selectable> m_monitoredObjects;
    public UnityEvent m_OnFocusLossAction;

    private Selectable _currentFocus;
    private bool _enabled;

    void OnEnable()
    {
        _enabled = true;
    }

    // Update is called once per frame
    void Update() {
        if(EventSystem.current.currentSelectedGameObject == null)
        {
            if(_enabled)
            {
                m_OnFocusLossAction.Invoke();
                _enabled = false;
            }
            return;
        }

        _currentFocus = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
        // An empty list turns off the outside-the-list check, so only a null selection fires; an
        // object without a Selectable yields null, which is outside unless the list holds a null
        // entry.
        if (_enabled && m_monitoredObjects.Count > 0 && !m_monitoredObjects.Contains(_currentFocus))
        {
            m_OnFocusLossAction.Invoke();
            _enabled = false;
        }
    }
}
