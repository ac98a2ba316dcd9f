/*
 * Resets the song player through an event and the audio session, and after a song is picked
 * elsewhere briefly highlights the play tab button.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SongPlayerTab : MonoBehaviour
{
	public int playTabIndex;
	public MelnovelTabBarController tabBarController;
	public GameObject playTabButton;
	public UnityEvent onSongPlayerReset;

	private FourChordsAudioSession audioSession;

	// ========================================================================

	public void ResetSongPlayer()
	{
		onSongPlayerReset.Invoke();

		// The reset event fires even when no audio session can be found.
		if (AudioSession != null)
			AudioSession.ResetSong();
	}

	public void OnSongSelected()
	{
		// The flash is scheduled one second later, and only when another tab is current.
		if (tabBarController != null && tabBarController.CurrentTab != playTabIndex)
				Invoke("FlashPlayTabButton", 1f);
	}

	private void FlashPlayTabButton()
	{
		Highlighter.ShowHighlight(playTabButton.transform.GetComponent<RectTransform>(), new Highlighter.HighlighterOptions()
		                          {
            timeToShow = 3f,
            stayOnTopOfAll = true
        });
    }

	// ========================================================================

	protected FourChordsAudioSession AudioSession
	{
		get
		{
			// The session is looked up on the object named "Main Camera" and cached once found;
			// while it is missing, every access searches again.
			if (audioSession == null)
			{
				GameObject go = GameObject.Find("Main Camera");
				if (go != null)
					audioSession = go.GetComponent<FourChordsAudioSession>();
			}

			return audioSession;
		}
	}

}
