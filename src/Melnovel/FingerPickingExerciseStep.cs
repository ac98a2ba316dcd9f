/*
 * Completes when a finger picking activity has the same Pluck pattern string as this step and its
 * BooleanActivityResult reports Completed; a different pattern never counts.
 */
using Peldevio;
using Peldevio.Activity;

namespace Melnovel
{
    public class FingerPickingExerciseStep : BasicStep, IFingerPickingExerciseStep
    {
        public string Pluck { get; set; }

        public override bool IsCompletingActivityResult(IActivity activity, IActivityResult result)
        {
            return activity is IFingerPickingExerciseActivity && (activity as IFingerPickingExerciseActivity).Pluck == Pluck && result != null && result is BooleanActivityResult && (result as BooleanActivityResult).Completed;
        }
    }
}
