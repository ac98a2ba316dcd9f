/*
 * Counts as completed only when a capo exercise activity reports a non-null BooleanActivityResult
 * whose Completed flag is true.
 */
using Peldevio;
using Peldevio.Activity;

namespace Melnovel
{
    public class CapoExerciseStep : BasicStep, ICapoExerciseStep
    {
        public override bool IsCompletingActivityResult(IActivity activity, IActivityResult result)
        {
            return activity is ICapoExerciseActivity && result != null && result is BooleanActivityResult && (result as BooleanActivityResult).Completed;
        }
    }
}
