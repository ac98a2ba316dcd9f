using System;

namespace Peldevio
{
    /// <summary>
    /// An activity tied to a single chord, given as a string.
    /// </summary>
    public interface IChordPracticeActivity : IActivity, IEquatable<IActivity>
    {
        string Chord { get; }
    }
}
