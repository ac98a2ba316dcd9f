
/*
 * Chord-beat exercise performer built on the player-exercise performer. On appearance it copies
 * the shared FourChordsAudioSession instrument setup; each loaded song then gets bass and drums
 * only, and WillDisappear restores the copy. The configuration index selects a chords-per-minute
 * target in Model.Configuration, which Perform captures for the result. The end of playback calls
 * ShowOverlay, which ends the timing span; FinishPerformance then shows the latest stored rate. A
 * positive assessment stores a new result before dismissing.
 */
using Peldevio;
using Peldevio.Activity;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using UnityEngine.Events;

namespace Melnovel
{
    public class ChordBeatExerciseActivityPerformerController : PlayerExerciseActivityPerformerController
    {
        /// <summary>
        /// Index 1 maps to 40 chords per minute in OnConfigurationChanged's table.
        /// </summary>
        private const int InitialConfigurationIndex = 1;

        // Audio configuration snapshot
        private AudioSessionInstrumentConfiguration audioConfiguration = new AudioSessionInstrumentConfiguration();

        // LIFECYCLE

        protected ChordBeatExerciseActivityPerformerController()
        {
            // Starting value, used before any selection is made in the panel.
            this.Configuration = InitialConfigurationIndex;
        }

        // PROPERTIES

        public IChordBeatExerciseActivity ChordBeatExerciseActivity
        {
            get { return Activity as IChordBeatExerciseActivity; }
        }

        /// <summary>
        /// Target rate captured in Perform and written into the result.
        /// </summary>
        int PerformanceChordsPerMinute { get; set; }

        // METHODS

        public override void FinishPerformance()
        {
            // The base call runs first, so the span is closed and added to ActivityDuration before
            // the result panel is updated.
            base.FinishPerformance();

            // Test for existing results
            if (!ChordBeatExerciseActivity.History.IsEmpty())
            {
                // Previous assessment is defined as the last assessment
                int previousCpm = (ChordBeatExerciseActivity.History.First() as Melnovel.Implementation.ChordChangeExerciseActivityResult).ChordsPerMinute;
                // Shows the rate from the first history entry.
                ResultPanel.PreviousAssessmentText.text = "Previous result: " + previousCpm + " chords / min.";
            }

            // The line appears only when the history has entries; WillAppear hides it, so it first
            // shows after a performance finishes.
            ResultPanel.PreviousAssessmentText.gameObject.SetActive(!Activity.History.IsEmpty());
        }

        // VIEW METHODS

        public override void WillAppear()
        {
            // The copy is taken before base.WillAppear, so the instrument setup in place before
            // this view can be restored in WillDisappear.
            this.audioConfiguration.Assign(FourChordsAudioSession.Instance);

            base.WillAppear();

            // Set after base.WillAppear, replacing any earlier instructions text.
            InstructionsPanel.BodyText.text = "Playing the guitar is all about timing. Learn to play into the beat.";
            
            if (!ChordBeatExerciseActivity.History.IsEmpty())
            {
                // Previous assessment is defined as the last assessment
                int previousCpm = (ChordBeatExerciseActivity.History.First() as Melnovel.Implementation.ChordChangeExerciseActivityResult).ChordsPerMinute;
                InstructionsPanel.BodyText.text += "\n\nPrevious result: " + previousCpm + " chords / min.";
            }

            // Stays hidden until FinishPerformance decides whether to show it.
            ResultPanel.PreviousAssessmentText.gameObject.SetActive(false);

            // The end of playback leads to ShowOverlay, and through it to FinishPerformance. The
            // listener is removed in WillDisappear.
            this.Player.onPlaybackEnd.AddListener(ShowOverlay);
        }

        protected override void OnDidLoadSong(Song song)
        {
            // Leaves only bass and drums active in the shared session for each loaded song; the
            // earlier setup comes back in WillDisappear.
            FourChordsAudioSession.Instance.Assign(new AudioSessionInstrumentConfiguration
            {
                LeadConfiguration = LeadConfiguration.None,
                GuitarConfiguration = GuitarConfiguration.None,
                BackingConfiguration = BackingConfiguration.Bass,
                PercussionConfiguration = PercussionConfiguration.Drums
            });
        }

        public override void Perform()
        {
            // The player is reset before base.Perform opens the timing span.
            this.Player.Reset();
            

            base.Perform();

            // Read after base.Perform, so it records the current target, for example 40 for index
            // 1.
            PerformanceChordsPerMinute = Model.Configuration;
        }

        public override void WillDisappear()
        {
            base.WillDisappear();

            this.Player.onPlaybackEnd.RemoveListener(ShowOverlay);
            // Restores the instrument setup copied in WillAppear, after the playback listener is
            // removed.
            FourChordsAudioSession.Instance.Assign(this.audioConfiguration);
        }

        protected override void OnConfigurationChanged(int index)
        {
            base.OnConfigurationChanged(index);

            // Index 0 gives 60, 1 gives 40 and 2 gives 20 chords per minute; any other index
            // throws IndexOutOfRangeException from the array.
            Model.Configuration = new[] { 60, 40, 20 }[index];
        }

        protected override void OnAssessmentSelected(int assessment)
        {
            base.OnAssessmentSelected(assessment);

            // Log and dismiss
            Log.Message("Activity " + Activity.Title + " completed with assessment of " + (assessment > 0 ? "'comfortable'" : "'uncomfortable'") + " and duration " + this.PerformanceDuration + " seconds.");

			// A result is stored only for a positive assessment. Its Duration is ActivityDuration,
			// the total across every play since the activity was set, not just the last span.
			if (assessment > 0) {
	            ((Activity as Melnovel.Implementation.ChordBeatExerciseActivity)).Result = new Melnovel.Implementation.ChordChangeExerciseActivityResult
	            {
	                Timestamp = TimestampForPresent(),
	                Configuration = this.PerformanceConfiguration,
	                Duration = this.ActivityDuration,
	                ChordsPerMinute = this.PerformanceChordsPerMinute
	            };
			}

            Dismiss();
        }

        protected override void ApplyModelConfiguration()
        {
            // Applying a model configuration requests a song reload rather than changing playback
            // in place.
            RequestSongReload();
        }
    }
}
