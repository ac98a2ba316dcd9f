/*
 * Polls the EventSystem selection every 0.05 seconds while enabled and raises
 * onSelectedGameObjectChanged on each change. It restores the previous selection when the new one
 * is null, or when its position, converted to viewport space by the canvas camera (or by the screen
 * size when the canvas has no camera), has a y
 * above 1.05 or below -0.05, so navigation cannot leave focus off screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectableObserver : MonoBehaviour
{
    //Hold Event
    public OnSelectedGameObjectChanged onSelectedGameObjectChanged;
    public Canvas referenceCanvas;

    private GameObject previousSelectedGameObject;
    private GameObject previousSelectedCache;

    // Use this for initialization
    private void OnEnable()
    {
        InvokeRepeating("CheckSelectedGameObject", 0.05f, 0.05f);
    }

    private void OnDisable()
    {
        CancelInvoke("CheckSelectedGameObject");
    }

    void CheckSelectedGameObject()
    {
        if (previousSelectedCache != EventSystem.current.currentSelectedGameObject)
        {
            // Loaded from the cache only when the selection changes, so it names the selection held
            // before the latest change, which is what both restore paths select again.
            previousSelectedGameObject = previousSelectedCache;
            // Listeners hear every change, including one that is undone just below.
            onSelectedGameObjectChanged.Invoke(EventSystem.current.currentSelectedGameObject);
            previousSelectedCache = EventSystem.current.currentSelectedGameObject;

            Vector3 elementPosition = Vector3.zero;

            //Don Allow selecting gameobject outside the screen position
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                Vector3 position = EventSystem.current.currentSelectedGameObject.transform.position;
                elementPosition = referenceCanvas.worldCamera != null
                    ? referenceCanvas.worldCamera.WorldToViewportPoint(position)
                    : new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
            }

            if (elementPosition.y > 1.05 || elementPosition.y < -0.05 || EventSystem.current.currentSelectedGameObject == null)
            {
                EventSystem.current.SetSelectedGameObject(previousSelectedGameObject);
            }
        }
    }

    public void GoBackToPreviousSelected()
    {
        EventSystem.current.SetSelectedGameObject(previousSelectedGameObject);
    }
}
