/*
 * Pool that caches one strumming exercise activity per strum id, with its Strum and title taken
 * from StrumCollection.
 */
using Peldevio;
using Peldevio.Activity;
using System.Collections.Generic;

namespace Melnovel
{
	public class StrummingExerciseActivityPool : CachedActivityPool
	{
		public StrummingExerciseActivityPool()
		{
		}

		public override T ActivityForKey<T>(string key)
		{
			// The strum is looked up on every call, but Title and Strum are set only when the
			// activity is first made; later calls return the cached one.
			Strum strum = StrumCollection.Instance.getStrumByID(key);
			if (!CacheContainsActivityForKey(key))
			{
				CacheActivity(new Melnovel.Implementation.StrummingExerciseActivity()
				{
					Key = key,
					Strum = strum,
					Title = strum.name,
					HistoryManager = HistoryManager
				});
			}
			return CachedActivityForKey(key) as T;
		}

		public override IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step)
		{
			if (step is IStrummingExerciseStep strummingExerciseStep)
			{
				List<IActivity> activities = new List<IActivity>();
				activities.Add(ActivityForKey<IStrummingExerciseActivity>(strummingExerciseStep.Strum));
				return activities;
			}
			// Other step kinds give null.
			return null;
		}

		public override IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step)
		{
			return ActivitiesForStep(step);
		}
	}
}
