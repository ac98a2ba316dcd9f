/*
 * Completes only when a custom song activity returns a BooleanActivityResult with Completed true;
 * Id is stored on the step but is not compared in that check.
 */
using Peldevio;
using Peldevio.Activity;

namespace Melnovel
{
    public class CustomSongExerciseStep : BasicStep, ICustomSongExerciseStep
    {
        public string Id { get; set; }

        public override bool IsCompletingActivityResult(IActivity activity, IActivityResult result)
        {
            return activity is ICustomSongActivity && result != null && result is BooleanActivityResult && (result as BooleanActivityResult).Completed;
        }
    }
}
