/*
 * Builds and refreshes the basic chord-change matrix, a triangular grid where each cell stands for
 * one pair of chords taken from labelContents. CreateMatrix runs once and gives each cell its
 * chord pair and the selection callback. UpdateMatrix then resolves each cell's activity, locks
 * cells whose chords are not available, and highlights cells and row labels that belong to the
 * current step. A helper text can be shown for a fixed time.
 */
using System.Collections.Generic;
using System.Linq;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Utility.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovel
{
    public class ChordChangeExerciseBasicPanel : BasicBehaviour
    {
        [SerializeField] private GameObject activityViewPrefab;
        [SerializeField] private GameObject labelPrefab;
        [SerializeField] private GameObject activityViewsMatrixColumnPrefab;
        [SerializeField] private GameObject activityViewsContainer;
        [SerializeField] private GameObject verticalLabelsContainer;
        [SerializeField] private GameObject horizontalLabelsContainer;
        [SerializeField] private Text helperText;
        [SerializeField] private Color labelBasicColor;
        [SerializeField] private Color labelHighlightColor;
        [SerializeField] public string[] labelContents;
        public ChordChangeExerciseActivityChooserController.ActivityAccessorDelegate getActivityForKey;

        List<ChordChangeActivityCellRenderer> cells;
        List<Text> verticalLabels;
        /// <summary>
        /// Records which activity each cell is listening to, so that refreshing a cell adds a new
        /// listener only when its activity changes.
        /// </summary>
        readonly Dictionary<ChordChangeActivityCellRenderer, IActivity> cellActivities = new Dictionary<ChordChangeActivityCellRenderer, IActivity>();

        readonly float helperTextVisibleDuration = 4f;
        IList<string> availableChords;
        IList<string> stepChords;

        /// <summary>
        /// The chord lists may have been set before the matrix existed, when UpdateMatrix returned
        /// early, so they are applied again once the cells are created.
        /// </summary>
        public void DisplayActivities(IList<IActivity> activities, ActivityCellRenderer.ActivitySelectEvent selectCallback)
        {
            CreateMatrix(selectCallback);
            UpdateAvailableChords(availableChords);
            UpdateStepChords(stepChords);
        }

        public void UpdateAvailableChords(IList<string> availableChords)
        {
            this.availableChords = availableChords;
            UpdateMatrix ();
        }

        public void UpdateStepChords(IList<string> stepChords)
        {
            this.stepChords = stepChords;
            UpdateMatrix ();
        }

        /// <summary>
        /// Does nothing until CreateMatrix has run; a null chord list leaves the matching lock or
        /// step state on the cells unchanged.
        /// </summary>
        void UpdateMatrix()
        {
            if(cells == null) {
                return;
            }
            // Update cells
            foreach (var cell in cells)
            {
                RefreshCellActivity(cell);
                // Mark the button as locked when the required chord is not available.
                if(availableChords != null)
                {
                    var isLocked = false;
                    foreach (var chord in cell.Chords)
                    {
                        if(!availableChords.Contains(chord))
                        {
                            isLocked = true;
                            break;
                        }
                    }
                    cell.IsLocked = isLocked;
                }
                if(stepChords != null)
                {
                    // A cell belongs to the current step when the last of its chords, its column
                    // label, is a step chord.
                    var lastChord = cell.Chords.Last();
                    cell.IsIncludedInCurrentStep = stepChords.Contains(lastChord);
                }
                // Get the view to reset its placement and appearance.
                cell.RenderActivity (cell.Activity);
            }
            // Update labels
            foreach (var label in verticalLabels)
            {
                label.color = (stepChords != null && stepChords.Contains(label.text)) ? labelHighlightColor : labelBasicColor;
            }
        }

        /// <summary>
        /// For n labels this makes n - 1 columns, and column i1 pairs label i1-1 with each label
        /// from i1 onward. For example, labels [A, B, C] give column A with cells A-B and A-C, and
        /// column B with cell B-C. Each cell takes 1/(n-1) of the container in each direction.
        /// </summary>
        void CreateMatrix(ActivityCellRenderer.ActivitySelectEvent selectCallback)
        {

            if(cells != null)
            {
                // Already done.
                return;
            }
            cells = new List<ChordChangeActivityCellRenderer>();
            verticalLabels = new List<Text>();
            // Fill the container with cells.
            var cellHeight = activityViewsContainer.transform.GetComponent<RectTransform>().rect.height / (labelContents.Length - 1);
            var cellWidth = activityViewsContainer.transform.GetComponent<RectTransform>().rect.width / (labelContents.Length - 1);
            // - for every first label.
            for (int i1 = 1; i1 < labelContents.Length; i1++)
            {
                // Create the horizontal label cell.
                var horizontalLabel = InstantiateWithParent(labelPrefab, horizontalLabelsContainer).GetComponent<Text>();
                horizontalLabel.text = labelContents[i1 - 1];
                // Create the vertical label cell.
                var verticalLabel = InstantiateWithParent(labelPrefab, verticalLabelsContainer).GetComponent<Text>();
                verticalLabel.text = labelContents[i1];
                verticalLabels.Add(verticalLabel);
                //Create matrix row.
                var containerColumn = InstantiateWithParent(activityViewsMatrixColumnPrefab, activityViewsContainer);
                // Propagate the non-diagonal elements of the matrix.
                for (int i2 = i1; i2 < labelContents.Length; i2++)
                {
                    //Create columns cells.
                    var instance = InstantiateWithParent(activityViewPrefab, containerColumn);
                    // Add missing view component to set the size.
                    instance.GetComponent<LayoutElement>().preferredHeight = cellHeight;
                    instance.GetComponent<LayoutElement>().preferredWidth = cellWidth;
                    // This shared static size is also read by the advanced panel and the list rows
                    // when they size the creator and list items.
                    ChordChangeActivityCellRenderer.cellSize = new Rect (0,0, cellWidth, cellHeight);
                    // Create the cell.
                    List<string> keys = new List<string>();
                    keys.Add(labelContents[i1 - 1]);
                    keys.Add(labelContents[i2]);
                    var cell = instance.GetComponents<ChordChangeActivityCellRenderer>().First();
                    cell.Chords = keys;
                    RefreshCellActivity(cell);
                    cell.OnActivitySelect += selectCallback;
                    cells.Add(cell);
                }
            }
        }

        /// <summary>
        /// The key uses sorted chords, so a pair matches the advanced panel's keys whatever order
        /// its labels come in.
        /// </summary>
        void RefreshCellActivity(ChordChangeActivityCellRenderer cell)
        {
            IActivity activity = getActivityForKey(string.Join(",", cell.Chords.Sorted().ToArray()));
            cell.RenderActivity(activity);
            IActivity previous;
            if (cellActivities.TryGetValue(cell, out previous) && previous == activity)
            {
                return;
            }
            cellActivities[cell] = activity;
            // Listen to the activity for updating the colors
            activity.OnDidPerformActivity += (IActivity a) =>
            {
                if (cellActivities[cell] == activity)
                {
                    cell.RenderActivity(activity);
                }
            };
        }

        /// <summary>
        /// Cancelling before Invoke restarts the timer, so the text stays for the full four seconds
        /// after the latest call. The string must match the HideHelperText method name.
        /// </summary>
        public void ShowHelperText(string text)
        {
            helperText.text = text;
            helperText.gameObject.SetActive(true);
            CancelInvoke("HideHelperText");
            Invoke("HideHelperText", helperTextVisibleDuration);
        }

        public void HideHelperText()
        {
            helperText.gameObject.SetActive(false);
        }

        GameObject InstantiateWithParent(GameObject prefab, GameObject parent)
        {
            var instance = Instantiate(prefab);
            instance.transform.SetParent(parent.transform, false);
            return instance;
        }

    }
}
