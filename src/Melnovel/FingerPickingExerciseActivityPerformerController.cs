/*
 * Runs a finger-picking exercise by driving a serialized practice controller. Selecting a
 * configuration sets the controller's pluck pattern and a tempo derived from a 75 bpm base, and
 * Perform starts it playing. Any assessment records a result, with Completed true only for
 * positive values, before dismissing.
 */
using Melnovel.Implementation;
using Peldevio.Activity;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using UnityEngine;
using Peldevio;

namespace Melnovel
{
	public class FingerPickingExerciseActivityPerformerController : ActivityPerformerController
	{
        [SerializeField] private FingerPickingPracticeController controller;
		
		private const float NormalTempo = 75.0f;
		/// <summary>
		/// Index 1 is the starting configuration, and the name table in WillAppear labels that
		/// index "Slow".
		/// </summary>
		private const int InitialConfigurationIndex = 1;

		protected FingerPickingExerciseActivityPerformerController()
		{
			Configuration = InitialConfigurationIndex;
		}

		public IFingerPickingExerciseActivity FingerPickingExerciseActivity
		{
			get { return Activity as IFingerPickingExerciseActivity; }
		}

        public override void WillAppear()
		{
			base.WillAppear();

			// Print out instructions and previous performance stats in the instructions panel.
			InstructionsPanel.BodyText.text = "Practice the right hand techniques.";

			if (!FingerPickingExerciseActivity.History.IsEmpty())
			{
				string[] configurations = { "Normal", "Slow", "Really slow" };
				string configurationString = configurations[(FingerPickingExerciseActivity.History.First() as ConfigurationActivityResult).Configuration];

				InstructionsPanel.BodyText.text += "\n\nPrevious tempo: " + configurationString + ".";
			}

			ResultPanel.PreviousAssessmentText.gameObject.SetActive(false);
        }

        public override void Perform()
		{
			base.Perform();
            
            // Pluck is set again here so playback uses the activity's pattern even if no
            // configuration was selected first.
            controller.Pluck = FingerPickingExerciseActivity.Pluck;

			controller.Playing = true;
		}

		protected override void OnConfigurationSelected(int configuration)
		{
			base.OnConfigurationSelected(configuration);
            controller.Pluck = FingerPickingExerciseActivity.Pluck;
            // The selected index scales the fixed NormalTempo through the base helper rather than
            // using any song's bpm.
            controller.Tempo = TempoForConfiguration(NormalTempo, configuration);
		}

		protected override void OnAssessmentSelected(int assessment)
		{
			// Every assessment stores a result, and Completed is false for zero or negative
			// values.
			Log.Message("Activity " + Activity.Title + " completed with assessment of " + (assessment > 0 ? "'comfortable'" : "'uncomfortable'") + " and duration " + PerformanceDuration + " seconds.");
			(Activity as Implementation.FingerPickingExerciseActivity).Result = new BooleanActivityResult
			{
				Timestamp = TimestampForPresent(),
				Configuration = PerformanceConfiguration,
				Duration = PerformanceDuration,
				Completed = assessment > 0
			};

			Dismiss();
		}
    }
}
