using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Bottom menu for the PC version of the main menu.
/// </summary>
public class BottomMenu : MonoBehaviour {
    // The play button in the menu
    public Selectable playButton;

    // The pause button in the menu
    public Selectable pauseButton;

    // The select song button in the menu
    public Selectable selectSongButton;

    // The song progress time slider in the menu
    public Selectable timeSlider;
    
    // The settings button in the menu
    public Selectable settingsButton;
    
    // Sets the navigation with the current active/inactive buttons when the song is playing
    public void SetNavigationWhenPlaying() {
        SetNavigationForSelectable(pauseButton);

        if (EventSystem.current.currentSelectedGameObject == playButton.gameObject) {
            pauseButton.Select();
        }
    }

    // Sets the navigation with the current active/inactive buttons when the song is paused
    public void SetNavigationWhenPaused() {
        SetNavigationForSelectable(playButton);

        if (EventSystem.current.currentSelectedGameObject == pauseButton.gameObject) {
            playButton.Select();
        }
    }

    // When a popup is visible or hidden
    public void PopupVisible(bool visible) {
        if (!visible) {
            settingsButton.Select();
        }
    }

    // Sets the designated selectable component with navigation  
    private void SetNavigationForSelectable(Selectable sel) {
        Navigation nav = sel.navigation;
        nav.selectOnLeft = selectSongButton;
        nav.selectOnRight = timeSlider;
        sel.navigation = nav;

        nav = selectSongButton.navigation;
        nav.selectOnRight = sel;
        selectSongButton.navigation = nav;

        nav = timeSlider.navigation;
        nav.selectOnLeft = sel;
        timeSlider.navigation = nav;
    }
}
