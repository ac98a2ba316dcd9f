using System;
using System.Collections.Generic;

namespace Peldevio
{
    public interface IProgressPath
    {
        Action<IProgressPathStep> OnCompletedActivityCountChanged { get; set; }

        IList<IProgressPathStep> Steps { get; }

        IProgressPathStep StepForUid(string uid);

        void CompletedActivityForUid(string uid, IActivity activity);
    }
}
