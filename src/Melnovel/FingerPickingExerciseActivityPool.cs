/*
 * Pool that caches one finger picking exercise activity per key, storing the key as both Key and
 * Pluck; steps look it up by their Pluck.
 */
using Peldevio;
using Peldevio.Activity;
using System.Collections.Generic;

namespace Melnovel
{
	public class FingerPickingExerciseActivityPool : CachedActivityPool
	{
		public FingerPickingExerciseActivityPool()
		{
		}

		public override T ActivityForKey<T>(string key)
		{
			if (!CacheContainsActivityForKey(key))
			{
				CacheActivity(new Melnovel.Implementation.FingerPickingExerciseActivity()
				{
					Key = key,
					Pluck = key,
					HistoryManager = HistoryManager
				});
			}
			// If the activity does not implement T, the as cast returns null.
			return CachedActivityForKey(key) as T;
		}

		public override IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step)
		{
			if (step is IFingerPickingExerciseStep fingerPickingExerciseStep)
			{
				// The title is copied from the step on every call onto the shared cached instance;
				// steps of other kinds give null.
				Melnovel.Implementation.FingerPickingExerciseActivity activity = ActivityForKey<IFingerPickingExerciseActivity>(fingerPickingExerciseStep.Pluck) as Melnovel.Implementation.FingerPickingExerciseActivity;
				activity.Title = fingerPickingExerciseStep.Title;
				List<IActivity> activities = new List<IActivity>();
				activities.Add(activity);
				return activities;
			}
			return null;
		}

		public override IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step)
		{
			return ActivitiesForStep(step);
		}
	}
}
