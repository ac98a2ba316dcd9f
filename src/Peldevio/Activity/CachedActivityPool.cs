/*
 * An activity pool base class with a key-to-activity cache for subclasses to fill and read.
 * Changing the HistoryManager empties the cache, so activities built under the previous manager
 * are not returned again.
 */
using System.Collections.Generic;
using Peldevio.Utility.Collections;

namespace Peldevio.Activity
{
	public abstract class CachedActivityPool : IActivityPool
	{
		#region IActivityPool
		
		public abstract T ActivityForKey<T>(string key) where T : class, IActivity;
		public abstract IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step);
		public abstract IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step);

		private IActivityResultHistoryManager historyManager = null;

		public virtual IActivityResultHistoryManager HistoryManager 
		{
			get
			{
				return historyManager;
			}
			set
			{
				historyManager = value;
				// Activities keep the history they first got from a manager, so a new manager
				// needs fresh activities.
				keyToActivity.Clear();
			}
		}
		
		#endregion

		#region CachedActivityPool

		private Dictionary<string, IActivity> keyToActivity = new Dictionary<string, IActivity>();

		protected void CacheActivity(IActivity activity)
		{
			// Caching a second activity with the same Key replaces the first.
			keyToActivity[activity.Key] = activity;
		}

		protected IActivity CachedActivityForKey (string key)
		{
			// The indexer throws when the key is missing, so check CacheContainsActivityForKey
			// first.
			return keyToActivity[key];
		}
		
		protected bool CacheContainsActivityForKey (string key)
		{
			return keyToActivity.ContainsKey(key);
		}

		#endregion
	}
}
