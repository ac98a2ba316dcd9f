/*
 * Groups the chooser's basic and advanced panels, paginator and main scroll view, and hands
 * data-access delegates down to the sub-panels. The setters are write-only: getActivityForKey goes
 * to both panels, getExistingActivities only to the advanced one. Both panels must therefore be
 * assigned before either delegate is set.
 */
using Peldevio;
using Peldevio.Activity;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovel
{
    public class ChordChangeExerciseActivityChooserPanel : BasicBehaviour
    {
        //---------------------------------------------
        // Inspector-bound fields
        //---------------------------------------------
        #region Inspector-bound fields

        [SerializeField]
        public ChordChangeExerciseBasicPanel basicPanel;

        [SerializeField]
        public ChordChangeExerciseAdvancedPanel advancedPanel;

        [SerializeField]
        public PaginatorController paginator;

        [SerializeField]
        public ScrollRect mainScroller;

        #endregion

        //---------------------------------------------
        // Accessors
        //---------------------------------------------
        #region Accessors

        public ChordChangeExerciseActivityChooserController.ActivityAccessorDelegate getActivityForKey
        {
            set
            {
                basicPanel.getActivityForKey = value;
                advancedPanel.getActivityForKey = value;
            }
        }

        public ChordChangeExerciseActivityChooserController.ExistingActivitiesAccessorDelegate getExistingActivities
        {
            set
            {
                advancedPanel.getExistingActivities = value;
            }
        }

        #endregion
    }
}
