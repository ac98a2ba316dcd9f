/*
 * Capo exercise performer. On appearance it fills in the instructions text and hides the
 * previous-result line; when the user picks an assessment, it stores a BooleanActivityResult on
 * the activity and dismisses.
 */
using Peldevio.Activity;
using Peldevio.Utility;
using UnityEngine;

namespace Melnovel
{
    public class CapoExerciseActivityPerformerController : ActivityPerformerController
    {
        public override void WillAppear()
        {
            base.WillAppear();

            InstructionsPanel.BodyText.text = "Learn to understand how a capo transposes the chords.\n\n" +
                "The name capo is short for Italian capotasto which means the nut of a stringed instrument.";

            ResultPanel.PreviousAssessmentText.gameObject.SetActive(false);
        }

        protected override void OnAssessmentSelected(int assessment)
        {
            // Any assessment above 0 counts as comfortable and sets Completed; 0 or less sets it
            // to false, so a result is written either way. Duration covers only the last
            // performance span.
            Log.Message("Activity " + Activity.Title + " completed with assessment of " + (assessment > 0 ? "'comfortable'" : "'uncomfortable'") + " and duration " + this.PerformanceDuration + " seconds.");

            ((Activity as Melnovel.Implementation.CapoExerciseActivity)).Result = new BooleanActivityResult
            {
                Timestamp = TimestampForPresent(),
                Configuration = this.PerformanceConfiguration,
                Duration = this.PerformanceDuration,
                Completed = assessment > 0
            };

            Dismiss();
        }
    }
}
