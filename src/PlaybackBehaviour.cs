/*
 * Base behaviour that subscribes the audio session's song start, stop, reset, position, tempo and
 * transpose events to empty virtual hooks, so subclasses override only the hooks they need.
 */
using UnityEngine;

public class PlaybackBehaviour : StateBehaviour
{
	/// <summary>
	/// Looks up the session singleton on each access instead of caching it.
	/// </summary>
	protected	FourChordsAudioSession AudioSession		{ get { return FourChordsAudioSession.Instance; } }

	/// <summary>
	/// Subclasses that override Start must call this base version, or none of their hooks are ever
	/// invoked.
	/// </summary>
	protected virtual void Start()
	{
		AudioSession.OnSongStart.AddListener(OnSongStart);
		AudioSession.OnSongStop.AddListener(OnSongStop);
		AudioSession.OnSongReset.AddListener(OnSongReset);
		AudioSession.OnSongPosition.AddListener(OnSongPosition);
		AudioSession.OnSongTempo.AddListener(OnSongTempo);
		AudioSession.OnSongTranspose.AddListener(OnSongTranspose);
	}
	
	protected virtual void OnSongStart()					{ }
	protected virtual void OnSongStop()						{ }
	protected virtual void OnSongReset()					{ }
	protected virtual void OnSongTempo(float tempo)			{ }
	protected virtual void OnSongTranspose(TransposeType transpose)	{ }
	protected virtual void OnSongPosition(float position)	{ }

}
