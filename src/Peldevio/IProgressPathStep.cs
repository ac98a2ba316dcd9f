using System;
using System.Collections.Generic;

namespace Peldevio
{
    public interface IProgressPathStep
    {
        string Uid { get; }
        int CompletedActivityCount { get; }
        IList<IActivity> CompletedActivities { get; }

        Action<IProgressPathStep> OnCompletedActivityCountChanged { get; set; }
    }
}
