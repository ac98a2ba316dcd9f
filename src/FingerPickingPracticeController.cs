/*
 * Loads a finger-picking exercise from a MusicXML file for the chosen pluck, publishes it through
 * onConfigurationChanged and builds a ten-bar strumming loop in the shared audio session. Playing
 * starts or stops that song. Update restarts the song from the start once the engine reaches the
 * last bar, so playback loops until it is stopped.
 */
using System.Collections.Generic;
using UnityEngine;

public class FingerPickingPracticeController : MonoBehaviour
{
	private const int LoopBarCount = 10;

	[System.Serializable]
	public class UnityEventWithFingerPickingConfiguration : UnityEngine.Events.UnityEvent<FingerPickingConfiguration>
	{
	}

	[SerializeField]
	private string musicXmlFileName;

	private string pluck;
	private float tempo;
	private bool isPlaying;
	private FingerPickingConfiguration configuration;

	public UnityEventWithFingerPickingConfiguration onConfigurationChanged;

	public string Pluck
	{
		get { return pluck; }
		set {
			// Setting the same pluck again skips the reload; the configuration is assigned before
			// Setup because Setup reads its time signature and notes.
			if (value != pluck) {
				pluck = value;
				Configuration = new FingerPickingConfigurationDeserializer ().Deserialize (this.musicXmlFileName, pluck);
				Setup ();
			}
		}
	}

	public FingerPickingConfiguration Configuration
	{
		get { return configuration; }
		private set { 
			configuration = value;
			this.onConfigurationChanged.Invoke (configuration);
		}
	}

	public TimeSignature TimeSignature { get { return Configuration.timeSignature; } }
	public IEnumerable<FingerPickingNote> Notes { get { return Configuration.notes; } }

	public float Tempo
	{
		get { return tempo; }
		set { 
			tempo = value;
			FourChordsAudioSession.Instance.SetBPM (tempo);
		}
	}

	public bool Playing
	{
		get { return isPlaying; }
		set 
		{
			if (value != isPlaying) {
				isPlaying = value;

				if (isPlaying) {
					FourChordsAudioSession.Instance.ResetSong ();
					FourChordsAudioSession.Instance.StartSong (false);
					isPlaying = true;
				} else {
					FourChordsAudioSession.Instance.StopSong ();
				}
			}
		}
	}

	private void Update()
	{
		if (this.isPlaying && FourChordsAudioSession.Instance.Engine.barPosition >= LoopBarCount) {
			FourChordsAudioSession.Instance.ResetSong ();
			FourChordsAudioSession.Instance.StartSong (false);
		}
	}

	void Setup()
	{
		// Beats per measure counted in quarter notes: 4/4 gives 4 and 6/8 gives 3. Tempo is read
		// at this moment and passed to the loop.
		float noteValue = 4f * TimeSignature.beats / TimeSignature.type;
		FourChordsAudioSession.Instance.createStrummingLoop (SongFormatter.fingerpickingToTimeEventContainer (Notes, LoopBarCount, 0), Tempo, noteValue);
	}
}
