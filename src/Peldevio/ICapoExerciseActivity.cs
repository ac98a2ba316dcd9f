using System;

namespace Peldevio
{
    public interface ICapoExerciseActivity : IActivity, IEquatable<IActivity>
    {
    }
}
