using System.Collections.Generic;

namespace Peldevio
{
    public interface IProgressSchemeStep
    {
        string Uid { get; }
        string Title { get; }
        string Description { get; }
        int RequiredActivityCount { get; }
        IList<string> Requirements { get; }
        IList<IProgressSchemeStep> Dependencies { get; }

        bool IsCompletingActivityResult(IActivity activity, IActivityResult result);
    }
}
