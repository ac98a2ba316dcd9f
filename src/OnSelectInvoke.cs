/*
 * Relays UI select and deselect events to inspector-assigned UnityEvents, firing them only while
 * the object is active in the hierarchy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnSelectInvoke : MonoBehaviour, ISelectHandler, IDeselectHandler {

    [SerializeField]
    public UnityEvent OnSelectEvent;
    [SerializeField]
    public UnityEvent OnDeselectEvent;

    public void OnSelect(BaseEventData eventData) {
        if (gameObject.activeInHierarchy) {
            OnSelectEvent.Invoke();
        }
    }

    public void OnDeselect(BaseEventData eventData) {
        if (gameObject.activeInHierarchy) {
            OnDeselectEvent.Invoke();
        }
    }
}
