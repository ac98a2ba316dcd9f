/*
 * Shows a list of activities as rows in a reusable scroll list and forwards a tapped row to
 * selectCallback. Setting Activities builds a new collection, which passes the chord limit and the
 * step test to each row, and each shown row redraws itself whenever its activity is performed.
 */
using System.Collections.Generic;
using Peldevio;
using Peldevio.Activity;
using UnityEngine;

namespace Melnovel
{
    public class ChordChangeExerciseExistingActivitiesPanel : BasicBehaviour
    {
        [SerializeField] private GameObject rowItemPrefab;
        [SerializeField] private ScrollList rowScrollList;
        public ActivityCellRenderer.ActivitySelectEvent selectCallback;
        public ChordChangeActivityRowCellRenderer.ActivityIsIncludedInStepDelegate activityIsIncludedInStepDelegate;
        public int maxNumberOfChordsInExercise;

        /// <summary>
        /// Each assignment builds a new collection, so selectCallback, the step delegate and the
        /// chord limit must be set before it to take effect.
        /// </summary>
        public IList<IActivity> Activities
        {
            get
            {
                return activities;
            }
            set
            {
                activities = value;
                GenerateScrollList();
            }
        }

        IList<IActivity> activities;
        ActivityRowCollection activityRowCollection;

        void GenerateScrollList()
        {
            activityRowCollection = new ActivityRowCollection
            {
                Data = Activities,
                ItemHeight = ChordChangeActivityCellRenderer.cellSize.height,
                ItemPrefab = rowItemPrefab,
                maxNumberOfChordsInExercise = maxNumberOfChordsInExercise
            };

            activityRowCollection.OnSelectedItem += (IScrollListItem item) =>
            {
                OnSelectedRow(item as ActivityCellRenderer);
            };
            activityRowCollection.activityIsIncludedInStep = activityIsIncludedInStepDelegate;
            rowScrollList.Collection = activityRowCollection;
        }

        void OnSelectedRow(ActivityCellRenderer cell)
        {
            if (selectCallback != null)
            {
                selectCallback(cell);
            }
        }

        class ActivityRowCollection : UniformScrollListCollection<IActivity>
        {

            public ChordChangeActivityRowCellRenderer.ActivityIsIncludedInStepDelegate activityIsIncludedInStep;
            public int maxNumberOfChordsInExercise;

            /// <summary>
            /// Subscribes the row to its activity so that performing it redraws the row;
            /// ReleaseItem removes this subscription again.
            /// </summary>
            protected override void AttachItem(IScrollListItem item, IActivity dataObj)
            {
                ChordChangeActivityRowCellRenderer cell = item as ChordChangeActivityRowCellRenderer;
                cell.maxNumberOfChordsInExercise = maxNumberOfChordsInExercise;
                dataObj.OnDidPerformActivity += cell.RenderActivity;
            }

            protected override void RenderItem(IScrollListItem item, IActivity dataObj)
            {
                ChordChangeActivityRowCellRenderer cell = item as ChordChangeActivityRowCellRenderer;
                cell.activityIsIncludedInStep = activityIsIncludedInStep;
                cell.RenderActivity(dataObj);
            }

            public override void ReleaseItem(IScrollListItem item)
            {
                ChordChangeActivityRowCellRenderer cell = item as ChordChangeActivityRowCellRenderer;
                // The activity is found by the item's position in Data, so the item must be
                // released before Data changes under it.
                Data[item.Position].OnDidPerformActivity -= cell.RenderActivity;
                base.ReleaseItem(item);
            }
        }
    }
}
