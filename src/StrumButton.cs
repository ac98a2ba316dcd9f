/*
 * Opens and closes the strumming overlay and locks the rest of the playback screen while it is
 * open. While it is open, the listed NaviButtons lose navigation, the tracking bar and its
 * selector stop being interactable, screen buttons are turned off and the bottom playbar stops
 * auto-hiding. OpenOverlay and CloseOverlay undo each other step for step. Each runs only when the
 * overlay's own active flag is in the opposite state, so repeated calls do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class StrumButton : MonoBehaviour
{
    public StrummingTab strummingTab;
    public AutoHidingPlaybar bottomMenu;
	public List<NaviButton> toggleableElements;
	public Selectable trackingBar;
	public Selectable trackBarSelector;

    private static bool overlayOpen = false;

    private NaviButton naviButton;
    private bool quitting = false;

    void Start()
    {
        naviButton = GetComponent<NaviButton>();
        if (strummingTab.gameObject.activeInHierarchy)
        {
            naviButton.SetPressed(false);
        }
    }

    void OnDisable()
    {
        // OnApplicationQuit sets quitting first, so the close steps that touch other objects are
        // skipped during shutdown.
        if (!quitting)
        {
            CloseOverlay();
        }
    }

    void OnApplicationQuit()
    {
        quitting = true;
    }


    public static bool IsOverlayOpen()
    {
        return overlayOpen;
    }

    public void ToggleOverlay()
    {
        if (strummingTab.gameObject.activeInHierarchy)
        {
            CloseOverlay();
        }
        else
        {
            OpenOverlay();
        }
    }

    void ToggleElements(bool enabled)
    {
        for(int i = 0; i < toggleableElements.Count; i++)
        {
            toggleableElements[i].naviInteractable = enabled;
        }
    }

    public void CloseOverlay()
    {
        if (strummingTab.gameObject.activeSelf)
        {
            naviButton.SetPressed(false);
            strummingTab.gameObject.SetActive(false);
            overlayOpen = false;
            ToggleElements(true);
			trackingBar.interactable = true;
			trackBarSelector.interactable = true;
            CurrentScreenButtonHandler.ToggleActive(true);
            bottomMenu.disableAutoHide = false;
        }
    }

    public void OpenOverlay()
    {
        if (!strummingTab.gameObject.activeSelf)
        {
            naviButton.SetPressed(true);
            strummingTab.gameObject.SetActive(true);
            overlayOpen = true;
            ToggleElements(false);
			trackingBar.interactable = false;
			trackBarSelector.interactable = false;
            CurrentScreenButtonHandler.ToggleActive(false);
            bottomMenu.disableAutoHide = true;
            // Cancels every pending Invoke on the playbar, so nothing already scheduled on it runs
            // while the overlay is open.
            bottomMenu.CancelInvoke();
        }
    }
}
