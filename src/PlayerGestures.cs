/*
 * Turns swipe detector input into playback actions: vertical swipes step the tempo and report it,
 * horizontal swipes move the progress slider, and a tap toggles play. Tempo, seek and play each
 * have their own flag that mutes that gesture, while EnableGestures switches the whole detector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayerGestures : MonoBehaviour {

    private void Awake()
    {
        // Flags are set in Awake so they start true before Start subscribes the handlers.
        IsTempoEnabled = true;
        IsSeekEnabled = true;
        IsPlayEnabled = true;
    }

    // Use this for initialization
    void Start () {
        swipeDetector.swipeUpContinuousAction += TempoUp;
        swipeDetector.swipeDownContinuousAction += TempoDown;
        swipeDetector.swipeLeftContinuousAction += SeekBackward;
        swipeDetector.swipeRightContinuousAction += SeekForward;
        swipeDetector.tapAction += TogglePlaying;
	}

    public bool IsEnabled => swipeDetector.enabled;
    public bool IsTempoEnabled { get; set; }
    public bool IsSeekEnabled { get; set; }
    public bool IsPlayEnabled { get; set; }

    public SwipeDetector swipeDetector;
    public PlaybackController playbackController;
    public Slider progressSlider;
    public UnityEventWithFloat onTempoChanged;

    public void EnableGestures(bool enabled) {
        swipeDetector.enabled = enabled;
    }

    public void TempoUp( float magnitude ) {
        if (IsTempoEnabled)
        {
            playbackController.TempoUp();
            // The tempo is read back after the change, so listeners get the new value.
            onTempoChanged.Invoke(playbackController.Tempo);
        }
    }

    public void TempoDown( float magnitude ) {
        if (IsTempoEnabled)
        {
            playbackController.TempoDown();
            onTempoChanged.Invoke(playbackController.Tempo);
        }
    }

    public void TogglePlaying() {
        if (IsPlayEnabled)
        {
            playbackController.TogglePlaying();
        }
    }

    public void SeekForward( float magnitude ) {
        if (IsSeekEnabled)
        {
            // Moves the slider by half the swipe magnitude, so magnitude 2 adds 1.0; Slider clamps
            // the result to its range.
            progressSlider.value += 0.5f * magnitude;
        }
    }

    public void SeekBackward( float magnitude ) {
        if (IsSeekEnabled)
        {
            progressSlider.value += 0.5f * magnitude;
        }
    }
}
