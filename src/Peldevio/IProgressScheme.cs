using System.Collections.Generic;

namespace Peldevio
{
    public interface IProgressScheme
    {
        IList<IProgressSchemeStep> Steps { get; }
    }
}
