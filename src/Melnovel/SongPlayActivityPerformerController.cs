/*
 * Runs a song-play exercise: it writes instructions from the activity's history, sets the player
 * tempo from the chosen configuration, and on assessment stores a SongPlayActivityResult and
 * dismisses. WillAppear and WillDisappear add and remove the ShowOverlay listener on playback end
 * as a pair.
 */
using Peldevio.Utility.Collections;
using Melnovel.Implementation;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Usage;
using Peldevio.Utility;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Melnovel
{
	using Utility = Peldevio.Utility;
	public class SongPlayActivityPerformerController : PlayerExerciseActivityPerformerController
	{
		public ISongPlayActivity SongPlayActivity { get { return Activity as ISongPlayActivity; } }
		public override void FinishPerformance()
		{
			base.FinishPerformance();
			ResultPanel.PreviousAssessmentText.gameObject.SetActive(false);
		}
		public override void WillAppear()
		{
			base.WillAppear();
			if (SongPlayActivity.History.IsEmpty())
			{
				var chordsText = ComposeChordsPhrase(SongPlayActivity.Chords);
				InstructionsPanel.BodyText.text = "Best way to improve your learning is to practice by playing real songs.\n\nIn this song you will practice " + chordsText + ".";
			}
			else 
			{
				var chordsText = ComposeChordsPhrase(SongPlayActivity.Chords);
				InstructionsPanel.BodyText.text = "In this song you will practice " + chordsText + ".";
				// Uses the first history entry, which is expected to be a SongPlayActivityResult.
				// Its Configuration indexes the three tempo labels, so only 0 to 2 are valid. An
				// assessment of 1 prints "1 star" and 3 prints "3 stars".
				var assessment = (int)(SongPlayActivity.History.First() as SongPlayActivityResult).Assessment;
				var tempo = new string[] { "Normal tempo", "Slow", "Really slow" } [(SongPlayActivity.History.First() as SongPlayActivityResult).Configuration];
				InstructionsPanel.BodyText.text += "\n\nPrevious assessment:\n" + assessment + " " + (assessment > 1 ? "stars" : "star") + " / " + tempo + ".";
			}
			Player.onPlaybackEnd.AddListener(ShowOverlay);
		}
		public override void WillDisappear()
		{
			base.WillDisappear();
			Player.onPlaybackEnd.RemoveListener(ShowOverlay);
		}
		protected override void OnDidLoadSong(Song song)
		{
			base.OnDidLoadSong(song);
			InvalidateConfiguration();

			// The instrument configuration is assigned before ApplyModelConfiguration copies
			// Model.Configuration into Player.Tempo.
			var InstrumentConfiguration = new PersistentAudioSessionInstrumentConfiguration(null);
			FourChordsAudioSession.Instance.Assign(InstrumentConfiguration);
			ApplyModelConfiguration();
		}
		protected override void OnConfigurationChanged(int index)
		{
			base.OnConfigurationChanged(index);
			// Model.Configuration holds the rounded tempo, not the index, and
			// ApplyModelConfiguration later hands it to the player.
			Model.Configuration = Mathf.RoundToInt(TempoForConfigurationForSong(index, CurrentSong));
		}
		protected override void OnAssessmentSelected(int assessment)
		{
			base.OnAssessmentSelected(assessment);
			Log.Message("Activity " + Activity.Title + " completed with assessment of " + assessment + " stars and duration " + PerformanceDuration + " seconds.");
			(Activity as SongPlayActivity).Result = new SongPlayActivityResult { Timestamp = TimestampForPresent(), Configuration = PerformanceConfiguration, Duration = ActivityDuration, Assessment = assessment };

			// Fires only for more than one star and more than 10 seconds: 2 stars over 12 seconds
			// fires, while 1 star or 8 seconds does not.
			if (assessment > 1 && ActivityDuration > 10f)
			{
				UsageEventDispatcher.TriggerUsageEvent("SongPlayCompleted");
			}
			Dismiss();
		}
		protected override void ApplyModelConfiguration()
		{
			Player.Tempo = Model.Configuration;
		}
	}
}
