/*
 * Gives out a mutable result history per activity, lists keys per activity type, and reports
 * history changes.
 */
using System;
using System.Collections.Generic;

namespace Peldevio
{
    public interface IActivityResultHistoryManager
    {
        Action<IActivityResultHistory> OnHistoryChanged { get; set; }

        IMutableActivityResultHistory HistoryForActivity(IActivity activity);

        IEnumerable<string> Keys<T>() where T : IActivity;
    }
}
