/*
 * Exposes the combined activity pool as a scene component. It forwards every query and the history
 * manager to one lazily created ActivityPool, and gives that pool's song play sub-pool the
 * serialized song catalog on Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using Peldevio;
using Peldevio.Activity;


namespace Melnovel
{
    public class ActivityPoolBehaviour : BasicActivityPoolBehaviour
    {

        [SerializeField]
        private SongCatalog songCatalog;

        private ActivityPool activityPool;

        public ActivityPool ActivityPool
        {
            get
            {
                // Created on first access, so Awake and the HistoryManager setter both find a pool
                // whichever runs first.
                if (activityPool == null)
                {
                    activityPool = new ActivityPool();
                }
                return activityPool;
            }
        }

        private IActivityResultHistoryManager historyManager;
        public override IActivityResultHistoryManager HistoryManager
        {
            get
            {
                return historyManager;
            }
            set
            {
                historyManager = value;
                // Forwarded on each assignment, which in turn reaches all sub-pools.
                this.ActivityPool.HistoryManager = this.HistoryManager;
            }
        }

        void Awake()
        {
            // Only the song play sub-pool is given the catalog.
            this.ActivityPool.SongPlayActivityPool.SongCatalog = songCatalog;
        }

        public override T ActivityForKey<T>(string key)
        {
            return this.ActivityPool.ActivityForKey<T>(key);
        }

        public override IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step)
        {
            return this.ActivityPool.ActivitiesForStep(step);
        }

        public override IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step)
        {
            return this.ActivityPool.ActivitiesUniverseForStep(step);
        }
    }
}
