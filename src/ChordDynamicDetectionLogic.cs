/*
 * Records each chord as detected or missed into a shared state during playback, clears that state
 * when a song starts and passes its trajectory to listeners when the song stops. Output filtering
 * on the audio session depends on speaker routing together with audio chord detection. It is
 * recomputed when routing changes, on Enter and when the detection method changes, and it is
 * cleared on Exit.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

public class ChordDynamicDetectionLogic : PlaybackBehaviour
{
	public ChordDynamicDetectionState state;

	[System.Serializable]
	public class UnityEventWithChordTrajectory : UnityEvent<IList<SongPlayResult.Chord>> { }

	public UnityEventWithChordTrajectory onChordTrajectory;

	protected override void Start()
	{
		base.Start();
        // The listener stays registered for the object's lifetime, so routing changes recompute
        // filtering whether or not Enter has run.
        AudioRouting.Instance.OnRoutingChanged.AddListener(routing => 
		{
			FourChordsAudioSession.Instance.ShouldFilterOutput = routing == AudioRouting.Routing.Speakers && ChordDetectionMethodController.CurrentMethod == ChordDetectionMethodController.Method.Audio;
		});
	}

	public override void Enter()
	{
		base.Enter();
        FourChordsAudioSession.Instance.ShouldFilterOutput = AudioRouting.Instance.CurrentRouting == AudioRouting.Routing.Speakers && ChordDetectionMethodController.IsAudioChordDetectionEnabled;
	}

	public override void Exit()
	{
		base.Exit();
		// Leaving playback always turns filtering off, whatever the routing or detection method.
		FourChordsAudioSession.Instance.ShouldFilterOutput = false;
	}

	protected override void OnSongStart()
	{
		base.OnSongStart();
		state.Reset();
	}

	protected override void OnSongStop()
	{
		base.OnSongStop();
		// Listeners get the trajectory gathered since the Reset in OnSongStart.
		onChordTrajectory.Invoke(state.Trajectory);
	}

	public void OnDetectedChord(string chord, float position, float length)
	{
        // The last argument marks the chord as detected, and OnMissedChord passes false in the
        // same call.
        state.AddChord(chord, position, length, true);
	}

	public void OnMissedChord(string chord, float position, float length)
	{
        state.AddChord(chord, position, length, false);
	}

    public void OnChordDetectionMethodChanged(ChordDetectionMethodController.Method method)
    {
		FourChordsAudioSession.Instance.ShouldFilterOutput = AudioRouting.Instance.CurrentRouting == AudioRouting.Routing.Speakers && method == ChordDetectionMethodController.Method.Audio;
    }

	public void Reset()
	{
		state.Reset();
	}
}
