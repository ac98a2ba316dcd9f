/*
 * Base chooser for chord-change exercises. It shows activities in a basic panel and an advanced
 * panel and controls what a tap on them does. Subclasses supply an activity lookup by key, a list
 * of existing activities and a chord limit, which Awake passes to the chooser panel. Setting Step
 * pushes the step's chords into both panels. DidAppear decides from the step whether the advanced
 * page is unlocked and keeps that flag per exercise type in PlayerProfile, so once it is set it
 * stays set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Peldevio.Activity;
using static Peldevio.ProgressManager;
using Peldevio.Utility.Collections;
using UnityEngine;
using Peldevio;

using Extensions = Peldevio.Utility.Extensions;

namespace Melnovel
{
    public abstract class ChordChangeExerciseActivityChooserController : ActivityChooserController
    {
        public delegate IChordChangeExerciseActivity ActivityAccessorDelegate(string key);
        public delegate IList<IChordChangeExerciseActivity> ExistingActivitiesAccessorDelegate();
        /// <summary>
        /// A step counts as basic only if every chord it requires is in this set.
        /// </summary>
        public static readonly HashSet<string> BasicChords = new HashSet<string> { "A", "E", "D", "Am", "Dm", "Em", "G", "C" };

        // Fields
        [SerializeField]
        private ChordChangeExerciseActivityChooserPanel chooserPanel;

        // Exercise id 
        [SerializeField]
        private int exerciseType;

        // Flag for hidden advanced panel
        private bool advancedPanelActivated = false;
        /// <summary>
        /// Built in Awake from exerciseType and used by both ReadAdvancedPanelActivated and
        /// WriteAdvancedPanelActivated.
        /// </summary>
        private string advancedPanelActivatedSerialisationKey;

        // Available chords
        private IList<string> availableChords = new List<string>();

        // Properties
        public ChordChangeExerciseActivityChooserPanel ChooserPanel
        {
            get { return chooserPanel; }
        }

        protected abstract ActivityAccessorDelegate ActivityAccessor { get; }

        protected abstract ExistingActivitiesAccessorDelegate ExistingActivitiesAccessor { get; }

        protected abstract int MaxNumberOfChordsInExercise { get; }

        protected override bool AutoSelectActivity { get { return false; } }

        // Events
        public void OnAvailableChordsChanged(IList<string> availableChords)
        {
            // Replaces the list that the tap handler checks against. Until the first call the list
            // is empty, so a tap on any cell with chords gets the unlock hint.
            this.availableChords = availableChords;

            ChooserPanel.basicPanel.UpdateAvailableChords(availableChords);
            ChooserPanel.advancedPanel.UpdateAvailableChords(availableChords);
        }

        // Properties
        public override IStep Step
        {
            get { return base.Step; }
            set
            {
                base.Step = value;

                // A null step, or a scheme that is not a ChordChangeExerciseStep, yields empty
                // lists, which clears the step chords in both panels.
                ChordChangeExerciseStep chordChangeExerciseStep = (value != null) ? value.Scheme as ChordChangeExerciseStep : null;

                IList<string> requirementChords = (chordChangeExerciseStep != null) ? chordChangeExerciseStep.RequirementChords : new List<string>();
                IList<string> optionalChords = (chordChangeExerciseStep != null) ? chordChangeExerciseStep.OptionalChords : new List<string>();
                ChooserPanel.basicPanel.UpdateStepChords(requirementChords);
                // The advanced panel is also told whether the step is basic.
                ChooserPanel.advancedPanel.UpdateStepChords(requirementChords, optionalChords, IsBasicChordChangeStep(value));
            }
        }


        // Life cycle
        protected override void Awake()
        {
            base.Awake();

            // Runs after base.Awake. The abstract properties let each subclass's lookups and chord
            // limit reach the shared panel.
            ChooserPanel.getActivityForKey = ActivityAccessor;
            ChooserPanel.getExistingActivities = ExistingActivitiesAccessor;
            ChooserPanel.advancedPanel.maxNumberOfChordsInExercise = MaxNumberOfChordsInExercise;

            this.advancedPanelActivatedSerialisationKey = "advancedPanelActivated" + exerciseType;
            ReadAdvancedPanelActivated();
        }


        // Interface
        protected override void ResetActivities(IList<IActivity> activities) { }

        /// <summary>
        /// Both panels receive the same list and the same tap handler.
        /// </summary>
        protected override void RenderActivities(IList<IActivity> activities)
        {
            ChooserPanel.basicPanel.DisplayActivities(activities, OnActivityCellTap);
            ChooserPanel.advancedPanel.DisplayActivities(activities, OnActivityCellTap);
        }

        protected override void OnActivityCellTap(ActivityCellRenderer cell)
        {
            // The cell is expected to be a ChordChangeActivityCellRenderer.
            ChordChangeActivityCellRenderer renderer = cell as ChordChangeActivityCellRenderer;

            // Test available chords
            if (!availableChords.ContainsAll(renderer.Chords))
            {
                // The missing chords keep the cell's order. For example, chords Am, F, G with only
                // Am available give "the F and G chords" in the hint.
                List<string> unavailableChords = new List<string>(renderer.Chords);
                unavailableChords.RemoveAll(delegate (string chord) { return availableChords.Contains(chord); });

                ChooserPanel.basicPanel.ShowHelperText("This exercise will unlock when you learn " + ComposeChordPhrase(unavailableChords) + " on the learning path.");

            }
            // Transfer response to local onTap event
            else if (!renderer.IsIncludedInCurrentStep && !IsCompletedChordChangeExerciseActivity(renderer.Activity))
            {
                // Reached when all chords are available but the exercise is outside the current
                // step and has no result of 20 or more chords per minute.
                ChooserPanel.basicPanel.ShowHelperText("This exercise does not belong to the lesson.");
            }
            else
            {
                // The first branch has already ruled out missing chords, so this reports true
                // here.
                onUnlockedChanged.Invoke(availableChords.ContainsAll(renderer.Chords));

                // A cell without an activity is resolved by a key made of its chords sorted and
                // joined with commas, so the same chord set always gives the same key.
                OnSelectedActivity(renderer.Activity ?? ActivityAccessor(Extensions.Join(",", renderer.Chords.Sorted())));
            }
        }

        public override void WillAppear()
        {
            base.WillAppear();

            // Clear helper text
            ChooserPanel.basicPanel.HideHelperText();
        }

        public override void DidDisappear()
        {
            base.DidDisappear();
        }

        public override void DidAppear()
        {
            base.DidAppear();

            // Example: with the stored flag false and a step that requires F, the step is not
            // basic, so the flag becomes true, is saved, the paginator is shown and page 1 opens.
            // Page 0 is the basic page.
            bool isBasicChordChangeStep = IsBasicChordChangeStep(Step);

            advancedPanelActivated = advancedPanelActivated || !isBasicChordChangeStep;
            WriteAdvancedPanelActivated();

            SetAdvandedChordsPageActive(advancedPanelActivated);

            ShowPage(isBasicChordChangeStep ? 0 : 1);
        }

        private void SetAdvandedChordsPageActive(bool isEnabled)
        {
            // When the advanced page is locked, the paginator is hidden and the main scroller is
            // disabled.
            chooserPanel.paginator.gameObject.SetActive(isEnabled);
            chooserPanel.mainScroller.enabled = isEnabled;
        }

        private void ShowPage(int pageIndex)
        {
            chooserPanel.paginator.ShowPage(pageIndex);
        }

        private void ReadAdvancedPanelActivated()
        {
            // Defaults to false when no value has been stored yet.
            advancedPanelActivated = PlayerProfile.GetBool(advancedPanelActivatedSerialisationKey, false);
        }

        private void WriteAdvancedPanelActivated()
        {
            PlayerProfile.SetBool(advancedPanelActivatedSerialisationKey, advancedPanelActivated);
        }


        // Methods
        public static bool IsBasicChordChangeStep(IStep step)
        {
            // A null step or another scheme type returns false; a chord-change step with no
            // required chords returns true.
            if (step != null && step.Scheme is ChordChangeExerciseStep)
            {
                ChordChangeExerciseStep chordChangeExerciseStep = step.Scheme as ChordChangeExerciseStep;

                foreach (string chord in chordChangeExerciseStep.RequirementChords)
                    if (!BasicChords.Contains(chord))
                        return false;

                return true;
            }

            return false;
        }

        static string ComposeChordPhrase(List<string> chords)
        {
            // No chords give an empty string, one gives "the Am chord", and three give "the A, D
            // and E chords".
            return chords.Count > 1 ? string.Format("the {0} chords", ComposeListPhrase(chords)) :
                chords.Count == 1 ? string.Format("the {0} chord", chords.First()) :
                string.Empty;
        }

        static string ComposeListPhrase(List<string> list)
        {
            return list.Count > 1 ? Extensions.Join(", ", list.GetRange(0, list.Count - 1)) + " and " + list.Last() :
            list.Count == 1 ? list.First() :
                string.Empty;
        }

        private static bool IsCompletedChordChangeExerciseActivity(IActivity activity)
        {
            // Returns true when any history entry reached 20 or more chords per minute, which is
            // the lowest target in the chord-beat table; a null activity or an empty history
            // returns false.
            if (activity == null)
                return false;

            foreach (var result in activity.History)
                if ((result as Melnovel.Implementation.ChordChangeExerciseActivityResult).ChordsPerMinute >= 20)
                    return true;

            return false;
        }
    }
}
