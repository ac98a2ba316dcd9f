/*
 * Finds activities by key or by progress-scheme step, and exposes a settable result-history
 * manager.
 */
using System.Collections.Generic;

namespace Peldevio
{
    public interface IActivityPool
    {
        IActivityResultHistoryManager HistoryManager { get; set; }

        T ActivityForKey<T>(string key) where T : class, IActivity;
        IEnumerable<IActivity> ActivitiesForStep(IProgressSchemeStep step);
        IEnumerable<IActivity> ActivitiesUniverseForStep(IProgressSchemeStep step);
    }
}
