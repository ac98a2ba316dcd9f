/*
 * Shows and hides a popup by activating its GameObject, tracking whether it is open and raising
 * opened and closed events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class OptionsPopup : MonoBehaviour {

    [System.Serializable]
    public class OnPopupOpened : UnityEvent { }
    public OnPopupOpened onPopupOpened;

    [System.Serializable]
    public class OnPopupClosed : UnityEvent { }
    public OnPopupClosed onPopupClosed;

    [SerializeField]
    private PracticeController practiceController = null;

    private bool _isOpen = false;

    public bool IsOpen => _isOpen;

    private void Start()
    {
        _isOpen = gameObject.activeInHierarchy;
    }

    private void OnEnable()
    {
        // Runs on every activation, however caused, so a chord video is stopped whenever the popup
        // appears.
        practiceController.StopChordVideo();
    }

    private void OnDisable()
    {
        // If the object is deactivated from elsewhere while open, the closed event still fires.
        // ClosePopup clears the flag before deactivating, so its own OnDisable does not call it
        // again.
        if (_isOpen)
        {
            ClosePopup();
        }
    }

    public void OpenPopup()
    {
        _isOpen = true;
        gameObject.SetActive(true);
        onPopupOpened.Invoke();
    }

    public void ClosePopup()
    {
        _isOpen = false;
        gameObject.SetActive(false);
        onPopupClosed.Invoke();
    }

    public void TogglePopup()
    {
        if (_isOpen)
        {
            ClosePopup();
        }
        else
        {
            OpenPopup();
        }
    }
}
