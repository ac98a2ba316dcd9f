using UnityEngine;

/// <summary>
/// Controls the button that opens the current game's chord practice overlay.
/// </summary>
public class ChordsButton : MonoBehaviour {
    // The chord practice overlay
    public PracticeController practiceOverlay;

    // The playback controller
    public PlaybackController playbackController;

    // The navi button that shows the pressed state
    private NaviButton naviButton;

    // Initialize the Navi Button
    private void Start() {
        naviButton = GetComponent<NaviButton>();

        if (practiceOverlay.gameObject.activeInHierarchy) {
            naviButton.SetPressed(true);
        } else {
            naviButton.SetPressed(false);
        }
    }

    /// <summary>
    /// Toggles the chords overlay when pressed.
    /// </summary>
    public void ToggleChordsOverlay() {
        if (practiceOverlay.gameObject.activeInHierarchy) {
            naviButton.SetPressed(false);

            practiceOverlay.CloseWithAnimation();
        } else {
            naviButton.SetPressed(true);

            practiceOverlay.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Closes the chords overlay if it is open.
    /// </summary>
    public void CloseChordsOverlay() {
        if (practiceOverlay.gameObject.activeInHierarchy) {
            naviButton.SetPressed(false);

            practiceOverlay.CloseWithAnimation();
        }
    }

    /// <summary>
    /// Opens the chords overlay if it is closed.
    /// </summary>
    public void OpenChordsOverlay() {
        if (!practiceOverlay.gameObject.activeInHierarchy) {
            naviButton.SetPressed(true);

            practiceOverlay.gameObject.SetActive(true);
        }
    }
}
