using System.Collections.Generic;

namespace Peldevio
{
    /// <summary>
    /// An activity result history that also accepts new results through Push.
    /// </summary>
    public interface IMutableActivityResultHistory :IActivityResultHistory, IEnumerable<IActivityResult>, System.Collections.IEnumerable
    {
        void Push(IActivityResult result);
    }
}
