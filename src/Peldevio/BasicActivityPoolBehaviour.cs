/*
 * Abstract behaviour-based activity pool with a settable history manager; subclasses supply lookup
 * by key and the activities, and the full set of activities, for a progress step.
 */
using System.Collections.Generic;

namespace Peldevio {
    public abstract class BasicActivityPoolBehaviour : BasicModelBehaviour, IActivityPool {
        public virtual IActivityResultHistoryManager HistoryManager { get; set; }

        public abstract T ActivityForKey<T>(string key) where T : class, IActivity;
        public abstract IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step);
        public abstract IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step);
    }
}
