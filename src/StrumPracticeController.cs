using System.Collections.Generic;
using UnityEngine;

// Plays one chord in a strumming pattern as a loop of Config.Length measures.
public class StrumPracticeController : MonoBehaviour
{
	[System.Serializable]
	public class Config
	{
		public Strum Pattern;
		public float Tempo;
		public string Chord;
		public int Length;
	}

	private Config config;
	private bool isPlaying;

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
				} else {
					FourChordsAudioSession.Instance.StopSong ();
				}
			}
		}
	}

	public void UpdateToConfig(Config config)
	{
		this.config = config;
		FourChordsAudioSession.Instance.SetBPM (config.Tempo);
		FourChordsAudioSession.Instance.createStrummingLoop (SongFormatter.strumsToTimeEventContainer (StrokesForMeasure (config), config.Length, 0), config.Tempo, 4f);
	}

	private void Update()
	{
		if (this.isPlaying && config != null && FourChordsAudioSession.Instance.Engine.barPosition >= config.Length) {
			FourChordsAudioSession.Instance.ResetSong ();
			FourChordsAudioSession.Instance.StartSong (false);
		}
	}

	// One measure of strokes: a rest ('.') lengthens the stroke before it.
	private static List<Chord> StrokesForMeasure(Config config)
	{
		var strokes = new List<Chord> ();
		float strokeLength = 1f / config.Pattern.strokes.Length;
		for (int i = 0; i < config.Pattern.strokes.Length; i++) {
			char stroke = config.Pattern.strokes[i];
			if (stroke == '.') {
				if (strokes.Count > 0) {
					strokes[strokes.Count - 1].length += strokeLength;
				}
				continue;
			}
			var chord = new Chord (config.Chord, strokeLength, stroke == 'u' ? Chord.StrumDirection.Up : Chord.StrumDirection.Down);
			chord.volume = 0.75f + (config.Pattern.strokeVolumes[i] - '0') / 9f;
			strokes.Add (chord);
		}
		return strokes;
	}
}
