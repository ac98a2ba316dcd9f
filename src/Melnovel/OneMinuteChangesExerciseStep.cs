/*
 * Restricts the inherited chord change check to one minute changes activities, so other chord
 * change activities never complete this step.
 */
using Peldevio.Activity;
using Peldevio;

namespace Melnovel
{
    public class OneMinuteChangesExerciseStep : ChordChangeExerciseStep, IOneMinuteChangesExerciseStep
    {
        public override bool IsCompletingActivityResult(IActivity activity, IActivityResult result)
        {
            return activity is Implementation.OneMinuteChangesExerciseActivity && base.IsCompletingActivityResult(activity, result);
        }
    }
}
