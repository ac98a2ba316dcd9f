/*
 * Completes on a strumming activity's BooleanActivityResult with Completed true; unlike finger
 * picking, the Strum string is not matched against the activity.
 */
using Peldevio;
using Peldevio.Activity;

namespace Melnovel
{
    public class StrummingExerciseStep : BasicStep, IStrummingExerciseStep
    {
        public string Strum { get; set; }

        public override bool IsCompletingActivityResult(IActivity activity, IActivityResult result)
        {
            return activity is IStrummingExerciseActivity && result != null && result is BooleanActivityResult && (result as BooleanActivityResult).Completed;
        }
    }
}
