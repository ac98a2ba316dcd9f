/*
 * Pool that caches one video activity per video id, storing the id as both Key and Id.
 */
using Peldevio;
using Peldevio.Activity;
using System.Collections;
using System.Collections.Generic;

namespace Melnovel
{
	public class VideoActivityPool : CachedActivityPool
	{
		public VideoActivityPool()
		{
		}

		public override T ActivityForKey<T>(string key)
		{
			if (!CacheContainsActivityForKey(key))
			{
				CacheActivity(new Melnovel.Implementation.VideoActivity() { Key = key, Id = key, HistoryManager = HistoryManager });
			}
			// An activity that is not a T comes back as null.
			return CachedActivityForKey(key) as T;
		}

        public override IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step)
        {
            if (step is IVideoLessonStep videoLessonStep)
            {
                // Each call writes this step's title onto the shared cached activity, so the last
                // step asked wins; other step kinds give null.
                var activity = ActivityForKey<IVideoActivity>(videoLessonStep.VideoId) as Melnovel.Implementation.VideoActivity;
                activity.Title = step.Title;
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
