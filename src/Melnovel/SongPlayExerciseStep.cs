/*
 * A song play step is completed when a SongPlayActivityResult has an Assessment of at least 2;
 * that check does not read the chord lists or categories.
 */
using System.Collections.Generic;

using Peldevio;
using Peldevio.Activity;

namespace Melnovel
{
    public class SongPlayExerciseStep : BasicStep, ISongPlayExerciseStep
    {
        public IList<string> OptionalChords { get; set; }
        public IList<string> RequirementChords { get; set; }
        public IList<string> Categories { get; set; }

        public override bool IsCompletingActivityResult(IActivity activity, IActivityResult result)
        {
            // The negated less-than means an Assessment of 2 passes and 1 fails.
            return activity is ISongPlayActivity && result != null && result is Implementation.SongPlayActivityResult && !((result as Implementation.SongPlayActivityResult).Assessment < 2);
        }
    }
}
