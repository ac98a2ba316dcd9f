/*
 * Chord-beat variant of the chord-change chooser. It caps exercises at three chords and supplies
 * the two lookups that the base class hands to its chooser panel in Awake.
 */
using System.Collections.Generic;

using Peldevio.Activity;
using Peldevio;

namespace Melnovel
{
    public class ChordBeatExerciseActivityChooserController : ChordChangeExerciseActivityChooserController
    {
        protected override int MaxNumberOfChordsInExercise { get { return 3; } }

        protected override ActivityAccessorDelegate ActivityAccessor
        {
            get
            {
                // Resolves a key to a chord-beat activity in the activity pool.
                return delegate(string key)
                {
                    return activityPool.ActivityForKey<IChordBeatExerciseActivity>(key);
                };
            }
        }

        protected override ExistingActivitiesAccessorDelegate ExistingActivitiesAccessor
        {
            get
            {
                return delegate
                {
                    IList<IChordChangeExerciseActivity> list = new List<IChordChangeExerciseActivity>();

                    // Rebuilds the list on every call from the chord-beat keys in the history
                    // manager, resolving each key through ActivityAccessor.
                    foreach (string historyKey in activityPool.HistoryManager.Keys<IChordBeatExerciseActivity>())
                    {
                        IActivity activity = ActivityAccessor(historyKey);
                        list.Add(activity as IChordChangeExerciseActivity);
                    }

                    return list;
                };
            }
        }
    }
}
