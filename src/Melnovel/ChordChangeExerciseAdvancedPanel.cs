/*
 * Drives the advanced chord-change panel, where the user builds a custom exercise from several
 * chords instead of picking a cell from the basic matrix. CreatePanels runs once and builds a
 * creator row, one ValuePicker per allowed chord, and the scroll list of earlier extended
 * activities. Picker choices go through UpdatePickerValidity, which turns them into a sorted
 * comma-joined key, fetches the activity for it through getActivityForKey and shows it in the
 * creator row. Chord lists arrive through UpdateAvailableChords and UpdateStepChords and refill
 * the pickers. Performing any listed or created activity refreshes the list and resets the
 * creator.
 */
using System.Collections.Generic;
using System.Linq;
using Peldevio;
using Peldevio.Activity;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovel
{
    public class ChordChangeExerciseAdvancedPanel : BasicBehaviour
    {
        [SerializeField] private GameObject ActivityViewRowPrefab;
        [SerializeField] private GameObject ValuePickerPrefab;
        [SerializeField] private GameObject ActivityViewsContainer;
        [SerializeField] private GameObject PickersContainer;
        [SerializeField] private GameObject CreatorContainer;
        [SerializeField] private Button ClosePickersButton;
        [SerializeField] private ChordChangeExerciseExistingActivitiesPanel existingActivitiesPanel;
        [SerializeField] private GameObject existingActivitiesEmptyListMessage;
        [SerializeField] private ScrollRect mainScroller;
        [SerializeField] public string[] chordNames;
        /// <summary>
        /// Maps a sorted, comma-joined chord key to its activity; it must be assigned before the
        /// user picks two valid chords.
        /// </summary>
        public ChordChangeExerciseActivityChooserController.ActivityAccessorDelegate getActivityForKey;

        /// <summary>
        /// Must be assigned before DisplayActivities or UpdateStepChords, since
        /// UpdateExistingActivities calls it unguarded.
        /// </summary>
        public ChordChangeExerciseActivityChooserController.ExistingActivitiesAccessorDelegate getExistingActivities;

        public ChordChangeExerciseAdvancedPanel.UpdateLastPerformedActivityDelegate
            onUpdateLastPerformedActivity;

        /// <summary>
        /// Sets how many pickers are created and is copied to the creator row and the list panel,
        /// so it must be set before the first DisplayActivities call.
        /// </summary>
        public int maxNumberOfChordsInExercise = 3;

        ActivityCellRenderer.ActivitySelectEvent selectCallback;
        List<ValuePicker> valuePickers;
        ChordChangeActivityRowCellRenderer creatorRow;
        IActivity currentActivity;
        /// <summary>
        /// When true the third picker offers only "-" and no picker gets the leading "-" choice.
        /// </summary>
        bool isBasicStep = true;
        IList<string> requiredStepChords;
        IList<string> optionalStepChords;
        IList<string> availableChords;

        /// <summary>
        /// Stores the callback that later receives the selected activity cell, builds the panels on
        /// the first call, and refills the list of earlier activities.
        /// </summary>
        public void DisplayActivities(IList<IActivity> activities, ActivityCellRenderer.ActivitySelectEvent selectCallback)
        {
            this.selectCallback = selectCallback;
            CreatePanels();
            UpdateExistingActivities();
        }

        /// <summary>
        /// Only refills picker values; nothing happens to them until CreatePanels has made the
        /// pickers and step chords are known.
        /// </summary>
        public void UpdateAvailableChords(IList<string> availableChords)
        {
            this.availableChords = availableChords;
            UpdatePickerContents();
            HidePickers();
        }

        /// <summary>
        /// Required chords also decide which listed activities count as part of the step, so the
        /// list is refreshed along with the pickers.
        /// </summary>
        public void UpdateStepChords(IList<string> requiredStepChords, IList<string> optionalStepChords, bool isBasicStep)
        {
            this.requiredStepChords = requiredStepChords;
            this.optionalStepChords = optionalStepChords;
            this.isBasicStep = isBasicStep;
            UpdateExistingActivities();
            UpdatePickerContents();
            HidePickers();
        }

        /// <summary>
        /// Row renderers wrap an inner activity cell, and the callback receives that inner cell
        /// rather than the row itself.
        /// </summary>
        public void OnActivitySelected(ActivityCellRenderer row)
        {
            var activityCell = row is ChordChangeActivityRowCellRenderer ? (row as ChordChangeActivityRowCellRenderer).ActivityCell : row;
            selectCallback(activityCell);
            HidePickers();
        }

        public void OnDidPerformActivity(IActivity activity)
        {
            // Show the activity in the list of existing activities.
            UpdateExistingActivities();
            // Reset for next time.
            ResetCreator();
        }

        /// <summary>
        /// Returns true when the activity contains at least one required step chord, for example
        /// chords [C, G] against required [G, Am]; it returns false for a null activity or before
        /// step chords have been set.
        /// </summary>
        public bool ActivityIsIncludedInStep(IActivity activity)
        {
            if (activity == null || requiredStepChords == null)
            {
                return false;
            }

            var chordActivity = activity as IChordChangeExerciseActivity;
            foreach (var chord in requiredStepChords)
            {
                if (chordActivity.Chords.Contains(chord))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Guarded by creatorRow, so later calls return at once and listeners are never added
        /// twice.
        /// </summary>
        void CreatePanels()
        {
            if(creatorRow != null)
            {
                // Already done.
                return;
            }
            // Create the panel with button and labels.
            creatorRow = InstantiateWithParent(ActivityViewRowPrefab, CreatorContainer).GetComponent<ChordChangeActivityRowCellRenderer>();
            creatorRow.maxNumberOfChordsInExercise = maxNumberOfChordsInExercise;
            creatorRow.activityIsIncludedInStep = ActivityIsIncludedInStep;
            creatorRow.OnActivitySelect += OnCreatorClick;
            creatorRow.OnActivityLabelSelect += OnCreatorLabelsClick;
            CreatorContainer.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ChordChangeActivityCellRenderer.cellSize.height);
            // Create the pickers.
            valuePickers = new List<ValuePicker>();
            // One picker per chord slot, in order; the picker's index later decides which values
            // it offers.
            for (int i = 0; i < maxNumberOfChordsInExercise; i++)
            {
                var picker = InstantiateWithParent(ValuePickerPrefab, PickersContainer).GetComponent<ValuePicker>();
                valuePickers.Add(picker);
                picker.onSelected.AddListener(OnPickerSelect);
            }
            UpdatePickerContents();
            // Adjust picker container size to not overlap creator button.
            var horizontalPadding = 15;
            var creatorWidth = ChordChangeActivityCellRenderer.cellSize.width;
            var totalWidth = (PickersContainer.gameObject.transform.parent as RectTransform).rect.width;
            PickersContainer.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, totalWidth - creatorWidth - horizontalPadding);
            // Set the close button click method.
            ClosePickersButton.onClick.AddListener(OnClosePickersButtonClick);
            // Create the activity view scroll list.
            existingActivitiesPanel.maxNumberOfChordsInExercise = maxNumberOfChordsInExercise;
            existingActivitiesPanel.selectCallback = OnActivitySelected;
            existingActivitiesPanel.activityIsIncludedInStepDelegate = ActivityIsIncludedInStep;
            // Initial state.
            HidePickers();
            ResetCreator();
        }

        /// <summary>
        /// Builds the list from the activities whose chords include at least one chord outside
        /// BasicChords, newest first, and shows the empty message when none qualify.
        /// </summary>
        void UpdateExistingActivities()
        {
            IList<IActivity> activities = new List<IActivity>();
            foreach (var activity in getExistingActivities())
            {
                // Only get the extended chord change activities (anything dealing 
                // with non-basic chords)
                var containsExtendedChords = false;
                foreach (var chord in activity.Chords)
                {
                    if (!IsBasicChord(chord))
                    {
                        containsExtendedChords = true;
                        break;
                    }
                }
                if (!containsExtendedChords)
                {
                    continue;
                }
                // Removing the handler before adding it keeps one subscription per activity even
                // though this runs on every refresh.
                activity.OnDidPerformActivity -= OnDidPerformActivity;
                activity.OnDidPerformActivity += OnDidPerformActivity;
                activities.Add(activity);
            }
            existingActivitiesPanel.activityIsIncludedInStepDelegate = ActivityIsIncludedInStep;
            // The order is reversed so that the last activity returned is shown at the top.
            existingActivitiesPanel.Activities = activities.Reverse().ToList();
            existingActivitiesEmptyListMessage.SetActive(activities.Count == 0);
        }

        bool IsBasicChord(string chord)
        {
            return ChordChangeExerciseActivityChooserController.BasicChords.Contains(chord);
        }

        /// <summary>
        /// An empty creator opens the pickers; once the picked chords resolve to an activity, a
        /// click selects it like any listed row.
        /// </summary>
        void OnCreatorClick(ActivityCellRenderer creatorCell)
        {
            // When there are no created activity, just show the pickers.
            if (creatorCell.Activity == null)
            {
                ShowPickers();
            }
            // When an activity is created, call the standard click function.
            else
            {
                OnActivitySelected(creatorCell);
            }
        }

        void OnCreatorLabelsClick(ActivityCellRenderer creatorRow)
        {
            ShowPickers();
        }

        void OnClosePickersButtonClick()
        {
            HidePickers();
        }

        void OnPickerSelect(string selectedValue)
        {
            UpdatePickerValidity();
        }

        /// <summary>
        /// A picker with no current item, or one that repeats a label chosen by an earlier picker,
        /// makes the choice invalid, and that repeated item is disabled. "-" goes into allContents
        /// for display but not into the key. For example, pickers G, C, "-" give contents [G, C],
        /// which is sorted and joined as "C,G" for getActivityForKey.
        /// </summary>
        void UpdatePickerValidity()
        {
            // Update picker validity, get selected picker content and update the creator.
            List<string> contents = new List<string>();
			List<string> allContents = new List<string>();
            var isNotValid = false;
            foreach (var picker in valuePickers)
            {
				if (picker.CurrentValueItem != null)
				{
					var alreadySelected = contents.Contains(picker.CurrentValueItem.Label);
					picker.CurrentValueItem.Enabled = !alreadySelected;
					isNotValid = isNotValid || alreadySelected;
					if (picker.CurrentValueItem.Label != "-" && !alreadySelected) {
						contents.Add (picker.CurrentValueItem.Label);
					}
					allContents.Add (picker.CurrentValueItem.Label);
				}
                else
                {
                    isNotValid = true;
                }
            }
            // Unsubscribe to the previous activity.
            if (currentActivity != null)
            {
                currentActivity.OnDidPerformActivity -= OnDidPerformActivity;
            }
            currentActivity = null;
            // At least two distinct real chords are needed, so a single chord plus "-" leaves the
            // creator with no activity.
            if (!isNotValid && contents.Count >= 2)
            {
                contents.Sort();
                currentActivity = getActivityForKey(string.Join(",", contents.ToArray()));
                // Subscribe to the new activity.
                currentActivity.OnDidPerformActivity += OnDidPerformActivity;
            }
            // Update the creator.
            creatorRow.RenderActivity (currentActivity, allContents, contents, isNotValid);
            // Hide the pickers if the creator is shown.
            if (!PickersContainer.activeSelf)
            {
                HidePickers();
            }
        }

        /// <summary>
        /// Clears every picker and the creator row; it needs CreatePanels to have run first, since
        /// valuePickers is null before that.
        /// </summary>
        void ResetCreator()
        {
            foreach (ValuePicker picker in valuePickers)
            {
                picker.Reset();
            }
            creatorRow.Reset();
        }

        /// <summary>
        /// The list and the outer scroller are turned off while picking so that only the pickers
        /// respond to input.
        /// </summary>
        void ShowPickers()
        {
            PickersContainer.SetActive(true);
            // The `Close` button is put in pickers to share the same placement.
            ClosePickersButton.gameObject.SetActive(true);
            // Hide labels while picking.
            creatorRow.HideLabels();
            existingActivitiesPanel.gameObject.SetActive(false);
            mainScroller.enabled = false;
            UpdatePickerValidity();
        }

        /// <summary>
        /// Does nothing before CreatePanels. After closing the pickers it keeps the user's choice
        /// only when some picker after the first holds a value other than its first one; otherwise,
        /// for example with the second and third pickers still on "-", the creator is reset.
        /// </summary>
        void HidePickers(){
            if(creatorRow == null) return;
            PickersContainer.SetActive(false);
            // The `Close` button is put in pickers to share the same placement.
            ClosePickersButton.gameObject.SetActive(false);
            // Restore labels.
            creatorRow.ShowLabels();
            existingActivitiesPanel.gameObject.SetActive(true);
            mainScroller.enabled = true;
            for (int i = 1; i < valuePickers.Count; i++)
            {
                var picker = valuePickers[i];
                if (picker.CurrentValueItem != null && picker.CurrentValueItem.Label != picker.Values.First())
                {
                    return;
                }
            }
            // Reset the picker.
            ResetCreator();
        }

        /// <summary>
        /// The first picker always offers the required step chords. The others offer "-" (only with
        /// more than two pickers in a non-basic step), then the required chords, then the optional
        /// chords that are also available. For example, required [C], optional [G, D], available
        /// [C, G], in a non-basic step with three pickers, gives "-", C, G. Until available chords
        /// are known, only "-" and the required chords are offered.
        /// </summary>
        void UpdatePickerContents()
        {
            if(valuePickers == null || requiredStepChords == null){
                return;
            }

            var first = valuePickers.Count > 2 && !isBasicStep ? new List<string> { "-" } : new List<string>();
            var second = first.Concat(requiredStepChords).ToList();
            var third = availableChords == null ?
                second :
                second.Concat(optionalStepChords.ToList().Intersect(availableChords).ToList()).Distinct().ToList();

            for (int i = 0; i < valuePickers.Count; i++)
            {
                if(i == 0) {  // First picker -> required step chords.
                    valuePickers[i].Values = requiredStepChords;
                } else if (i == 2 && isBasicStep) { // Third picker -> nothing.
                    valuePickers[i].Values = new List<string> { "-" };
                } else {
                    valuePickers[i].Values = third;
                    
                }
            }
        }

        /// <summary>
        /// Parents without keeping world position, so the instance keeps the prefab's local layout
        /// inside the container.
        /// </summary>
        GameObject InstantiateWithParent(GameObject prefab, GameObject parent)
        {
            var instance = Instantiate(prefab);
            instance.transform.SetParent(parent.transform, false);
            return instance;
        }

        public delegate void UpdateLastPerformedActivityDelegate(IActivity activity);
    
    }
}
