using System;
using System.Collections.Generic;

namespace Peldevio
{
    /// <summary>
    /// An activity with a string Id, a list of chord names and a Song.
    /// </summary>
    public interface ISongPlayActivity : IActivity, IEquatable<IActivity>
    {
        string Id { get; }
        IList<string> Chords { get; }
        Song Song { get; }
    }
}
