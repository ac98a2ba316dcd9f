/*
 * Collects the distinct chords detected while this state is active and on exit logs them to
 * analytics as a comma-separated list, with the session length rounded to whole minutes, so 100
 * seconds becomes 2.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChordStaticDetectionController : PlaybackBehaviour {
	private float sessionStartTime;
	private List<string> detectedChords = new List<string>();

	public override void Enter() {
		base.Enter();

		detectedChords.Clear();
		sessionStartTime = Time.realtimeSinceStartup;
	}
	public override void Exit() {
		base.Exit();

		MellevelAnalytics.Instance().MixpanelLogEvent("Practiced Chords", new Dictionary<string, object>()
		{
			{"detected chords", Utility.Extensions.Join(", ", detectedChords, null)},
			{"detection method", "internal"},
			{"session duration minutes", Mathf.RoundToInt((Time.realtimeSinceStartup - sessionStartTime) / 60f)},
		});
	}

	public void OnDetectedChord(string chord) {
		if (!detectedChords.Contains(chord)) { detectedChords.Add(chord); }
	}
}
