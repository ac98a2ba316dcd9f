using System;

namespace Peldevio
{
    /// <summary>
    /// An activity that adds a string Id, shaped like the custom song activity.
    /// </summary>
    public interface IVideoActivity : IActivity, IEquatable<IActivity>
    {
        string Id { get; }
    }
}
