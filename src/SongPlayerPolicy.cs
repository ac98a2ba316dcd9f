/*
 * Base for swappable song player behaviours. Begin and End toggle the enable and disable object
 * lists and apply player options, Execute runs each frame to invoke onStopSong once playback
 * passes EndTime, and GoBack defers onGoBack until every goBackDelay object is inactive.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public abstract class SongPlayerPolicy : MonoBehaviour, IChordPolicy 
{
	public PlayerOptions playerOptions;
	public GameObject[] enable;
	public GameObject[] disable;
	public GameObject[] goBackDelay;

	public UnityEvent onGoBack;
	public UnityEvent onStopSong;
	public UnityEvent onPolicyInvalidated;
	
	// caches
	private FourChordsAudioSession audioSession;
	private string cacheString;
	private int prevSeconds = -1;

	// ========================================================================

	public virtual float EndTime(SongPlayerController controller)
	{
		// With no song the end time is 0, so Execute reports a stop as soon as position exceeds 0
		// while playing.
		return controller.Song != null ? controller.Song.songLength : 0;
	}
	
	public virtual void Begin(SongPlayerController controller)
	{
		// Disabling runs before enabling, so an object listed in both ends up active.
		foreach (GameObject go in disable)
			if (go != null)
				go.SetActive(false);

		foreach (GameObject go in enable) 
			if (go != null)
				go.SetActive(true);

		if (playerOptions != null)
			playerOptions.ApplyOptions();
	}
	
	public virtual void End(SongPlayerController controller)
	{
		// Reverses Begin; an object listed in both lists ends up inactive.
		foreach (GameObject go in disable)
			if (go != null)
				go.SetActive(true);

		foreach (GameObject go in enable)
			if (go != null)
				go.SetActive(false);
    }

    // ========================================================================

    public virtual void Enter (SongPlayerController controller) {}
    public virtual void Exit (SongPlayerController controller) {}

    public virtual void Execute (SongPlayerController controller) 
    {
        // Invoked on every frame the condition holds, not just once.
        if (AudioSession.GetSongPosInSecs() > EndTime (controller) && !AudioSession.IsPaused ()) {
	        onStopSong.Invoke();
	    }
    }

    public virtual void GoBack(SongPlayerController controller)
    {
		StartCoroutine(GoBackDelayCoroutine());
	}

	public virtual bool IsEnabledChord(string chord)
	{
		return true;
	}

	// ========================================================================

	public bool ShouldDelayOnBack
	{
		get
		{
			foreach (GameObject go in goBackDelay)
				if (go != null && go.activeSelf)
					return true;

			return false;
		}
	}
	
	// ========================================================================

	protected string SecondsToString(float seconds)
	{
		int currentSeconds = (int) seconds;
		// Formatting is cached per whole second; prevSeconds starts at -1, so the first call
		// always formats.
		if (currentSeconds == prevSeconds)
		{
			prevSeconds = currentSeconds;
			return cacheString;
		}

		prevSeconds = currentSeconds;
		int sec = currentSeconds % 60;
		int min = currentSeconds / 60;
		// For example 125.7 seconds truncates to 125 and gives 2:05.
		cacheString = min + ":" + (sec < 10 ? "0" : string.Empty) + sec;
		return cacheString;
	}

	// ========================================================================

	protected FourChordsAudioSession AudioSession
    {
        get { return FourChordsAudioSession.Instance; }
    }
    
    private IEnumerator GoBackDelayCoroutine()
    {
		// Waits at least one frame before checking the delay objects.
		yield return null;

		while (ShouldDelayOnBack)
			yield return null;
		
		onGoBack.Invoke();
	}
}
