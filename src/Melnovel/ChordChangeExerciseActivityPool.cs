/*
 * Base for pools whose activities are built from chord sets. ActivitiesForStep pairs chords and
 * asks the subclass's ActivityForChords for one activity per distinct pair. ActivityForKey turns a
 * key back into chords for that same call.
 */
using Peldevio;
using Peldevio.Activity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnovel
{
	public abstract class ChordChangeExerciseActivityPool<A> : CachedActivityPool where A : IChordChangeExerciseActivity
	{
        protected ChordChangeExerciseActivityPool()
        {
        }

        public override T ActivityForKey<T>(string key)
		{
			// Only a requested type that is A or derives from it gets an activity; a wider type
			// such as IActivity returns null.
			if (typeof(A).IsAssignableFrom(typeof(T)))
			{
				return ActivityForChords(Melnovel.Implementation.ChordChangeExerciseActivity.KeyToChords(key)) as T;
			}
			else
			{
				return null;
			}
		}

		public override IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step)
		{
			if (step is IChordChangeExerciseStep chordStep)
			{
				List<IActivity> activities = new List<IActivity>();
				HashSet<UnorderedPair> pairs = new HashSet<UnorderedPair>();
				foreach (string requirementChord in chordStep.RequirementChords)
				{
                    foreach (string optionalChord in chordStep.OptionalChords)
					{
						if (requirementChord != optionalChord)
						{
							UnorderedPair pair = new UnorderedPair(requirementChord, optionalChord);
							// A pair already in the set is skipped. For example, requirement {C}
							// with optional {C, G, D} gives C with G and C with D.
							if (!pairs.Contains(pair))
							{
								pairs.Add(pair);
								activities.Add(ActivityForChords(new List<string>(){requirementChord, optionalChord}));
							}
						}
					}
				}
				return activities;
			}
			// Steps of any other kind give null rather than an empty list.
			return null;
		}

		public override IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step)
		{
			return ActivitiesForStep(step);
		}

		protected abstract IChordChangeExerciseActivity ActivityForChords(IEnumerable<string> chords);

        protected string ChordsToTitle(IEnumerable<string> chords)
        {
            // The key "A,D,E" becomes "A, D, E", and the last comma turns into " and", giving "A,
            // D and E". A single chord has no comma and is returned as is.
            string keyName = Melnovel.Implementation.ChordChangeExerciseActivity.ChordsToKey(chords).Replace(",", ", ");
            int andIndex = keyName.LastIndexOf(",");
            if (andIndex >= 0)
            {
                return keyName.Substring(0, andIndex) + " and" + keyName.Substring(andIndex + 1);
            }
            else
            {
                return keyName;
            }
        }
    }
}
