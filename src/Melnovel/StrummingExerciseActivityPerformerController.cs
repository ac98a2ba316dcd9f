/*
 * Runs a strumming exercise through a StrumPracticeController. The chosen configuration sets the
 * strum tempo, Perform starts playback, and the assessment is stored as a BooleanActivityResult
 * before dismissing.
 */
using Peldevio.Utility.Collections;
using Melnovel.Implementation;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Utility;
using UnityEngine;
using GameObject = UnityEngine.GameObject;
using Object = UnityEngine.Object;

namespace Melnovel
{
	using Utility = Peldevio.Utility;
	public class StrummingExerciseActivityPerformerController : ActivityPerformerController
	{
		const int InitialConfigurationIndex = 1;
		[SerializeField]
		StrumPracticeController strummer;
		/// <summary>
		/// Starts at configuration 1, which StrumConfig turns into a tempo of 100.
		/// </summary>
		protected StrummingExerciseActivityPerformerController()
		{
			Configuration = InitialConfigurationIndex;
		}
		public IStrummingExerciseActivity StrummingExerciseActivity { get { return Activity as IStrummingExerciseActivity; } }
		public override void Perform()
		{
			base.Perform();
			strummer.Playing = true;
		}
		public override void Dismiss()
		{
			base.Dismiss();
		}
		public override void WillAppear()
		{
			base.WillAppear();
			InstructionsPanel.BodyText.text = "This exercise helps you master the " + StrummingExerciseActivity.Strum.name + " strumming pattern.";
			if (!StrummingExerciseActivity.History.IsEmpty())
			{
				// Reads the first history entry as a ConfigurationActivityResult, whose
				// Configuration must be 0 to 2 to index the labels.
				var tempo = new string[] { "Normal", "Slow", "Really slow" } [(StrummingExerciseActivity.History.First() as ConfigurationActivityResult).Configuration];
				InstructionsPanel.BodyText.text += "\n\nPrevious tempo: " + tempo + ".";
			}

			ResultPanel.PreviousAssessmentText.gameObject.SetActive(false);
		}
		public override void WillDisappear()
		{
			base.WillDisappear();
		}
		public override void DidDisappear()
		{
			base.DidDisappear();
		}
		protected override void OnConfigurationSelected(int configuration)
		{
			base.OnConfigurationSelected(configuration);
			strummer.UpdateToConfig(StrumConfig);
		}
		/// <summary>
		/// Any assessment above 0 is stored as completed; 0 or below is stored as not completed.
		/// </summary>
		protected override void OnAssessmentSelected(int assessment)
		{
			Log.Message("Activity " + Activity.Title + " completed with assessment of " + ((assessment > 0) ? "'comfortable'" : "'uncomfortable'") + " and duration "
			            + PerformanceDuration + " seconds.");
			(Activity as StrummingExerciseActivity).Result = new BooleanActivityResult { Timestamp = TimestampForPresent(), Configuration = PerformanceConfiguration, Duration = ActivityDuration, Completed = (assessment > 0) };
			Dismiss();
		}
		/// <summary>
		/// Tempo falls as the configuration index rises: 0 gives 120, 1 gives 100, and 2 gives
		/// about 63.4 (120 - 20 * 2.83). The chord E and the length 4 are fixed.
		/// </summary>
		StrumPracticeController.Config StrumConfig
		{
			get
			{
				return new StrumPracticeController.Config {
					Pattern = StrummingExerciseActivity.Strum,
					Tempo = 120f - 20f * Mathf.Pow(Configuration, 1.5f),
					Chord = "E",
					Length = 4
				};
			}
		}
	}
}
