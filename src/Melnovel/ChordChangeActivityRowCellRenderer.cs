/*
 * Draws one row of the chord-change chooser: a strip of chord-name labels beside a single cell
 * created from a prefab. Initialize builds the labels and the cell once, sized from the shared
 * cellSize. It routes cell clicks into this row's OnClick, so the row raises the base selection
 * events. RenderActivity sets up and renders the child cell and right-aligns the chord names in
 * the labels. Reset turns the row into a create-new placeholder that shows instructions instead of
 * labels. Clicks on the label strip raise the separate OnActivityLabelSelect event.
 */
using System.Collections.Generic;
using Melnovel.Implementation;
using Peldevio.Activity;
using static Peldevio.ProgressManager;
using UnityEngine;
using UnityEngine.UI;
using Peldevio;

namespace Melnovel
{

    public class ChordChangeActivityRowCellRenderer : ActivityCellRenderer
    {

        //---------------------------------------------
        // Inspector-bound fields
        //---------------------------------------------
        #region Inspector-bound fields

        [SerializeField]
        private GameObject ActivityViewPrefab;

        [SerializeField]
        private GameObject LabelPrefab;

        [SerializeField]
        private GameObject LabelWrap;

        [SerializeField]
        private GameObject LabelsContainer;

        [SerializeField]
        private Text InstructionsText;

        [SerializeField]
        private GameObject ActivityCellContainer;

        [SerializeField]
        private Color creatorLabelColor;

        #endregion

        //---------------------------------------------
        // Callbacks
        //---------------------------------------------
        #region Callbacks
        public delegate bool ActivityIsIncludedInStepDelegate(IActivity activity);
        /// <summary>
        /// Must be assigned before any render; it is called on every render to decide whether the
        /// child cell is dimmed.
        /// </summary>
        public ActivityIsIncludedInStepDelegate activityIsIncludedInStep;
        #endregion

        //---------------------------------------------
        // Private fields
        //---------------------------------------------
        #region Private fields
        public int maxNumberOfChordsInExercise;
        List<Text> chordLabels;
        ChordChangeActivityCellRenderer activityCell;
        #endregion

        //---------------------------------------------
        // Accessors
        //---------------------------------------------
        #region Accessors
        public event ActivityCellRenderer.ActivitySelectEvent OnActivityLabelSelect;

        public ChordChangeActivityCellRenderer ActivityCell
        {
            get { return activityCell; }
        }
        #endregion
        //---------------------------------------------
        // Rendering
        //--------------------------------------------- 
        #region Rendering

        override public void RenderActivity(IActivity activity)
        {
            var chordActivity = activity as ChordChangeExerciseActivity;
            RenderActivity(activity, chordActivity.Chords, chordActivity.Chords, forbidden: false);
        }

        /// <summary>
        /// allChords fills the labels, while validChords decides the cell's state; forbidden drops
        /// the chords and locks the cell.
        /// </summary>
        public void RenderActivity(IActivity activity, IList<string> allChords, IList<string> validChords, bool forbidden)
        {
            // Must run before the child cell is touched; after the first call it returns at once.
            Initialize();
            base.RenderActivity(activity);

            activityCell.Chords = forbidden ? null : validChords;
            activityCell.IsLocked = forbidden;
            // Also called with a null activity, as Reset does, so the delegate must accept null.
            activityCell.IsIncludedInCurrentStep = activityIsIncludedInStep(activity);
            activityCell.RenderActivity(activity);

            // Each render shows the labels and hides the instructions; Reset reverses this
            // afterwards.
            SetLabelState(false);
            var numberOfChords = allChords == null ? 0 : allChords.Count;
            // Chords are right-aligned: with 4 labels and chords C and G there are 2 extra labels,
            // so labels 0 and 1 are blank and labels 2 and 3 show C and G. With more chords than
            // labels the offset turns negative and the leading chords are skipped.
            var numberOfExtraLabels = chordLabels.Count - numberOfChords;
            for (var i = 0; i < chordLabels.Count; ++i)
            {
                chordLabels[i].text = (i < numberOfExtraLabels) ? string.Empty : allChords[i - numberOfExtraLabels];
            }
        }

        /// <summary>
        /// Renders a null activity with "-" in every label and no valid chords, then gives the
        /// child cell the creator look.
        /// </summary>
        public void Reset()
        {
            var list = new List<string>();
            for (var i = 0; i < maxNumberOfChordsInExercise; ++i)
                list.Add("-");
            RenderActivity(null, list, null, forbidden: false);
            // Must follow RenderActivity, which leaves the cell Locked because its chords are
            // null; ShowCreator replaces that state.
            activityCell.ShowCreator();
            
            // Shows the instructions in place of the labels RenderActivity just showed, and tints
            // the placeholder labels with creatorLabelColor.
            SetLabelState(showInstructions: true);
            for (var i = 0; i < chordLabels.Count; ++i)
                chordLabels[i].color = creatorLabelColor;
        }

        protected override void RenderLabels()
        {
        }

        protected override void RenderAssesment()
        {
        }

        #endregion

        //---------------------------------------------
        // Initialization
        //--------------------------------------------- 
        #region Initialization
        void Initialize()
        {
            // The child cell doubles as the initialized flag.
            if (this.activityCell != null)
                return;

            chordLabels = new List<Text>();
            for (var i = 0; i < maxNumberOfChordsInExercise; ++i)
                chordLabels.Add(InstantiateWithParent(LabelPrefab, LabelsContainer).GetComponent<Text>());

            // fill Label wrap
            var labelspacing = 15.0f;
            var w = ChordChangeActivityCellRenderer.cellSize.width;
            var h = ChordChangeActivityCellRenderer.cellSize.height;
            var labelsWidth = LabelWrap.gameObject.transform.parent.GetComponent<RectTransform>().rect.width;
            // Label wrap width is the parent's width minus the cell width minus 15 of spacing;
            // e.g. a parent 600 wide and a cell 120 wide leave 465.
            LabelWrap.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, labelsWidth - w - labelspacing);
            gameObject.GetComponent<LayoutElement>().preferredHeight = h;

            var activityCell = InstantiateWithParent(ActivityViewPrefab, ActivityCellContainer);
            activityCell.GetComponent<LayoutElement>().preferredWidth = w;
            this.activityCell = activityCell.GetComponent<ChordChangeActivityCellRenderer>();
            // The cell's click feeds this row's OnClick, so selection listeners receive the row,
            // not the child cell.
            this.activityCell.OnActivitySelect += OnCellClick;
        }

        #endregion

        //---------------------------------------------
        // Lifecycle
        //--------------------------------------------- 
        #region Lifecycle
        public void OnCellClick(ActivityCellRenderer cell)
        {
            OnClick();
        }

        public void OnLabelsClick()
        {
            if (OnActivityLabelSelect != null)
            {
                OnActivityLabelSelect(this);
            }
        }

        #endregion

        //---------------------------------------------
        // State
        //---------------------------------------------
        #region State

        public void ShowLabels()
        {
            LabelWrap.SetActive(true);
        }

        public void HideLabels()
        {
            LabelWrap.SetActive(false);
        }

        void SetLabelState(bool showInstructions)
        {
            InstructionsText.gameObject.SetActive(showInstructions);
            LabelsContainer.SetActive(!showInstructions);
        }

        GameObject InstantiateWithParent(GameObject prefab, GameObject parent)
        {
            var instance = Instantiate(prefab);
            // worldPositionStays false keeps the prefab's local layout values under the new
            // parent.
            instance.transform.SetParent(parent.transform, worldPositionStays: false);
            return instance;
        }

        #endregion
    }

}
