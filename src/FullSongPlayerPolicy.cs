/*
 * A song player policy for full song playback. It shows the running position, and it ends the
 * policy for a song that isn't free when the player isn't premium. A listener added in Begin and
 * removed in End records a completed play when the song stops.
 */
using UnityEngine;
using UnityEngine.UI;
using Peldevio.Usage;

public class FullSongPlayerPolicy : SongPlayerPolicy
{
	public Text fullTimeLabel;

	public override void Begin(SongPlayerController controller)
	{
    	base.Begin(controller);
		    
		onStopSong.AddListener(OnStopSong);
	}

	public override void End(SongPlayerController controller)
	{
		// The listener is removed before the base teardown, so a stop raised during End isn't
		// counted.
		onStopSong.RemoveListener(OnStopSong);
		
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
    	base.Execute(controller);

		if(fullTimeLabel != null)
		{
			fullTimeLabel.text = SecondsToString(AudioSession.GetSongPosInSecs());
		}

		// This check runs on every tick, so losing premium mid-song invalidates the policy at
		// once. A null song never invalidates.
		if(!PlayerProfile.isPremium && controller.Song != null && !controller.Song.isFree)
		{
			onPolicyInvalidated.Invoke();
		}
	}

	/// <summary>
	/// Raised through onStopSong, so this only fires between Begin and End.
	/// </summary>
	void OnStopSong()
	{
		UsageEventDispatcher.TriggerUsageEvent("SongPlayCompleted");
	}
}
