/*
 * A song player policy for lessons. Near the set end time it fades the audio out and raises
 * onFadeOut once with the seconds left. It shows the running position and invalidates itself for
 * preview songs. A stop listener re-arms the one-shot notice.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LessonSongPlayerPolicy : SongPlayerPolicy
{
	private const float FadeOutDuration = 2.0f;
	private const float EndPopupDuration = 1.0f;

    public UnityEventWithFloat onFadeOut;
	public Text fullTimeLabel;

	private void Start()
	{
		// The flag is cleared on stop, so the next play can raise onFadeOut again.
		onStopSong.AddListener(() => { hasNotifiedFading = false; });
	}

	private bool hasNotifiedFading;

	public override void Begin(SongPlayerController controller)
	{
    	base.Begin(controller);
	}

	public override void End(SongPlayerController controller)
	{
		base.End(controller);
	}

	public override void Enter(SongPlayerController controller)
	{
    	base.Enter(controller);
	}

	public override void Exit(SongPlayerController controller)
	{
    	base.Exit(controller);
	}

	public override void Execute(SongPlayerController controller)
	{
		// The fade starts within 2 seconds of the end and is timed to finish at it. With an end
		// time of 30 and a position of 28.5, the fade lasts 1.5 s. IsFading keeps it from
		// restarting on every tick.
		if(AudioSession.GetSongPosInSecs() > EndTime(controller) - FadeOutDuration && !AudioSession.IsPaused() && !AudioSession.IsFading)
		{
			AudioSession.FadeOut(Mathf.Max(0, EndTime(controller) - AudioSession.GetSongPosInSecs()));
		}

		// The notice fires once per play, within 1 second of the end. At a position of 29.2 it
		// passes 0.8. Clamping stops a negative time when a tick lands past the end.
		if(AudioSession.GetSongPosInSecs() > EndTime(controller) - EndPopupDuration && !AudioSession.IsPaused() && !hasNotifiedFading)
		{
			hasNotifiedFading = true;
			
			onFadeOut.Invoke(Mathf.Max(0, EndTime(controller) - AudioSession.GetSongPosInSecs()));
		}

		if(fullTimeLabel != null)
		{
			fullTimeLabel.text = SecondsToString(AudioSession.GetSongPosInSecs());
		}

    	base.Execute(controller);

        if(CurrentSong.isPreview)
        {
			onPolicyInvalidated.Invoke();
        }
	}
}
