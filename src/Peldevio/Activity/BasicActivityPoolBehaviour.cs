/*
 * An activity pool that is also a model behaviour. Subclasses supply the lookup by key and by
 * progress step, and this class only stores the HistoryManager assigned to it.
 */
using System.Collections.Generic;
using Peldevio.Utility.Collections;

namespace Peldevio.Activity
{
	public abstract class BasicActivityPoolBehaviour : BasicModelBehaviour, IActivityPool
	{
        #region BasicActivityPoolBehaviour

        public abstract T ActivityForKey<T>(string key) where T : class, IActivity;
        public abstract IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step);
        public abstract IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step);

        #endregion

        #region IActivityPool

        public virtual IActivityResultHistoryManager HistoryManager { get; set; }

        #endregion
    }
}
