/*
 * Shows the video button only when a current song exists and has a video, and opens that video.
 * Gestures are turned off while the video plays and restored in OnComplete. The tooltip appears
 * only once, tracked by a PlayerPrefs flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class MelnovelSongVideoButton : MonoBehaviour {

    public MelnovelVideoPlayer melnovelVideoPlayer;

	public PlayerGestures playerGestures;
	private bool shouldReturnGestures;

    private string tooltipShownKey = "videobutton_tooltip_seen";

	public void EnableButtonIfHasVideo () {
        // only enable button if there is a song and it has a video
		if (CurrentSong.song != null && melnovelVideoPlayer.SongHasVideo(CurrentSong.song.songIdInList)) {
			gameObject.SetActive(true);
		}
		else {
			gameObject.SetActive(false);
		}
	}

	public void OpenVideo () {
		melnovelVideoPlayer.OpenMelnovelSongVideo(CurrentSong.song.songIdInList, OnComplete);
		// The flag records that gestures were on, so OnComplete never enables gestures that were
		// already off.
		if (playerGestures.IsEnabled) {
			playerGestures.EnableGestures(false);
			shouldReturnGestures = true;
		}
	}

	public void OnComplete () {
		if (shouldReturnGestures) {
			playerGestures.EnableGestures(true);
			shouldReturnGestures = false;
		}
	}

    public void ShowTooltipForVideoButton () {
        if (PlayerPrefs.GetInt(tooltipShownKey, 0) == 0) {
            float duration = 5f;
            TooltipViewer.Instance.ShowTooltipFor(gameObject, "Here you can find Melnovel Guitar video for this song", duration);
            PlayerPrefs.SetInt(tooltipShownKey, 1);
        }
    }
}
