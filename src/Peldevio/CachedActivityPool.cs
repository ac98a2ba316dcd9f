/*
 * Abstract activity pool that keeps activities in a dictionary by key for subclasses to reuse.
 * Assigning HistoryManager empties that cache, so activities cached under the previous manager are
 * not returned afterwards.
 */
using System.Collections.Generic;

namespace Peldevio {
    public abstract class CachedActivityPool : IActivityPool {
        private IActivityResultHistoryManager historyManager;
        private Dictionary<string, IActivity> keyToActivity = new Dictionary<string, IActivity>();

        public virtual IActivityResultHistoryManager HistoryManager {
            get {
                return historyManager;
            }
            set {
                historyManager = value;
                keyToActivity.Clear();
            }
        }

        public abstract T ActivityForKey<T>(string key) where T : class, IActivity;
        public abstract IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step);
        public abstract IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step);

        protected void CacheActivity(IActivity activity) {
            // A later activity with the same key replaces the earlier one.
            keyToActivity[activity.Key] = activity;
        }

        protected IActivity CachedActivityForKey(string key) {
            // Throws KeyNotFoundException for a key that is not cached; check
            // CacheContainsActivityForKey first.
            return keyToActivity[key];
        }

        protected bool CacheContainsActivityForKey(string key) {
            return keyToActivity.ContainsKey(key);
        }
    }
}
