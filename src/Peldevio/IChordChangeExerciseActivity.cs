/*
 * An activity that exposes a list of chord names as strings.
 */
using System;
using System.Collections.Generic;

namespace Peldevio
{
    public interface IChordChangeExerciseActivity : IActivity, IEquatable<IActivity>
    {
        IList<string> Chords { get; }
    }
}
