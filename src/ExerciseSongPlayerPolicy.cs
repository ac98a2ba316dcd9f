/*
 * A song-player policy whose Begin, End, Enter, Exit and Execute hooks each call straight through
 * to the SongPlayerPolicy base. It adds no behaviour of its own, so it runs exactly like the base
 * policy.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ExerciseSongPlayerPolicy : SongPlayerPolicy
{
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
        // start the playback mechanism.
        base.Enter(controller);
	}

	public override void Exit(SongPlayerController controller)
	{
        base.Exit(controller);
    }

	public override void Execute(SongPlayerController controller)
	{
        base.Execute(controller);
    }

}
