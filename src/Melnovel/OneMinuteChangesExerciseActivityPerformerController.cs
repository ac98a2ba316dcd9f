using System;
using Melnovel.Implementation;
using Peldevio.Activity;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using UnityEngine;
using UnityEngine.UI;
using Peldevio;
using Extensions = Peldevio.Utility.Collections.Extensions;

namespace Melnovel
{
    /// <summary>
    /// One-minute chords exercise performer controller.
    /// </summary>
    public class OneMinuteChangesExerciseActivityPerformerController : ActivityPerformerController
    {
        private const float CountdownSeconds = 4.0f;

        [Serializable]
        public struct Chord
        {
            public Image symbol;
            public Image chart;
        }

        [SerializeField] private Chord firstChord;
        [SerializeField] private Chord secondChord;
        [SerializeField] private TimerElement timer;
        [SerializeField] private CountdownText countdown;

        /// <summary>
        /// Initializes a new instance of the <see cref="OneMinuteChangesExerciseActivityPerformerController"/> class.
        /// </summary>
        public OneMinuteChangesExerciseActivityPerformerController()
        {
            // Configuration is not used here.
        }

        /// <summary>
        /// Gets the one-minute chords exercise underneath this performer controller.
        /// </summary>
        /// <value>The one-minute chords exercise underneath this performer controller.</value>
        public IOneMinuteChangesExerciseActivity OneMinuteChangesExerciseActivity
        {
            get { return Activity as IOneMinuteChangesExerciseActivity; }
        }

        private string Chord1
        {
            get { return OneMinuteChangesExerciseActivity.Chords[0]; }
        }

        private string Chord2
        {
            get { return OneMinuteChangesExerciseActivity.Chords[1]; }
        }

        /// <summary>
        /// Starts the countdown and timer for the performance of this activity.
        /// </summary>
        public override void Perform()
        {
            base.Perform();

            countdown.StartCountdown(CountdownSeconds);

            Screen.sleepTimeout = (int) SleepTimeout.NeverSleep;
        }

        /// <summary>
        /// Loads the performance from the last time it was completed.
        /// </summary>
        public override void FinishPerformance()
        {
	        // Label the last time you practiced along with how well you did.
	        base.FinishPerformance();

	        if (!Extensions.IsEmpty(OneMinuteChangesExerciseActivity.History))
			{
				int chordsPerMinute = (Extensions.First(OneMinuteChangesExerciseActivity.History) as ChordChangeExerciseActivityResult).ChordsPerMinute;
				ResultPanel.PreviousAssessmentText.text = "Previous result: " + chordsPerMinute + " chords / min.";
	        }

	        ResultPanel.PreviousAssessmentText.gameObject.SetActive(!Extensions.IsEmpty(Activity.History));
        }

        public override void WillAppear()
        {
            base.WillAppear();

            countdown.onCountdownStarted.AddListener(OnCountdownStarted);
            countdown.onCountdownFinished.AddListener(OnCountdownFinished);
            countdown.onCountdownCancelled.AddListener(OnCountdownCancelled);
            timer.onTimerComplete.AddListener(OnTimerFinished);
	        timer.onTimerCancelled.AddListener(OnTimerCancelled);

	        // Setup chord symbols and charts.
	        firstChord.symbol.sprite = ChordMediaManager.ChordSymbolForChord(Chord1);
	        firstChord.chart.sprite = ChordMediaManager.ChordMapForChord(Chord1);

	        secondChord.symbol.sprite = ChordMediaManager.ChordSymbolForChord(Chord2);
	        secondChord.chart.sprite = ChordMediaManager.ChordMapForChord(Chord2);

			// Render the instructions and the statistics from the last time.
			InstructionsPanel.BodyText.text = "Practice switching between two chords rapidly to get it into your muscle memory.";

			if (!Extensions.IsEmpty(OneMinuteChangesExerciseActivity.History))
			{
				int chordsPerMinute = (Extensions.First(OneMinuteChangesExerciseActivity.History) as ChordChangeExerciseActivityResult).ChordsPerMinute;
	            InstructionsPanel.BodyText.text += "\n\nPrevious result: " + chordsPerMinute + " chords / min.";
	        }

	        ResultPanel.PreviousAssessmentText.gameObject.SetActive(false);
        }

        public override void WillDisappear()
        {
            base.WillDisappear();

            countdown.onCountdownStarted.RemoveListener(OnCountdownStarted);
            countdown.onCountdownFinished.RemoveListener(OnCountdownFinished);
            countdown.onCountdownCancelled.RemoveListener(OnCountdownCancelled);
            timer.onTimerComplete.RemoveListener(OnTimerFinished);
            timer.onTimerCancelled.RemoveListener(OnTimerCancelled);
        }
        
        /// <summary>
        /// Applies the selected configuration.
        /// </summary>
        /// <param name="configuration">The configuration to apply.</param>
        protected override void OnConfigurationSelected(int configuration)
        {
            base.OnConfigurationSelected(configuration);
        }

        /// <summary>
        /// Completes the activity by creating an instance of the one-minute change exercise activity result recording the chords per minute.
        /// </summary>
        /// <param name="assessment">The number of chords per minute.</param>
        protected override void OnAssessmentSelected(int assessment)
        {
            Log.Message("Activity " + Activity.Title + " completed with assessment of " + assessment);

            // Make a new result.
            (Activity as Implementation.OneMinuteChangesExerciseActivity).Result = new ChordChangeExerciseActivityResult
            {
                Timestamp = TimestampForPresent(), Configuration = PerformanceConfiguration, ChordsPerMinute = assessment
            };

            Dismiss();
        }

        private void OnCountdownStarted()
        {
            Log.Message("Started countdown for " + Activity.Title);
            Assessable = false;
        }

        private void OnCountdownFinished()
        {
            Log.Message("Finished countdown for " + Activity.Title);
            timer.StartTimer();
        }

        private void OnCountdownCancelled()
        {
            Log.Message("Cancelled countdown for " + Activity.Title);

	        // Revert state.
            Screen.sleepTimeout = (int) SleepTimeout.SystemSetting;
        }

        private void OnTimerFinished()
        {
            Log.Message("Finished timer for " + Activity.Title);
            Assessable = true;

	        // Prompt the user to review his performance after it's done.
	        ShowOverlay();

	        // Revert state.
            Screen.sleepTimeout = (int) SleepTimeout.SystemSetting;
        }

        private void OnTimerCancelled()
        {
            Log.Message("Cancelled timer for " + Activity.Title);

	        // Revert state.
            Screen.sleepTimeout = (int) SleepTimeout.SystemSetting;
        }
    }
}
