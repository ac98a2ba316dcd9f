using System.Collections.Generic;
using Peldevio.Activity;
using Peldevio;

namespace Melnovel
{
    /// <summary>
    /// Chooser controller for the one-minute chords exercise.
    /// </summary>
    public class OneMinuteChangesExerciseActivityChooserController : ChordChangeExerciseActivityChooserController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OneMinuteChangesExerciseActivityChooserController"/> class.
        /// </summary>
        public OneMinuteChangesExerciseActivityChooserController()
        {
        }

        /// <summary>
        /// Gets an accessor to the one-minute chords activities in this chooser controller.
        /// </summary>
        /// <value>An accessor to the one-minute chords activities in this chooser controller.</value>
        protected override ActivityAccessorDelegate ActivityAccessor
        {
            get { return key => activityPool.ActivityForKey<IOneMinuteChangesExerciseActivity>(key); }
        }

        /// <summary>
        /// Gets an accessor to the currently-existing, which is all of them, one-minute chords activities in this chooser controller.
        /// </summary>
        /// <value>An accessor to the currently-existing one-minute chords activities in this chooser controller.</value>
        protected override ExistingActivitiesAccessorDelegate ExistingActivitiesAccessor
        {
            get
            {
                return () =>
                {
                    IList<IChordChangeExerciseActivity> list = new List<IChordChangeExerciseActivity>();

                    foreach (var k in activityPool.HistoryManager.Keys<IOneMinuteChangesExerciseActivity>())
                    {
                        var a = ActivityAccessor(k);
                        list.Add(a as IChordChangeExerciseActivity);
                    }

                    return list;
                };
            }
        }

        /// <summary>
        /// Gets the maximum number of chords (two) the exercise should feature at once.
        /// </summary>
        /// <value>The maximum number of chords (two) the exercise should feature at once.</value>
        protected override int MaxNumberOfChordsInExercise
        {
            get { return 2; }
        }
    }
}
