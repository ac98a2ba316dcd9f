using System;

namespace Peldevio
{
    /// <summary>
    /// An activity tied to one Pluck value, given as a string.
    /// </summary>
    public interface IFingerPickingExerciseActivity : IActivity, IEquatable<IActivity>
    {
        string Pluck { get; }
    }
}
