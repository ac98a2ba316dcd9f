/*
 * Narrows the chord change completion test to chord beat activities: the activity must be that
 * type and must also pass every base-class check.
 */
using Peldevio.Activity;
using Peldevio;

namespace Melnovel
{
    public class ChordBeatExerciseStep : ChordChangeExerciseStep, IChordBeatExerciseStep
    {
        public override bool IsCompletingActivityResult(IActivity activity, IActivityResult result)
        {
            return activity is Implementation.ChordBeatExerciseActivity && base.IsCompletingActivityResult(activity, result);
        }
    }
}
