using System;

namespace Peldevio
{
    /// <summary>
    /// An activity that adds a string Id to the base activity members.
    /// </summary>
    public interface ICustomSongActivity : IActivity, IEquatable<IActivity>
    {
        string Id { get; }
    }
}
