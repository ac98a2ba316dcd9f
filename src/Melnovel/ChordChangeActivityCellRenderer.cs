/*
 * Draws one chord-change exercise cell: a background colour, a label with the chords-per-minute
 * score of the first history entry, and lock, forbidden or create icons. RenderAssesment, called
 * through the base RenderActivity, sorts the cell into a CellState using IsLocked, Chords and the
 * activity's history. UpdateView then toggles the icons, and UpdateColors picks colours for that
 * state, dimming the background when the cell is outside the current step. The owner must set
 * Chords, IsLocked and IsIncludedInCurrentStep before RenderActivity, because rendering reads them
 * at once.
 */
using System.Collections.Generic;
using Melnovel.Implementation;
using Peldevio.Activity;
using Peldevio.Utility.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovel
{
    public class ChordChangeActivityCellRenderer : ActivityCellRenderer
    {
        /// <summary>
        /// Visual states of a cell; each maps to icon visibility in UpdateView and a colour pair in
        /// UpdateColors.
        /// </summary>
        enum CellState
        {
            Creator,
            Disabled,
            Forbidden,
            Locked,
            Unrated,
            BadResult,
            MediumResult,
            GoodResult,
            ExcellentResult
        }

        //---------------------------------------------
        // Parameters
        //---------------------------------------------
        #region Parameters

        [Header("Colors")]
        public Color bgColorBad;
        public Color textColorBad;

        public Color bgColorMedium;
        public Color textColorMedium;

        public Color bgColorGood;
        public Color textColorGood;

        public Color bgColorExcellent;
        public Color textColorExcellent;

        public Color bgColorUnrated;
        public Color textColorUnrated;

        public Color bgColorLocked;
        public Color textColorDisabled;

        /// <summary>
        /// Background alpha for cells not included in the current step; included cells are drawn at
        /// full opacity.
        /// </summary>
        [SerializeField]
        private float notIncludedAlpha;

        #endregion

        //---------------------------------------------
        // Inspector-bound fields
        //---------------------------------------------
        #region Inspector-bound fields

        [SerializeField]
        private Text assessmentLabel;

        [SerializeField]
        private GameObject lockIcon;

        [SerializeField]
        private GameObject forbiddenIcon;

        [SerializeField]
        private GameObject createIcon;

        #endregion

        //---------------------------------------------
        // Private fields
        //---------------------------------------------
        #region Private fields
        public static Rect cellSize;
        bool isLocked = false;
        bool isIncludedInCurrentStep = false;
        CellState cellState;
        #endregion

        //---------------------------------------------
        // Accessors
        //--------------------------------------------- 
        #region Accessors
        public IList<string> Chords { get; set; }

        public bool IsLocked
        {
            get { return isLocked; }
            set { isLocked = value; }
        }

        public bool IsIncludedInCurrentStep
        {
            get { return isIncludedInCurrentStep; }
            set { isIncludedInCurrentStep = value; }
        }

        #endregion

        //---------------------------------------------
        // Rendering
        //--------------------------------------------- 
        #region Rendering
        protected override void RenderLabels()
        {

        }

        protected override void RenderAssesment()
        {
            // Locked is the starting state, so a locked cell keeps it and only has its label
            // cleared.
            cellState = CellState.Locked;
            if (!isLocked)
            {
                // A playable exercise needs an activity and at least two chords. Exactly one chord
                // shows the cell disabled; null or no chords shows it locked.
                if (Chords != null && Chords.Count > 1 && activity != null)
                {
                    if (!activity.History.IsEmpty())
                    {
                        // The first history entry supplies the score; e.g. 45 chords per minute
                        // shows "45" in the good colours.
                        var result = activity.History.First() as ChordChangeExerciseActivityResult;
                        assessmentLabel.text = string.Format("{0}", result.ChordsPerMinute);
                        cellState = ChordsPerMinuteToCellState(result.ChordsPerMinute);
                    }
                    else
                    {
                        // With no history the cell shows "0" in the unrated colours rather than
                        // going through the score thresholds.
                        assessmentLabel.text = "0";
                        cellState = CellState.Unrated;
                    }
                }
                else if (Chords != null && Chords.Count > 0)
                {
                    assessmentLabel.text = string.Empty;
                    cellState = CellState.Disabled;
                }
                else
                {
                    assessmentLabel.text = string.Empty;
                    cellState = CellState.Locked;
                }
            }
            else
            {
                assessmentLabel.text = string.Empty;
            }

            UpdateView();
        }

        /// <summary>
        /// Turns the cell into a placeholder for creating a new exercise: no label text, the create
        /// icon, and the unrated background with clear text.
        /// </summary>
        public void ShowCreator()
        {
            assessmentLabel.text = string.Empty;
            cellState = CellState.Creator;

            UpdateView();
        }

        #endregion

        //---------------------------------------------
        // State
        //---------------------------------------------
        #region State

        void UpdateView()
        {
            forbiddenIcon.SetActive(cellState == CellState.Forbidden);
            lockIcon.SetActive(cellState == CellState.Locked);
            createIcon.SetActive(cellState == CellState.Creator);

            UpdateColors();
        }

        void UpdateColors()
        {
            // These defaults stand in for any state the switch does not name.
            Color bgColor = bgColorUnrated;
            Color textColor = textColorUnrated;

            switch (cellState)
            {
                case CellState.Creator:
                    bgColor = bgColorUnrated;
                    textColor = Color.clear;
                    break;

                case CellState.Disabled:
                    bgColor = bgColorLocked;
                    textColor = Color.clear;
                    break;

                case CellState.Forbidden:
                    bgColor = bgColorLocked;
                    textColor = Color.clear;
                    break;

                case CellState.Locked:
                    bgColor = bgColorLocked;
                    textColor = Color.clear;
                    break;

                case CellState.Unrated:
                    bgColor = bgColorUnrated;
                    textColor = textColorUnrated;
                    break;

                case CellState.BadResult:
                    bgColor = bgColorBad;
                    textColor = textColorBad;
                    break;

                case CellState.MediumResult:
                    bgColor = bgColorMedium;
                    textColor = textColorMedium;
                    break;

                case CellState.GoodResult:
                    bgColor = bgColorGood;
                    textColor = textColorGood;
                    break;

                case CellState.ExcellentResult:
                    bgColor = bgColorExcellent;
                    textColor = textColorExcellent;
                    break;

                default:
                    break;
            }

            // Applied after the switch, so every state is dimmed the same way; e.g.
            // notIncludedAlpha 0.4 leaves a not-included locked cell at 40% opacity.
            bgColor.a = isIncludedInCurrentStep ? 1f : notIncludedAlpha;
            // Only unrated cells outside the current step switch to the disabled text colour;
            // other states keep theirs.
            textColor = (!isIncludedInCurrentStep && cellState == CellState.Unrated) ? textColorDisabled : textColor;

            // Colours go to the Image on this same GameObject, which must have one.
            gameObject.GetComponent<Image>().color = bgColor;
            assessmentLabel.color = textColor;
        }

        /// <summary>
        /// Thresholds are inclusive: 60 and up is excellent, 40 to 59 good, 20 to 39 medium, and
        /// anything lower, including 0 or negatives, is bad. For example, 39 is medium.
        /// </summary>
        static CellState ChordsPerMinuteToCellState(int cpm)
        {
            if (cpm >= 60)
            {
                return CellState.ExcellentResult;
            }
            else if (cpm >= 40)
            {
                return CellState.GoodResult;
            }
            else if (cpm >= 20)
            {
                return CellState.MediumResult;
            }
            else
            {
                return CellState.BadResult;
            }
        }

        #endregion
    }
}
