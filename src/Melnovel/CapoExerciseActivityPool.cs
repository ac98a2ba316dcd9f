/*
 * Serves capo exercise activities. One activity per key is created on first request and then
 * cached, and any capo step maps to the single activity under CapoExerciseKey.
 */
using System.Collections.Generic;
using Peldevio;
using Peldevio.Activity;

namespace Melnovel
{

    public class CapoExerciseActivityPool : CachedActivityPool
    {

        // MARK: CapoExerciseActivityPool methods

        public const string CapoExerciseKey = "CapoExercise";

        // MARK: CachedActivityPool overrides

        public override T ActivityForKey<T>(string key)
        {
            if (!CacheContainsActivityForKey(key))
            {
                // The new activity gets the history manager the pool holds at this moment; later
                // changes to the pool's manager are not copied to it here.
                CacheActivity(new Implementation.CapoExerciseActivity { Key = key, HistoryManager = this.HistoryManager });
            }
            return CachedActivityForKey(key) as T;
        }

        public override IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step)
        {
            ICapoExerciseStep capoExerciseStep = step as ICapoExerciseStep;
            if (capoExerciseStep != null)
            {
                List<IActivity> activities = new List<IActivity>();
                activities.Add(ActivityForKey<ICapoExerciseActivity>(CapoExerciseKey) as IActivity);
                return activities;
            }
            // Returns null, not an empty list, for a step of another kind.
            return null;
        }

        public override IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step)
        {
            return ActivitiesForStep(step);
        }
    }
}
