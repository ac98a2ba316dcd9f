/*
 * Renders one lesson step as a row in the lesson scroll list and reports taps on it. RenderStep
 * replaces the row's icon with a new instance of the prefab that matches the scheme type and fills
 * the three labels. It passes the step to a StepStatusDisplay on the same GameObject for the icons
 * and progress markers, then sets the content alpha, the background alpha and whether the editor
 * button is shown. OnClick forwards the tap to the inherited selection event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Peldevio;
using static Peldevio.ProgressManager;

namespace Melnovel {
    /** 
     * <summary>Encapsulates a single scroll list item view within the lesson scroll list.</summary>
     */
    public class LessonScrollListItem : EditableScrollListItem {
        /* Private Constants. */
        private const float UnlockedLessonContentAlpha = 1.0f;
        /// <summary>
        /// Content drops to this alpha when the step has no access or is held back by a locked
        /// stage dependency; otherwise it uses 1.0.
        /// </summary>
        private const float LockedLessonContentAlpha = 0.3f;
        /// <summary>
        /// Both background alphas are 0.5, so the background opacity is the same whether or not the
        /// step is complete.
        /// </summary>
        private const float IncompleteLessonBackgroundAlpha = 0.5f;
        private const float CompleteLessonBackgroundAlpha = 0.5f;

        /* Inspector settings. */
        [SerializeField]
        private GameObject icon;
        [SerializeField]
        private Text typeLabel;
        [SerializeField]
        private Text titleLabel;
        [SerializeField]
        private Text descriptionLabel;
        [SerializeField]
        private GameObject completionDisplay;
        [SerializeField]
        private Image background;
        [SerializeField]
        private CanvasGroup contentCanvasGroup;
        [SerializeField]
        private CanvasGroup backgroundCanvasGroup;
        [SerializeField]
        private Button editorButton;

        /// <summary>
        /// These prefabs are chosen by StepToIconPrefab; both video lesson kinds use
        /// iconPrefabVideo.
        /// </summary>
        [SerializeField]
        private GameObject iconPrefabCapoExercise;
        [SerializeField]
        private GameObject iconPrefabChordBeatExercise;
        [SerializeField]
        private GameObject iconPrefabFingerPickingExercise;
        [SerializeField]
        private GameObject iconPrefabImprovisation;
        [SerializeField]
        private GameObject iconPrefabOneMinuteChanges;
        [SerializeField]
        private GameObject iconPrefabSong;
        [SerializeField]
        private GameObject iconPrefabStrumming;
        [SerializeField]
        private GameObject iconPrefabVideo;

        /* Private members. */
        private GameObject currentIcon;

        /* Public setters & getters */
        public Color Color
        {
            get { return background.color; }
            set { background.color = value; }
        }

        private float ContentAlpha {
            get { return contentCanvasGroup.alpha; }
            set { contentCanvasGroup.alpha = value; }
        }

        private float BackgroundAlpha {
            get { return backgroundCanvasGroup.alpha; }
            set { backgroundCanvasGroup.alpha = value; }
        }

        public void RenderStep(IStep step) {
            /* Set up basic data. */
            Destroy(currentIcon);
            // The old icon is destroyed before the new prefab instance is parented under the icon
            // holder, and passing false keeps the prefab's local layout rather than its world
            // position. An unsupported scheme throws here, after the old icon has already been
            // removed.
            currentIcon = Instantiate(StepToIconPrefab(step.Scheme));
            currentIcon.transform.SetParent(icon.transform, false);
            typeLabel.text = StepToTypeName(step.Scheme).ToUpper();
            titleLabel.text = step.Scheme.Title;
            descriptionLabel.text = step.Scheme.Description;

            /* Handle step completion status. */
            var stepState = gameObject.GetComponent<StepStatusDisplay>();
            // Expects a StepStatusDisplay component on this same GameObject.
            stepState.RenderStep(step);

            /* Handle step locking. */
            ContentAlpha = step.Access == false || IsLockedByStage(step) ? LockedLessonContentAlpha : UnlockedLessonContentAlpha;

            /* Handle step background alpha. */
            BackgroundAlpha = step.IsComplete ? CompleteLessonBackgroundAlpha : IncompleteLessonBackgroundAlpha;

            /* Handle editor display. */
            editorButton.gameObject.SetActive(step.Access && step.IsComplete == false);
        }

        /* 
         * <summary>React to a touch to this scroll list item. Propagates event upward
         * to notify parents (preferrably a ScrollList) of this event.</summary>
         */
        public void OnClick() {
            if (OnUniformScrollListItemSelected != null) {
                OnUniformScrollListItemSelected(this);
            }
        }

        /* Private methods. */
        private string StepToTypeName(IProgressSchemeStep step) {
            // The checks run in order and the first matching interface wins, so a scheme that
            // implements both video interfaces is labelled "Chord video lesson".
            if (step is ICapoExerciseStep) return "Capo exercise";
            if (step is IChordBeatExerciseStep) return "Chord beat exercise";
            // Custom song schemes are labelled as improvisation, which matches the improvisation
            // icon StepToIconPrefab picks for them.
            if (step is ICustomSongExerciseStep) return "Improvisation exercise";
            if (step is IFingerPickingExerciseStep) return "Finger picking exercise";
            if (step is IOneMinuteChangesExerciseStep) return "One minute changes";
            if (step is ISongPlayExerciseStep) return "Song exercise";
            if (step is IStrummingExerciseStep) return "Strumming exercise";
            if (step is IChordVideoLessonStep) return "Chord video lesson";
            if (step is IVideoLessonStep) return "Video lesson";
            // This is reached only by scheme types that none of the checks match. StepToIconPrefab
            // uses the same list and runs first in RenderStep, so an unknown type fails there
            // before reaching this line.
            throw new IncompatibleStepException();
        }

        private GameObject StepToIconPrefab(IProgressSchemeStep step) {
            if (step is ICapoExerciseStep) return iconPrefabCapoExercise;
            if (step is IChordBeatExerciseStep) return iconPrefabChordBeatExercise;
            if (step is ICustomSongExerciseStep) return iconPrefabImprovisation;
            if (step is IFingerPickingExerciseStep) return iconPrefabFingerPickingExercise;
            if (step is IOneMinuteChangesExerciseStep) return iconPrefabOneMinuteChanges;
            if (step is ISongPlayExerciseStep) return iconPrefabSong;
            if (step is IStrummingExerciseStep) return iconPrefabStrumming;
            if (step is IChordVideoLessonStep) return iconPrefabVideo;
            if (step is IVideoLessonStep) return iconPrefabVideo;
            throw new IncompatibleStepException();
        }

        private bool IsLockedByStage(IStep step) {
            // A step can be held back by a stage only while it is locked itself; an unlocked step
            // returns false without looking at its dependencies.
            if (step.Unlocked == false) {
                foreach (var dependency in step.Dependencies) {
                    // Example: a locked step that depends on an unlocked exercise and a locked
                    // stage returns true and is dimmed. If its only locked dependencies are
                    // non-stage steps, it returns false and its content stays at full alpha, even
                    // though StepStatusDisplay still shows the lock icon.
                    if (dependency.Scheme is IStageStep && dependency.Unlocked == false) return true;
                }
            }
            return false;
        }
    }
}
