/*
 * Describes an activity: lifecycle callbacks around Perform, a title and description, a key, an
 * active flag, and its latest result plus the history of results.
 */
using System;
using System.Collections.Generic;

namespace Peldevio
{
    public interface IActivity : IEquatable<IActivity>
    {
        Action<IActivity> OnEnterActivity { get; set; }
        Action<IActivity> OnWillPerformActivity { get; set; }
        Action<IActivity> OnDidPerformActivity { get; set; }
        Action<IActivity> OnExitActivity { get; set; }

        string Title { get; }
        string Description { get; }

        void Perform();

        void Complete();

        IActivityResult Result { get; }

        IEnumerable<IActivityResult> History { get; }

        bool IsActive { get; set; }
        string Key { get; }
    }
}
