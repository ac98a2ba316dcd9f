using System;

namespace Peldevio
{
    /// <summary>
    /// An activity that carries a single Strum value, shaped like the strum practice activity.
    /// </summary>
    public interface IStrummingExerciseActivity : IActivity, IEquatable<IActivity>
    {
        Strum Strum { get; }
    }
}
