/*
 * Runs a custom-song jam on top of the shared song-player performer. The base class loads the song
 * on appear, and OnDidLoadSong assigns a fixed instrument setup to the audio session and pushes
 * the model's tempo to the player. A chosen configuration index becomes a rounded tempo stored on
 * the model. The end of playback opens the assessment overlay, and only a positive assessment
 * stores a result before dismissing.
 */
using Melnovel.Implementation;
using Peldevio.Activity;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Peldevio;
using Extensions = Peldevio.Utility.Collections.Extensions;

namespace Melnovel
{
	public class CustomSongActivityPerformerController : PlayerExerciseActivityPerformerController
	{
        public CustomSongActivityPerformerController()
		{
		}

		public ICustomSongActivity CustomSongActivity
		{
			get { return Activity as ICustomSongActivity; }
		}

		public override void WillAppear()
		{
			base.WillAppear();

			// Print out instructions and previous performance stats in the instructions panel.
			InstructionsPanel.BodyText.text = "Jam to the song using the scales you've learned.";

			if (!CustomSongActivity.History.IsEmpty())
			{
				// The table turns the configuration index of the newest history entry into a
				// label, so a stored 1 reads as "Slow".
				string[] configurations = { "Normal", "Slow", "Really slow" };
				var configurationString = configurations[(CustomSongActivity.History.First() as ConfigurationActivityResult).Configuration];
				InstructionsPanel.BodyText.text = InstructionsPanel.BodyText.text + "\n\nPrevious tempo: " + configurationString + ".";
			}

			ResultPanel.PreviousAssessmentText.gameObject.SetActive(false);

			// Paired with the removal in WillDisappear so repeated appearances don't stack
			// ShowOverlay listeners.
			Player.onPlaybackEnd.AddListener(ShowOverlay);
		}

		public override void WillDisappear()
		{
			base.WillDisappear();

			Player.onPlaybackEnd.RemoveListener(ShowOverlay);
		}

		protected override void OnDidLoadSong(Song song)
		{
			// Resetting the applied index makes the base loader rerun OnConfigurationChanged after
			// this returns, so tempo is recomputed from the new song's bpm.
			InvalidateConfiguration();

			var context = new AudioSessionInstrumentConfiguration
			{
				LeadConfiguration = LeadConfiguration.Lead2,
                GuitarConfiguration = GuitarConfiguration.Strum,
                BackingConfiguration = BackingConfiguration.Bass,
				PercussionConfiguration = PercussionConfiguration.Drums
			};

			FourChordsAudioSession.Instance.Assign(context);

			ApplyModelConfiguration();
		}

		protected override void OnConfigurationChanged(int index)
		{
			base.OnConfigurationChanged(index);

			// Here Model.Configuration holds a tempo rather than an index, and
			// ApplyModelConfiguration copies it straight to Player.Tempo.
			Model.Configuration = Mathf.RoundToInt(TempoForConfigurationForSong(index, CurrentSong));
		}

		protected override void OnAssessmentSelected(int assessment)
		{
			base.OnAssessmentSelected(assessment);

			Log.Message("Activity " + Activity.Title + " completed with assessment of " + (assessment > 0 ? "'comfortable'" : "'uncomfortable'") + " and duration " + PerformanceDuration + " seconds.");

			// A zero or negative assessment leaves Result untouched and only dismisses.
			if (assessment > 0)
			{
				(Activity as Implementation.CustomSongActivity).Result = new BooleanActivityResult
				{
					Timestamp = TimestampForPresent(),
					Configuration = PerformanceConfiguration,
					Duration = ActivityDuration,
					Completed = assessment > 0
				};
			}

			Dismiss();
		}

		protected override void ApplyModelConfiguration()
		{
			Player.Tempo = Model.Configuration;
		}
	}
}
