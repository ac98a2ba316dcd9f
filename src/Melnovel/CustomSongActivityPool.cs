/*
 * Pool that caches one custom song activity per key, using the key as both Key and Id.
 */
using Peldevio;
using Peldevio.Activity;
using System.Collections.Generic;

namespace Melnovel
{
	public class CustomSongActivityPool : CachedActivityPool
	{
		public CustomSongActivityPool()
		{
		}

		public override T ActivityForKey<T>(string key)
		{
			if (!CacheContainsActivityForKey(key))
			{
				CacheActivity(new Melnovel.Implementation.CustomSongActivity() { Key = key, Id = key, HistoryManager = HistoryManager });
			}
			// If the activity does not implement T, the as cast returns null.
			return CachedActivityForKey(key) as T;
		}

		public override IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step)
		{
			if (step is ICustomSongExerciseStep customSongExerciseStep)
			{
				// The activity is shared through the cache, so the step's title overwrites it on
				// every call; other step kinds give null.
				Melnovel.Implementation.CustomSongActivity activity = ActivityForKey<ICustomSongActivity>(customSongExerciseStep.Id) as Melnovel.Implementation.CustomSongActivity;
				activity.Title = customSongExerciseStep.Title;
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
