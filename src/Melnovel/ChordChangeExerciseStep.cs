/*
 * Shared completion rule for chord change exercises: the activity must be a
 * ChordChangeExerciseActivity, its result must report at least MinimumAcceptedChordsPerMinute, and
 * its chords must pass ContainsAny against RequirementChords.
 */
using System.Collections.Generic;

using Peldevio;
using Peldevio.Activity;
using Peldevio.Utility.Collections;

namespace Melnovel
{
    public abstract class ChordChangeExerciseStep : BasicStep, IChordChangeExerciseStep
    {
        /// <summary>
        /// A result of exactly 20 passes and 19 fails, because the check uses &gt;=.
        /// </summary>
        public const int MinimumAcceptedChordsPerMinute = 20;

        public IList<string> OptionalChords { get; set; }
        public IList<string> RequirementChords { get; set; }

        public override bool IsCompletingActivityResult(IActivity activity, IActivityResult result)
        {
            return activity is Implementation.ChordChangeExerciseActivity
                && result != null 
                && result is Implementation.ChordChangeExerciseActivityResult 
                && (result as Implementation.ChordChangeExerciseActivityResult).ChordsPerMinute >= MinimumAcceptedChordsPerMinute
                && (activity as Implementation.ChordChangeExerciseActivity).Chords.ContainsAny(RequirementChords);
        }
    }
}
