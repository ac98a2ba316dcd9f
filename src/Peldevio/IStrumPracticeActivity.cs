using System;

namespace Peldevio
{
    /// <summary>
    /// An activity that carries a single Strum value alongside the base members.
    /// </summary>
    public interface IStrumPracticeActivity : IActivity, IEquatable<IActivity>
    {
        Strum Strum { get; }
    }
}
