/*
 * Runs the learning-path screen: it restores saved progress and history strings from a persistent
 * backup into PlayerPrefs, sets up path, history and scheme serializers on those two keys, and on
 * Start runs a migration before loading. DisplayProgress receives the ordered steps, splits them
 * into a stage list and a lesson list, and binds two scroll lists that keep each other's selection
 * and scroll position in step through two position maps. In editing mode the user can unlock a
 * lesson by having every earlier activity given a generated completing result. Leaving editing
 * with changes serializes and backs up the data, while UndoEditing reloads the saved state
 * instead. Completion of chord lessons and capo exercises is re-raised as events, and the nested
 * ProgressAccess class gates steps by premium and subscription requirements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Peldevio;
using Peldevio.Activity;
using static Peldevio.ProgressManager;
using Peldevio.Serializer;
using Peldevio.Utility;
using Peldevio.Utility.Collections;
using Peldevio.Utility.Collections.Linq;
using UnityEngine;
using UnityEngine.Events;
using I2.Loc;

namespace Melnovel
{
    /// <summary>
    /// Progress Controller.
    /// </summary>
    public class ProgressController : BasicProgressController
    {
        /// <summary>
        /// Progress path PlayerPrefs key.
        /// </summary>
        public const string ProgressPathPlayerPrefsKey = "melnovel.progress.Path";

        /// <summary>
        /// History PlayerPrefs key.
        /// </summary>
        public const string HistoryPlayerPrefsKey = "melnovel.progress.History";

        /// <summary>
        /// The height of the stage item.
        /// </summary>
        private const float StageItemHeight = 72.0f;
        
        /// <summary>
        /// The height of the lesson item.
        /// </summary>
        private const float LessonItemHeight = 90.0f;

        /// <summary>
        /// The height of the group item.
        /// </summary>
        private const float GroupItemHeight = 45.0f;

        /// <summary>
        /// The height of the purchase item.
        /// </summary>
        private const float PurchaseItemHeight = 160.0f;

        /// <summary>
        /// The height of the finish item.
        /// </summary>
        private const float FinishItemHeight = 180.0f;

        /// <summary>
        /// Added to the lesson list's scroll position before flooring, so the highlighted stage
        /// follows the row one and a half rows past the top of the view rather than the top row
        /// itself.
        /// </summary>
        private const float LessonAutoStageOffset = 1.5f;

        /// <summary>
        /// Stage row that is selected each time DisplayProgress builds the lists.
        /// </summary>
        private const int InitialStageIndex = 0;

        /// <summary>
        /// Backing field for Editing, compared before any change so its events only fire on a real
        /// transition.
        /// </summary>
        private bool editing = false;

        /// <summary>
        /// Text of this asset is handed to the scheme deserializer in Awake, so it must be assigned
        /// in the inspector.
        /// </summary>
        [Header("Scheme")]
        [SerializeField]
        private TextAsset schemeDefinition;

        [Header("Catalog")]
        [SerializeField]
        private SongCatalog songCatalog;

        [Header("Stages")]
        [SerializeField]
        private ScrollList stageScrollList;
        [SerializeField]
        private GameObject stageViewPrefab;
        /// <summary>
        /// Indexed by StageIndexForStep to tint lesson rows, so it needs an entry for every stage
        /// index that a shown lesson can map to.
        /// </summary>
        [SerializeField]
        private Color[] stageColors;

        [Header("Lessons")]
        [SerializeField]
        private ScrollList lessonScrollList;
        [SerializeField]
        private GameObject lessonViewPrefab;
        [SerializeField]
        private GameObject groupViewPrefab;
        [SerializeField]
        private GameObject purchaseItemViewPrefab;
        [SerializeField]
        private GameObject finishViewPrefab;

        /// <summary>
        /// Raised with the current chord list and capo state after each progress change and again
        /// whenever a relevant step completes.
        /// </summary>
        [Header("State")]
        public UnityEventWithStringList onEnabledChordsChanged;
        public UnityEventWithBool onEnabledCapoChanged;

        [Header("Editing")]
        public UnityEventWithBool onEditingChanged;
        public UnityEventWithBool onEditedStateChanged;

        /// <summary>
        /// Requires the lesson scroll list to hold a LessonCollection, which DisplayProgress sets,
        /// because the setter casts it to push the new mode into the rows.
        /// </summary>
        public bool Editing
        {
            get
            {
                return this.editing;
            }

            set
            {
                if (value != this.editing) {
                    this.editing = value;
                    // The event fires and the collection switches mode before any pending edits
                    // are applied.
                    this.onEditingChanged.Invoke(this.editing);
                    ((LessonCollection)this.lessonScrollList.Collection).Editing = value;

                    // Edits are written only when leaving editing mode with IsEdited set, and the
                    // flag is then cleared on both entering and leaving.
                    if (!value && this.IsEdited) {
                        this.ApplyEditing();
                    }
                    this.IsEdited = false;

					if (value) {
	                    this.ProgressAnalytics.OnProgressEditingBegin();
					} else {
	                    this.ProgressAnalytics.OnProgressEditingEnd();
					}
                }
            }
        }

        private bool isEdited = false;
        /// <summary>
        /// The setter raises onEditedStateChanged on every assignment, including one that leaves
        /// the value unchanged.
        /// </summary>
        private bool IsEdited
        {
            get
            {
                return this.isEdited;
            }

            set
            {
                this.isEdited = value;
                this.onEditedStateChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Created in Awake and disabled during unlock coroutines so that the completions they
        /// generate are not reported one by one.
        /// </summary>
        private ProgressAnalytics ProgressAnalytics
        { get; set; }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected override void Awake()
        {
            // The base Awake runs first because ActivityPool, read below, is used by the
            // serializers.
            base.Awake();

            if (PersistentString.HasPermission) {
                var progressPath = PersistentString.Recall(ProgressPathPlayerPrefsKey);
                var history = PersistentString.Recall(HistoryPlayerPrefsKey);

                // A backup string is copied into PlayerPrefs only when PlayerPrefs has no value
                // under that key and the backup is not empty, so an existing PlayerPrefs value is
                // never overwritten.
                if (!PlayerPrefs.HasKey(ProgressPathPlayerPrefsKey) && !String.IsNullOrEmpty(progressPath)) {
                    Log.Message("Restore progress path from persistent backup");
                    PlayerPrefs.SetString(ProgressPathPlayerPrefsKey, progressPath);
                }

                if (!PlayerPrefs.HasKey(HistoryPlayerPrefsKey) && !String.IsNullOrEmpty(history)) {
                    Log.Message("Restore activity history from persistent backup");
                    PlayerPrefs.SetString(HistoryPlayerPrefsKey, history);
                }
            } else {
                // Without backup permission nothing is restored, and a dismiss-only overlay asks
                // the user to grant storage access.
                Log.Message("Persistent backup permission denied.");
                OverlayController.Instance.ShowOverlay(
                    type: OverlayType.Standard,
                    name: "enable_storage_popup",
                    description: "Please enable storage permission in your Anroid device settings:\n\nOpen Settings and select Apps / Melnovel Guitar / Permissions and enable Storage",
                    title: string.Empty,
                    confirmButtonText: "OK",
                    subButtonText: string.Empty,
                    showCloseButton: false,
                    onConfirmButtonPressed: new Action(() =>
                        {
                            OverlayController.Instance.Dismiss();
                        }));
            }

            ProgressManager.Access = new ProgressAccess();

            // Path and history serializers and deserializers share the keys above, and the path
            // and history deserializers also share the base class's activity pool, so what is
            // written here is what Load reads back.
            this.PathSerializer = new ProgressPathSerializer() {
				PlayerPrefsKey = ProgressPathPlayerPrefsKey,
				ActivityPool = this.ActivityPool
			};
            this.PathDeserializer = new ProgressPathDeserializer() {
				PlayerPrefsKey = ProgressPathPlayerPrefsKey,
				ActivityPool = this.ActivityPool
			};

            this.HistoryManagerSerializer = new ActivityResultHistoryManagerSerializer() {
				PlayerPrefsKey = HistoryPlayerPrefsKey
			};
            this.HistoryManagerDeserializer = new ActivityResultHistoryManagerDeserializer() {
				PlayerPrefsKey = HistoryPlayerPrefsKey,
				ActivityPool = this.ActivityPool
			};

            this.SchemeDeserializer = new ProgressSchemeDeserializer() {
				SchemeDefinition = this.schemeDefinition.text
			};

            // Analytics needs the manager and the stage lookup to describe steps, and it is told
            // about steps the base class refuses for lack of access.
            this.ProgressAnalytics = new ProgressAnalytics();
            ProgressAnalytics.ProgressManager = this.ProgressManager;
            ProgressAnalytics.StageIndexForStep = this.StageIndexForStep;
            this.onAccessDeniedForStep.AddListener(ProgressAnalytics.OnBlockedStep);
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        private void Start()
        {
            // The migration callback writes both migrated values through the serializers only when
            // both are present, and then loads, so Load reads any migrated data rather than the
            // older stored strings.
            ProgressMigration.Process(this.SchemeDeserializer, this.songCatalog, (progressPath, history) =>
            {
                if (progressPath != null && history != null)
                {
                    this.PathSerializer.Serialize(progressPath);
                    this.HistoryManagerSerializer.Serialize(history);
                }
                
                this.Load();
            });            
            
            // Sets the diary manager's current chord level to Advanced once at start.
            GuitarDiaryManager.Instance().SetCurrentChordLevel(ChordLevel.Advanced, false);
        }

        /// <summary>
        /// Load this instance.
        /// </summary>
        public void Load()
        {
            // Dropping the scroll listener and both collections first stops the old position maps
            // and step lists from being used while the new load runs.
            this.lessonScrollList.onValueChanged.RemoveAllListeners();

            this.stageScrollList.Collection = null;
            this.lessonScrollList.Collection = null;

            // Starts the base class's load coroutine with a null argument.
            StartCoroutine(this.PerformLoad(null));
        }

        public void ResetProgress()
        {
            // Asks for confirmation and changes nothing if the user cancels.
            OverlayController.Instance.ShowOverlay(type: OverlayType.Standard,
                                                         name: "learning_path_reset_popup",
                                                         description: "Learning path reset will erase your current progress and exercise history.\n\nAre you sure?",
                                                         title: string.Empty,
                                                         confirmButtonText: "Erase progress",
                                                         subButtonText: "Cancel",
                                                         showCloseButton: false,
                                                         onConfirmButtonPressed: new Action(() =>
                                                                                    {
                                                                                        // Editing is switched off first; if edits were
                                                                                        // pending this writes and backs them up, but the
                                                                                        // deletions that follow remove those writes again.
                                                                                        this.Editing = false;

                                                                                        PlayerPrefs.DeleteKey(ProgressPathPlayerPrefsKey);
                                                                                        PlayerPrefs.DeleteKey(HistoryPlayerPrefsKey);

                                                                                        // Backup copies are removed only when permission is
                                                                                        // granted, mirroring how Awake and BackupProgress
                                                                                        // use them.
                                                                                        if (PersistentString.HasPermission)
                                                                                        {
                                                                                            PersistentString.Remove(ProgressPathPlayerPrefsKey);
                                                                                            PersistentString.Remove(HistoryPlayerPrefsKey);
                                                                                        }

                                                                                        // Self-assessment data is cleared together with the
                                                                                        // path and history.
                                                                                        var SAManager = SelfAssessmentManager.Instance;
                                                                                        SAManager.Clear();

                                                                                        this.ProgressAnalytics.OnProgressEditingReset();
                                                                                        // Reloading after the keys are gone rebuilds the
                                                                                        // path from the scheme with no stored progress.
                                                                                        this.Load();
                                                                                        OverlayController.Instance.Dismiss();
                                                                                    }),
                                                         onSubButtonPressed: new Action(() =>
                                                                                    {
                                                                                        OverlayController.Instance.Dismiss();
                                                                                    }));
        }

        /// <summary>
        /// Throws away unapplied edits by reloading the stored state; editing mode stays on, and
        /// the new lesson collection picks it up from Editing in DisplayProgress.
        /// </summary>
        public void UndoEditing()
        {
            ProgressAnalytics.OnProgressEditingCancel();
            this.Load();
            // Cleared after Load so the edited indicator turns off even though editing mode
            // continues.
            this.IsEdited = false;
        }

        /// <summary>
        /// Last lesson unlocked by UnlockLessonCoroutine, passed to analytics on apply; unlocking a
        /// stage does not change it.
        /// </summary>
        IStep editingUnlockStep;
        public void ApplyEditing()
        {
            // History and path are serialized before BackupProgress so that the backup copies the
            // strings just written to PlayerPrefs.
            this.SerializeHistory();
            this.SerializePath();
            this.BackupProgress();

            ProgressAnalytics.OnProgressEditingApply(this.editingUnlockStep);
        }

        /// <summary>
        /// Load the specified progress.
        /// </summary>
        /// <param name="progress">Progress.</param>
        public override void DisplayProgress(IList<IStep> steps)
        {
            // A list of steps [L1, L2, S1, L3, S2], where S marks a stage step, gives stageSteps
            // [S1, S2] and lessonSteps [S1, L1, L2, S2, L3]; each stage row comes first and is
            // followed by the non-stage steps seen since the previous stage.
            var stageSteps = new List<IStep>();
            var lessonSteps = new List<IStep>();

            // stageToLessonPosition maps a stage Uid to its row in lessonSteps (S1 to 0, S2 to 3),
            // and lessonToStagePosition maps every step Uid to the index of its stage (L1, L2 and
            // S1 to 0; L3 and S2 to 1).
            var stageToLessonPosition = new Dictionary<string, int>();
            var lessonToStagePosition = new Dictionary<string, int>();
            var stagePosition = 0;
            var lessonPosition = 0;
            var tempLessonGroup = new List<IStep>();

            // Non-stage steps after the last stage step stay in tempLessonGroup and are not added
            // to lessonSteps.
            foreach (var step in steps)
            {
                if (step.Scheme is IStageStep)
                {
                    stageSteps.Add(step);
                    lessonSteps.Add(step);
                    lessonSteps.AddRange(tempLessonGroup);
                    tempLessonGroup.Clear();

                    // stagePosition still holds the lesson-list count from before this stage was
                    // added, which is the row this stage step now occupies.
                    stageToLessonPosition[step.
                        Scheme.Uid] = stagePosition;

                    stagePosition = lessonSteps.Count;
                }
                else
                {
                    tempLessonGroup.Add(step);
                }

                // Written before lessonPosition is incremented, so a stage maps to its own index
                // and pending lessons map to the stage that follows them.
                lessonToStagePosition[step.Scheme.Uid] = lessonPosition;

                if (step.Scheme is IStageStep)
                {
                    lessonPosition++;
                }
            }

            var lessonCollection = new LessonCollection {
                Data = lessonSteps,
                LessonItemPrefab = this.lessonViewPrefab,
                GroupItemPrefab = this.groupViewPrefab,
                PurchaseItemPrefab = this.purchaseItemViewPrefab,
                FinishItemPrefab = this.finishViewPrefab
            };
            // A purchase row has no step of its own, so selecting it opens the step in the row
            // after it.
            lessonCollection.OnSelectedItem += (item) =>
            {
                if (item is PurchaseScrollListItem)
                {
                    this.OnSelectedStep(lessonSteps[item.Position + 1]);
                }
                else
                {
                    this.OnSelectedStep(lessonSteps[item.Position]);
                }
            };

            // Stage rows are left untinted, and every other row takes the colour of the stage that
            // StageIndexForStep finds for it.
            lessonCollection.ColorForStep = (step) =>
            {
                return step.Scheme is IStageStep ? Color.clear : this.stageColors[this.StageIndexForStep(step)];
            };
            // Unlocking from a lesson row goes through OnUnlockLesson, which completes every step
            // up to and including that row.
            lessonCollection.OnEditAction = this.OnUnlockLesson;
            // The new collection starts in the current mode, so a reload during editing keeps rows
            // editable.
            lessonCollection.Editing = Editing;

            this.lessonScrollList.Collection = lessonCollection;

            var stageCollection = new StageCollection {
                Data = stageSteps,
                ItemHeight = StageItemHeight,
                ItemPrefab = this.stageViewPrefab
            };
            // Selecting a stage highlights it and scrolls the lesson list to that stage's row, so
            // ScrollPosition is measured in rows.
            stageCollection.OnSelectedItem += (item) =>
            {
                this.stageScrollList.SelectedPosition = item.Position;
                this.lessonScrollList.ScrollPosition = stageToLessonPosition[stageSteps[item.Position].Scheme.Uid];
            };

            this.stageScrollList.Collection = stageCollection;

            // Cleared again so that a repeated DisplayProgress does not stack scroll handlers
            // bound to older lists.
            this.lessonScrollList.onValueChanged.RemoveAllListeners();
            this.lessonScrollList.onValueChanged.AddListener((value) =>
            {
                var oldPosition = this.stageScrollList.SelectedPosition;
                // With ScrollPosition 2.6 this gives floor(4.1) = 4, row L3 in the example above,
                // which maps to stage 1; the clamp keeps the index inside the list at both ends.
                var scrolledLessonPosition = (Mathf.FloorToInt(this.lessonScrollList.ScrollPosition + LessonAutoStageOffset)).Clamp(0, lessonSteps.Count - 1);
                var newStagePosition = lessonToStagePosition[lessonSteps[scrolledLessonPosition].Scheme.Uid];

                // The stage list is only touched when the derived stage differs, so ordinary
                // scrolling within one stage does not reselect it.
                if (newStagePosition != oldPosition)
                {
                    this.stageScrollList.SelectedPosition = newStagePosition;
                    this.stageScrollList.EnsureVisiblePosition(newStagePosition);
                }
            });
            
            this.stageScrollList.SelectedPosition = InitialStageIndex;

            // Registered on every display; the handler removes itself after running once.
            Peldevio.Monetization.PurchasingManager.OnPurchasingSucceeded.AddListener(UpdateItemsAtCurrentPosition);
        }

        // This is a poor man's hack to trigger refreshing of the entire
        // learning path right after purchase completion.
        private void UpdateItemsAtCurrentPosition()
        {
            // Assigns the current scroll position back to itself and makes no other change.
            var currentScrollPosition = lessonScrollList.ScrollPosition;
            lessonScrollList.ScrollPosition = currentScrollPosition;
            Peldevio.Monetization.PurchasingManager.OnPurchasingSucceeded.RemoveListener(UpdateItemsAtCurrentPosition);
        }

        /// <summary>
        /// Raises the progress changed event.
        /// </summary>
        public override void OnProgressChanged()
        {
            // The base update runs first so that ProgressManager.Steps is current before it is
            // handed to analytics and scanned below.
            base.OnProgressChanged();

            this.ProgressAnalytics.Steps = this.ProgressManager.Steps;

            // Each chord lesson's completion re-raises the full enabled chord list, which is
            // rebuilt from all completed chord lessons each time.
            foreach (var step in this.Steps<IChordVideoLessonStep>()) {
                step.OnCompletedStep += (s) =>
                {
                    Log.Message("Enabled chords changed to " + Peldevio.Utility.Extensions.Join(", ", this.EnabledChords, null) + " by completing step " + step.Scheme.Title);
                    this.onEnabledChordsChanged.Invoke(this.EnabledChords);
                };
            }

            foreach (var step in this.Steps<ICapoExerciseStep>()) {
                step.OnCompletedStep += (s) =>
                {
                    Log.Message("Enabled capo");
                    this.onEnabledCapoChanged.Invoke(this.IsCapoEnabled);
                };
            }

            // Both events are raised once straight away so listeners match the loaded state
            // without waiting for a completion.
            this.onEnabledChordsChanged.Invoke(this.EnabledChords);
            this.onEnabledCapoChanged.Invoke(this.IsCapoEnabled);
        }

        /// <summary>
        /// Copies each key's current PlayerPrefs string to the persistent backup; a key absent from
        /// PlayerPrefs leaves its backup as it was, and nothing happens without permission.
        /// </summary>
        public void BackupProgress() {
            if (PersistentString.HasPermission) {
                if (PlayerPrefs.HasKey(ProgressPathPlayerPrefsKey)) {
                    Log.Message("Backing up progress path");
                    PersistentString.Store(ProgressPathPlayerPrefsKey, PlayerPrefs.GetString(ProgressPathPlayerPrefsKey));
                }

                if (PlayerPrefs.HasKey(HistoryPlayerPrefsKey)) {
                    Log.Message("Backing up activity history");
                    PersistentString.Store(HistoryPlayerPrefsKey, PlayerPrefs.GetString(HistoryPlayerPrefsKey));
                }
            }
        }

        /// <summary>
        /// Capo counts as enabled as soon as any capo exercise step is complete.
        /// </summary>
        private bool IsCapoEnabled
        {
            get
            {
                var completed = this.CompletedSteps<ICapoExerciseStep>();
                return !completed.IsEmpty();
            }
        }

        private IList<string> EnabledChords
        {
            get
            {
                // A and D are always enabled, even with no completed lessons.
                List<string> names = new List<string>();
                names.Add("A");
                names.Add("D");

                // Chords are appended in path order with duplicates kept, so a chord taught by two
                // completed lessons appears twice.
                foreach (var step in this.CompletedSteps<IChordVideoLessonStep>())
                {
                    names.AddRange((step.Scheme as IChordVideoLessonStep).Chords);
                }

                // Callers get a read-only wrapper over a list built fresh on each read.
                return names.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns the index of the first stage that is the step itself or lists it as a
        /// dependency; in the example, with S1 depending on L1 and L2, L3 resolves to stage 1
        /// through S2.
        /// </summary>
        private int StageIndexForStep(IStep step)
        {
            // The stage list is rebuilt from all steps on every call, so callers inside loops
            // rescan the whole path each time.
            var stageSteps = new List<IStep>(this.Steps<IStageStep>());

            for (var i = 0; i < stageSteps.Count; i++)
            {
                if (step == stageSteps[i] || stageSteps[i].Dependencies.Contains(step))
                {
                    return i;
                }
            }
            
            // A step that belongs to no stage gets the stage count, one past the last valid index.
            return stageSteps.Count;
        }

        /// <summary>
        /// Lazy filter over Steps, so completion is checked when the sequence is enumerated, not
        /// when it is created.
        /// </summary>
        private IEnumerable<IStep> CompletedSteps<T>() where T : class, IProgressSchemeStep
        {
            foreach (var step in this.Steps<T>())
            {
                if (step.IsComplete)
                {
                    yield return step;
                }
            }
        }

        /// <summary>
        /// Yields the manager's steps whose scheme is of type T, in path order.
        /// </summary>
        private IEnumerable<IStep> Steps<T>() where T : class, IProgressSchemeStep
        {
            foreach (var step in this.ProgressManager.Steps)
            {
                var schemeStep = step.Scheme as T;

                if (schemeStep != null)
                {
                    yield return step;
                }
            }
        }

        private void OnUnlockStage(EditableScrollListItem item)
        {
            this.StartCoroutine(this.UnlockStageCoroutine(item.Position));
        }
        private void OnUnlockStage(int stage)
        {
            this.StartCoroutine(this.UnlockStageCoroutine(stage));
        }

        /// <summary>
        /// Stage is zero-based and shown to the user as stage + 1.
        /// </summary>
        private IEnumerator UnlockStageCoroutine(int stage)
        {
            Log.Message("Unlocking stage " + (stage + 1) + "...");
            ProgressPopup.Show("Unlocking stage " + (stage + 1) + "...");
            // Analytics and the base class's path and history handlers are detached while results
            // are generated, so each synthetic completion is not handled separately; they are
            // reattached in reverse order at the end.
            this.ProgressAnalytics.Enabled = false;
            this.ProgressManager.Path.OnCompletedActivityCountChanged -= this.OnCompletedActivityCountChanged;
            this.ActivityPool.HistoryManager.OnHistoryChanged -= this.OnHistoryChanged;

            // Waits a frame so the progress popup can appear before the work starts.
            yield return null;

            foreach (var step in this.ProgressManager.Steps)
            {
                // Stage steps are skipped; only the steps inside stages are completed here.
                if (!(step.Scheme is StageStep))
                {
					Log.Message("Step " + step.Scheme + " is stage " + (this.StageIndexForStep(step) + 1) + " complete: " + step.IsComplete);

	                // Complete steps in previous stages.
					if (this.StageIndexForStep(step) >= stage)
					{
						// Stops at the first step whose stage is not before the requested one, so
						// this relies on the path listing earlier stages' steps first.
						break;
					}
	                
					// Complete step.
					if (!step.IsComplete)
					{
						this.CompleteStep(step);
					}

					// For stage 2 a step in stage 0 reports (0 + 2) / 3, about 0.67, and a step in
					// stage 1 reports 3 / 3.
					ProgressPopup.SetProgress((this.StageIndexForStep(step) + 2.0f) / (stage + 1));

					// Yields once per step so the popup can redraw between completions.
					yield return null;
				}
			}

			// Marks the session as edited so that leaving editing mode writes the result.
			this.IsEdited = true;
			this.ProgressManager.Path.OnCompletedActivityCountChanged += this.OnCompletedActivityCountChanged;
			this.ActivityPool.HistoryManager.OnHistoryChanged += this.OnHistoryChanged;
			this.ProgressAnalytics.Enabled = true;
			ProgressPopup.Dismiss();
            Log.Message("...done unlocking stage " + (stage + 1));
        }

        private void OnUnlockLesson(IStep step)
        {
            this.StartCoroutine(this.UnlockLessonCoroutine(step));
        }

        /// <summary>
        /// Completes every non-stage step in path order up to and including unlockStep, whatever
        /// stage each one belongs to.
        /// </summary>
        private IEnumerator UnlockLessonCoroutine(IStep unlockStep)
        {
            Log.Message("Unlocking lesson " + unlockStep.Scheme.Title + "...");
            ProgressPopup.Show("Unlocking lesson " + unlockStep.Scheme.Title + "...");
            this.ProgressAnalytics.Enabled = false;
            this.ProgressManager.Path.OnCompletedActivityCountChanged -= this.OnCompletedActivityCountChanged;
            this.ActivityPool.HistoryManager.OnHistoryChanged -= this.OnHistoryChanged;

            // Yields a frame so the popup is visible before the loop begins.
            yield return null;

            foreach (var step in this.ProgressManager.Steps)
            {
                if (!(step.Scheme is StageStep))
                {
					Log.Message("Step " + step.Scheme + " is stage " + (this.StageIndexForStep(step) + 1) + " complete: " + step.IsComplete);

					// Complete step.
					if (!step.IsComplete)
					{
						this.CompleteStep(step);
					}

					// Progress is the step's index over the target's index; with the target at
					// index 8 a step at index 4 reports 0.5, and the target itself reports 1.
					ProgressPopup.SetProgress((float)this.ProgressManager.Steps.IndexOf(step) / this.ProgressManager.Steps.IndexOf(unlockStep));

					// The check comes after completion so the target step is completed too, and
					// the break skips the final frame wait.
					if (step == unlockStep)
					{
						break;
					}

					yield return null;
				}
			}

			// Kept so that ApplyEditing can report which lesson the user unlocked.
			this.editingUnlockStep = unlockStep;

			// Edits are only written when editing ends or ApplyEditing is called, so until then
			// UndoEditing can discard them.
			this.IsEdited = true;
			this.ProgressManager.Path.OnCompletedActivityCountChanged += this.OnCompletedActivityCountChanged;
			this.ActivityPool.HistoryManager.OnHistoryChanged += this.OnHistoryChanged;
			this.ProgressAnalytics.Enabled = true;
			ProgressPopup.Dismiss();
            Log.Message("...done unlocking lesson " + unlockStep.Scheme.Title);
        }

        /// <summary>
        /// Completes the step.
        /// </summary>
        /// <param name="step">Step.</param>
        private void CompleteStep(IStep step)
        {
            Log.Message("Complete step " + step.Scheme + " : " + step.State.CompletedActivityCount + " / " + step.Scheme.RequiredActivityCount);

            // Walks the activities defined for the step's scheme and stops once the step reports
            // complete; if they run out first the step stays incomplete.
            foreach (var activity in this.ActivityPool.ActivitiesForStep(step.Scheme))
            {
                if (step.IsComplete)
                {
                    break;
                }

                // An activity is skipped only if it is already among the step's completed
                // activities and its history also holds a result the scheme accepts; otherwise a
                // result is generated.
                if (!step.State.CompletedActivities.Contains(activity) || !ProgressController.HasCompletingActivityResult(step, activity))
                {
                    Log.Message("Generating result for activity " + activity + " for step " + step.Scheme);
                    // The activity is marked active around performing and completing it, then
                    // notified to the manager as completed for this step, and set inactive again
                    // afterwards.
                    activity.IsActive = true;
                    activity.Perform();
                    ActivityCompletion.CompleteActivity(activity);
                    activity.Complete();
                    this.ProgressManager.OnCompletedActivityForStep(step, activity);

                    activity.IsActive = false;
                }
                else
                {
                    Log.Message("Already completed activity " + activity + " for step " + step.Scheme);
                }
            }
        }

        /// <summary>
        /// Determines whether the given step has a completing activity result for activity.
        /// </summary>
        /// <returns><c>true</c> if this instance has a completing activity result the specified step activity; otherwise, <c>false</c>.</returns>
        /// <param name="step">Step.</param>
        /// <param name="activity">Activity.</param>
        private static bool HasCompletingActivityResult(IStep step, IActivity activity)
        {
            // True as soon as any recorded result satisfies the step's scheme; an empty history
            // gives false.
            foreach (var result in activity.History)
            {
                if (step.Scheme.IsCompletingActivityResult(activity, result))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stage collection.
        /// </summary>
        private class StageCollection : UniformScrollListCollection<IStep>
        {
            /// <summary>
            /// Attaches the item.
            /// </summary>
            /// <param name="item">Item.</param>
            /// <param name="step">Step.</param>
            protected override void AttachItem(IScrollListItem item, IStep step)
            {
            }

            /// <summary>
            /// Renders the item.
            /// </summary>
            /// <param name="item">Item.</param>
            /// <param name="step">Step.</param>
            protected override void RenderItem(IScrollListItem item, IStep step)
            {
                (item as StageScrollListItem).RenderStep(step);
            }

            /// <summary>
            /// Detachs the item.
            /// </summary>
            /// <param name="item">Item.</param>
            /// <param name="step">Step.</param>
            protected override void DetachItem(IScrollListItem item, IStep step)
            {
            }
        }

        /// <summary>
        /// Lesson collection.
        /// </summary>
        private class LessonCollection : BasicScrollListCollection
        {
            /// <summary>
            /// Row types returned by TypeForPosition, which ItemForPosition and HeightForPosition
            /// switch on to pick a prefab and a height.
            /// </summary>
            private const int LessonItemType = 1;
            private const int GroupItemType = 2;
            private const int PurchaseItemType = 3;
            private const int FinishItemType = 4;

            /// <summary>
            /// Backing field for Editing; changes are broadcast through OnEditingChanged to every
            /// attached lesson and finish row.
            /// </summary>
            private bool editing = false;
            /// <summary>
            /// Add returns the edit handler subscribed for an item and its step, and Remove(item)
            /// returns the one to unsubscribe, so each row's edit action is tied to the step it
            /// currently shows.
            /// </summary>
            private ActionAdapter<EditableScrollListItem, IStep> adapter = new ActionAdapter<EditableScrollListItem, IStep>();

            /// <summary>
            /// Gets or sets the data.
            /// </summary>
            /// <value>The data.</value>
            public IList<IStep> Data
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the lesson item prefab.
            /// </summary>
            /// <value>The lesson item prefab.</value>
            public GameObject LessonItemPrefab
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the group item prefab.
            /// </summary>
            /// <value>The group item prefab.</value>
            public GameObject GroupItemPrefab
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the purchase item prefab.
            /// </summary>
            /// <value>The purchase item prefab.</value>
            public GameObject PurchaseItemPrefab
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the finish item prefab.
            /// </summary>
            /// <value>The finish item prefab.</value>
            public GameObject FinishItemPrefab
            {
                get;
                set;
            }

            public override Action<IScrollListCollection> OnCollectionChanged
            {
                get;
                set;
            }

            /// <summary>
            /// Count reads Data, so Data must be set before the list queries the collection.
            /// </summary>
            public override int Count
            {
                get
                {
                    return this.Data.Count;
                }
            }

            /// <summary>
            /// Subscribed to the selection event of each purchase, lesson and finish row as it is
            /// handed out.
            /// </summary>
            public Action<IScrollListItem> OnSelectedItem
            {
                get;
                set;
            }

            public Action<IStep> OnEditAction
            {
                get;
                set;
            }

            /// <summary>
            /// Multicast of the SetEditing methods of attached rows; null until a lesson or finish
            /// row is attached.
            /// </summary>
            private Action<bool> OnEditingChanged
            {
                get;
                set;
            }

            public Func<IStep, Color> ColorForStep
            {
                get;
                set;
            }

            /// <summary>
            /// Only a real change is broadcast, and attached rows also read the current value when
            /// attached.
            /// </summary>
            public bool Editing
            {
                get
                {
                    return this.editing;
                }
                set
                {
                    if (value != this.editing)
                    {
                        this.editing = value;

                        if (this.OnEditingChanged != null)
                        {
                            this.OnEditingChanged(this.editing);
                        }
                    }
                }
            }

            /// <summary>
            /// Checks run in order: the row whose step Uid is "stage_2" becomes a purchase row when
            /// the next step lacks access and the app config shows the call-to-action; other stage
            /// steps become group rows; any other row is a lesson unless it is the last row, which
            /// becomes the finish row.
            /// </summary>
            public override int TypeForPosition(int position)
            {
                if (Data[position].Scheme.Uid == "stage_2" && !Data[position + 1].Access && Modules.Config.AppConfig.MonetizationOption.CTAButtonVisibilityInSonglist)
                {
                    return PurchaseItemType;
                }
                else if (this.Data[position].Scheme is IStageStep)
                {
                    return GroupItemType;
                }
                else if (position < this.Data.Count - 1)
                {
                    return LessonItemType;
                }
                else
                {
                    return FinishItemType;
                }
            }

            /// <summary>
            /// Heights follow the row type from TypeForPosition; the throw is not reached by the
            /// four types it returns.
            /// </summary>
            public override float HeightForPosition(int position)
            {
                switch (this.TypeForPosition(position))
                {
                    case LessonItemType:
                        return ProgressController.LessonItemHeight;
                    case GroupItemType:
                        return ProgressController.GroupItemHeight;
                    case PurchaseItemType:
                        return ProgressController.PurchaseItemHeight;
                    case FinishItemType:
                        return ProgressController.FinishItemHeight;
                }

                throw new Exception("Invalid learning path item");
            }

            /// <summary>
            /// A cached item of the row's type is reused when the base collection has one;
            /// otherwise the matching prefab is instantiated and must carry a BasicScrollListItem
            /// component.
            /// </summary>
            public override IScrollListItem ItemForPosition(int position)
            {
                var item = this.CachedItemForType(this.TypeForPosition(position));

                if (item == null)
                {
                    GameObject prefab = null;

                    switch (this.TypeForPosition(position))
                    {
                        case LessonItemType:
                            prefab = this.LessonItemPrefab;
                            break;
                        case GroupItemType:
                            prefab = this.GroupItemPrefab;
                            break;
                        case PurchaseItemType:
                            prefab = this.PurchaseItemPrefab;
                            break;
                        case FinishItemType:
                            prefab = this.FinishItemPrefab;
                            break;
                    }

                    item = UnityEngine.GameObject.Instantiate(prefab).GetComponent<BasicScrollListItem>();
                }

                // Group rows get no selection or step subscriptions; purchase rows get selection
                // only; lesson and finish rows also get step events and the editing broadcast.
                switch (this.TypeForPosition(position))
                {
                    case GroupItemType:
                        break;
                    case PurchaseItemType:
                        (item as PurchaseScrollListItem).OnUniformScrollListItemSelected += this.OnSelectedItem;
                        break;
                    case LessonItemType:
                        (item as LessonScrollListItem).OnUniformScrollListItemSelected += this.OnSelectedItem;                        
                        this.AttachItem(item as LessonScrollListItem, this.Data[position]);
                        break;
                    case FinishItemType:
                        (item as FinishScrollListItem).OnUniformScrollListItemSelected += this.OnSelectedItem;                        
                        this.AttachItem(item as FinishScrollListItem, this.Data[position]);
                        break;
                }

                return item;
            }

            /// <summary>
            /// Sets the row's position, type, height and object name before drawing, and
            /// ReleaseItem later relies on that stored position to find the step to detach from.
            /// </summary>
            public override void RenderItem(IScrollListItem item, int position)
            {
                var basicItem = (item as BasicScrollListItem);
                basicItem.Position = position;
                basicItem.Type = this.TypeForPosition(position);
                basicItem.Height = this.HeightForPosition(position);
                basicItem.Transform.gameObject.name = string.Format("Item {0}", position);

                // Dispatches to the private overload that draws the row according to its concrete
                // item type.
                this.RenderItem(item, this.Data[position]);
            }

            /// <summary>
            /// Lesson and finish rows are unsubscribed from their step before the base release,
            /// using the step at the position stored by RenderItem, so Data must still be the list
            /// the rows were rendered from.
            /// </summary>
            public override void ReleaseItem(IScrollListItem item)
            {
                if (item is LessonScrollListItem)
                {
                    this.DetachItem(item as LessonScrollListItem, this.Data[item.Position]);
                    (item as LessonScrollListItem).OnUniformScrollListItemSelected -= this.OnSelectedItem;
                }
                else if (item is FinishScrollListItem)
                {
                    this.DetachItem(item as FinishScrollListItem, this.Data[item.Position]);
                    (item as FinishScrollListItem).OnUniformScrollListItemSelected -= this.OnSelectedItem;
                }

                base.ReleaseItem(item);
            }

            /// <summary>
            /// Destroys the row's whole GameObject, not just the component.
            /// </summary>
            protected override void DestroyItem(IScrollListItem item)
            {                
                UnityEngine.GameObject.Destroy(item.Transform.gameObject);
            }

            /// <summary>
            /// The row redraws whenever its step's activity count, completion, dependency
            /// completion, access or lock state changes, and follows the collection's editing mode
            /// from the moment it is attached.
            /// </summary>
            private void AttachItem(LessonScrollListItem item, IStep step)
            {
                step.OnCompletedActivityCountChanged += item.RenderStep;
                step.OnCompletedStep += item.RenderStep;
                step.OnCompletedDependencyForStep += item.RenderStep;
                step.OnAccessChangedForStep += item.RenderStep;
                step.OnLockChangedForStep += item.RenderStep;
                this.OnEditingChanged += item.SetEditing;
                item.OnEditAction += this.adapter.Add(item, step, this.OnEditAction);
                // Sets the current mode right away, because the broadcast only reports later
                // changes.
                item.Editing = this.Editing;
            }

            private void AttachItem(FinishScrollListItem item, IStep step)
            {
                step.OnCompletedActivityCountChanged += item.RenderStep;
                step.OnCompletedStep += item.RenderStep;
                step.OnCompletedDependencyForStep += item.RenderStep;
                step.OnAccessChangedForStep += item.RenderStep;
                step.OnLockChangedForStep += item.RenderStep;
                this.OnEditingChanged += item.SetEditing;
                item.OnEditAction += this.adapter.Add(item, step, this.OnEditAction);
                item.Editing = this.Editing;
            }

            /// <summary>
            /// Lesson rows also take the colour from ColorForStep, so it must be set whenever
            /// lesson rows are shown.
            /// </summary>
            private void RenderItem(IScrollListItem item, IStep step)
            {
                if (item is LessonScrollListItem)
                {
                    var lessonItem = (item as LessonScrollListItem);
                    lessonItem.RenderStep(step);
                    lessonItem.Color = ColorForStep(step);
                }
                else if (item is GroupScrollListItem)
                {
                    var groupItem = (item as GroupScrollListItem);
                    groupItem.RenderStep(step);
                }
                else if (item is PurchaseScrollListItem)
                {
                    var purchaseItem = (item as PurchaseScrollListItem);
                    purchaseItem.RenderStep(step);
                }
                else if (item is FinishScrollListItem)
                {
                    var finishItem = (item as FinishScrollListItem);
                    finishItem.RenderStep(step);
                }
            }

            /// <summary>
            /// Mirrors AttachItem; editing is switched off so a recycled row starts out of editing
            /// mode.
            /// </summary>
            private void DetachItem(LessonScrollListItem item, IStep step)
            {
                step.OnCompletedActivityCountChanged -= item.RenderStep;
                step.OnCompletedStep -= item.RenderStep;
                step.OnCompletedDependencyForStep -= item.RenderStep;
                step.OnAccessChangedForStep -= item.RenderStep;
                step.OnLockChangedForStep -= item.RenderStep;
                this.OnEditingChanged -= item.SetEditing;
                item.OnEditAction -= this.adapter.Remove(item);
                item.Editing = false;
            }

            private void DetachItem(FinishScrollListItem item, IStep step)
            {
                step.OnCompletedActivityCountChanged -= item.RenderStep;
                step.OnCompletedStep -= item.RenderStep;
                step.OnCompletedDependencyForStep -= item.RenderStep;
                step.OnAccessChangedForStep -= item.RenderStep;
                step.OnLockChangedForStep -= item.RenderStep;
                this.OnEditingChanged -= item.SetEditing;
                item.OnEditAction -= this.adapter.Remove(item);
                item.Editing = false;
            }
        }

        /// <summary>
        /// Progress access. Implements access management in the context of the ProgressManager 
        /// </summary>
        private class ProgressAccess : IAccess
        {
            /// <summary>
            /// Raises OnAccessChanged, when it is set, whenever premium status or free-trial status
            /// changes, so listeners can recheck step access.
            /// </summary>
            public ProgressAccess() 
            {
                PlayerProfile.onPremiumStatusChanged += (bool isPremium) =>{ if(OnAccessChanged != null){OnAccessChanged();}};
                AccessManager.onIsOnFreeTrialChanged += (bool isOnFreeTrial) =>{ if(OnAccessChanged != null){OnAccessChanged();}};    
            }
            
            public Action OnAccessChanged 
            {
                get;
                set;
            }

            /// <summary>
            /// A step is open unless one of its requirements fails; requirement strings other than
            /// the two handled here are ignored, and a step with no requirements is always open.
            /// </summary>
            public bool AccessForStep(IStep step)
            {
                foreach (var requirement in step.Scheme.Requirements)
                {
                    switch(requirement)
                    {
                        // The premium requirement only needs premium status.
                        case "mellevel.Premium":
                            if(PlayerProfile.isPremium == false)
                            {
                                return false;
                            }
                        break;

                        // The subscription requirement needs premium status outside a free trial,
                        // so a premium user on a free trial passes the premium check but fails
                        // this one.
                        case "mellevel.Subscription":
                            if(PlayerProfile.isPremium == false || AccessManager.IsOnFreeTrial)
                            {
                                return false;
                            }
                        break;

                    }
                }

                return true;
            }
        }
    }
}
