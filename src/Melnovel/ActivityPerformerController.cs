/*
 * Drives one activity's launch overlay and the performance that follows it. WillAppear moves the
 * configuration, locked, result and instructions panels into the overlay's containers, wires the
 * buttons, starts the activity and presents the overlay; DidDisappear undoes each of those steps
 * and returns the panels to the parents recorded in Awake. Perform hides the overlay and opens a
 * timing span. ShowOverlay brings the overlay back in assessment mode and closes that span, so
 * time adds up across repeated plays of one activity. Subclasses override Perform,
 * FinishPerformance and OnAssessmentSelected to run an exercise and store its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldevio;
using Peldevio.Activity;
using Peldevio.Remoting.Analytics;
using Peldevio.Utility.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Melnovel
{
    using Utility = Peldevio.Utility;
    public class ActivityPerformerController : BasicActivityPerformerController, IAnalyticsLoggableView
    {
        [Header("Overlay")]
        [SerializeField]
        private ActivityPerformerOverlay overlay;

        [Tooltip("Content to display in the configuration panel")]
        [SerializeField]
        private ActivityConfigurationPanel configurationPanel;

        [Tooltip("Content to display in the locked panel")]
        [SerializeField]
        private ActivityLockedPanel lockedPanel;

        [Tooltip("Content to display in the result panel")]
        [SerializeField]
        private ActivityResultPanel resultPanel;

        [Tooltip("Content to display in the instructions panel")]
        [SerializeField]
        private ActivityInstructionsPanel instructionsPanel;

        [Header("Navigation")]
        [SerializeField]
        private PresentNavigationController navigationController;

        /// <summary>
        /// Prefix for every view name sent to CurrentViewTracker, and the value returned by Name.
        /// </summary>
        [HideInInspector]
        public string analyticsName;

        /// <summary>
        /// When true, Dismiss skips CurrentViewTracker.LogViewToReturn and only raises onDismiss.
        /// </summary>
        [HideInInspector]
        public bool autoDismiss;

        // Events
        public UnityEvent onDismiss;

        /// <summary>
        /// When false, WillAppear does not report the configuration view to CurrentViewTracker as
        /// it presents the overlay.
        /// </summary>
        [Header("Analytics")]
        [SerializeField]
        private bool logConfig = true;

        // Parent transforms
        private Transform configurationPanelParentTransform;
        /// <summary>
        /// Parents recorded in Awake, before WillAppear moves the panels into the overlay, so that
        /// DidDisappear can put them back.
        /// </summary>
        private Transform lockedPanelParentTransform;
        private Transform resultPanelParentTransform;
        private Transform instructionsPanelParentTransform;

        // Activity data
        private IActivity activity;
        private bool loading = false;
        /// <summary>
        /// Realtime marks around the current performance. Perform sets both to the same instant, so
        /// PerformanceDuration reads 0 until FinishPerformance moves the end mark.
        /// </summary>
        private float performanceBeginTime;
        private float performanceEndTime;
        /// <summary>
        /// Copy of Configuration taken in Perform, so a selection made in the panel afterwards does
        /// not change the value written into a result.
        /// </summary>
        private int performanceConfiguration;

        // Properties
        public virtual ActivityPerformerOverlay Overlay
        {
            get { return overlay; }
            protected set { overlay = value; }
        }

        public virtual ActivityConfigurationPanel ConfigurationPanel
        {
            get { return configurationPanel; }
            protected set { configurationPanel = value; }
        }

        public virtual ActivityLockedPanel LockedPanel
        {
            get { return lockedPanel; }
            protected set { lockedPanel = value; }
        }

        public virtual ActivityResultPanel ResultPanel
        {
            get { return resultPanel; }
            protected set { resultPanel = value; }
        }

        public virtual ActivityInstructionsPanel InstructionsPanel
        {
            get { return instructionsPanel; }
            protected set { instructionsPanel = value; }
        }

        public string Name
        {
            get { return analyticsName; }
        }

        public string Type
        {
            // Uses the runtime type, so each subclass reports its own class name.
            get { return this.GetType().ToString(); }
        }


        public virtual IActivity Activity
        {
            get { return activity; }
            // Swapping activities sets IsActive to false on the old one and to true on the new
            // one. It also resets ActivityDuration to 0, so time from the previous activity is not
            // carried over. Assigning null only deactivates the current activity.
            set
            {
                Utility.Log.Message("Set performer activity: " + value);

                // Done with previous activity
                if (activity != null)
                    activity.IsActive = false;

                activity = value;
                this.ActivityDuration = 0f;

                // Let the new activity know it is active
                if (activity != null)
                    activity.IsActive = true;
            }
        }

        public override bool Access
        {
            get { return base.Access; }
            // Refreshes both panels at once, so the overlay follows the new state even while it is
            // on screen.
            set
            {
                base.Access = value;
                UpdateActivityLaunchPanel();
                UpdateActivityStatePanel();
            }
        }

        public override bool Unlocked
        {
            get { return base.Unlocked; }
            // Same refresh as Access, because the launch and instructions layouts both depend on
            // Unlocked.
            set
            {
                base.Unlocked = value;
                UpdateActivityLaunchPanel();
                UpdateActivityStatePanel();
            }
        }

        public virtual int Configuration { get; set; }

        public bool Loading
        {
            get { return loading; }
            // Refreshes the panels so the play button and the loading indicator swap at once.
            set
            {
                loading = value;
                UpdateActivityLaunchPanel();
                UpdateActivityStatePanel();
            }
        }

        public bool DisplayBackButton
        {
            // Write-only. It shows exactly one of the back and close buttons; both are wired to
            // Dismiss in WillAppear.
            set
            {
                Overlay.BackButton.gameObject.SetActive(value);
                Overlay.CloseButton.gameObject.SetActive(!value);
            }
        }

        /// <summary>
        /// False while the overlay shows configuration and instructions. Perform sets it to true,
        /// so the next ShowOverlay shows the result panel instead.
        /// </summary>
        public bool Assessable { get; set; }

        protected float PerformanceDuration
        {
            // For example, a begin mark of 10.0 and an end mark of 42.5 give 32.5 seconds.
            get { return this.performanceEndTime - this.performanceBeginTime; }
        }

        /// <summary>
        /// Sum of every performance span for the current activity. For example, plays of 30 s and
        /// 45 s give 75 s. Assigning Activity resets it to 0.
        /// </summary>
        protected float ActivityDuration { get; private set; }

        protected int PerformanceConfiguration
        {
            get { return this.performanceConfiguration; }
        }

        // LIFECYCLE
        protected override void Awake()
        {
            base.Awake();

            // Goes through the setter, which refreshes both panels, so the overlay and the locked,
            // result and instructions panels must already be assigned at this point.
            Loading = false;

            // Only the configuration panel is optional here and in the other methods; the other
            // three panels are used without a null check.
            if (configurationPanel != null)
                configurationPanelParentTransform = configurationPanel.transform.parent;

            lockedPanelParentTransform = lockedPanel.transform.parent;
            resultPanelParentTransform = resultPanel.transform.parent;
            instructionsPanelParentTransform = instructionsPanel.transform.parent;
        }

        // INTERFACE METHODS
        public virtual void Perform()
        {
            // The overlay is dismissed before the timing marks are set, so the animation starts
            // with the span.
            HideOverlay();

            // While the exercise runs, the tracked view switches to the execution view.
            Peldevio.CurrentViewTracker.SetCurrent(analyticsName + "_activity_excecution", this.GetType().ToString(), false);

            Assessable = true;

            // Both marks start equal so that PerformanceDuration is 0 until FinishPerformance
            // runs.
            this.performanceBeginTime = Time.realtimeSinceStartup;
            this.performanceEndTime = Time.realtimeSinceStartup;
            this.performanceConfiguration = this.Configuration;
        }

        public virtual void FinishPerformance()
        {
            this.performanceEndTime = Time.realtimeSinceStartup;
            this.ActivityDuration += PerformanceDuration;
        }

        public virtual void Dismiss()
        {
            // With autoDismiss set, the view to return to is not logged, and only the listeners
            // are notified.
            if (!autoDismiss) {
                Peldevio.CurrentViewTracker.LogViewToReturn();
            }
            
            onDismiss.Invoke();
        }

        /// <summary>
        /// Ends a performance. The panels are refreshed before the animated presentation, so the
        /// result panel is already visible as the overlay comes in; FinishPerformance then closes
        /// the span and adds it to ActivityDuration.
        /// </summary>
        public void ShowOverlay()
        {
            UpdateActivityStatePanel();
            navigationController.PresentViewAnimated(Overlay);
            FinishPerformance();
            
            // The view name follows Assessable: after a Perform it is the assessment view,
            // otherwise the configuration view.
            Peldevio.CurrentViewTracker.SetCurrent(analyticsName + (Assessable ? "_activity_assesment" : "_activity_configuration"), Overlay.GetType().ToString(), false);
        }

        public void HideOverlay()
        {
            navigationController.DismissViewAnimated(Overlay);
        }

        // VIEW METHODS
        public override void WillAppear()
        {
            Utility.Log.Message("Will Appear " + gameObject.name);

            // NOTE: This basic behaviour's will appear loads it's view and all subviews. We rely on this to reparent elements before
            // the Overlay controller navigation controller is asked to present it's overlay.
            base.WillAppear();

            // Reparent widgets
            ReparentPanel(ConfigurationPanel, Overlay.ConfigurationContainer.transform);
            // The panels are reparented after base.WillAppear so that the overlay's containers
            // already exist. A missing configuration panel or container is skipped by
            // ReparentPanel.
            ReparentPanel(LockedPanel, Overlay.LockedContainer.transform);
            ReparentPanel(ResultPanel, Overlay.ResultContainer.transform);
            ReparentPanel(InstructionsPanel, Overlay.InstructionsContainer.transform);

            // Set event listeners
            Overlay.PlayButton.onClick.AddListener(Perform);
            // Each listener added here is removed in DidDisappear, so WillAppear and DidDisappear
            // must stay paired.
            Overlay.BackButton.onClick.AddListener(Dismiss);
            Overlay.CloseButton.onClick.AddListener(Dismiss);
            ResultPanel.onAssessmentSelected.AddListener(OnAssessmentSelected);
            ResultPanel.Reset();

            if (ConfigurationPanel != null) {
                // The panel receives the current Configuration so that its selection matches the
                // value this controller keeps.
                ConfigurationPanel.Configuration = Configuration;
                ConfigurationPanel.onConfigurationSelected.AddListener(OnConfigurationSelected);
            }

            // The handler is called directly so that a subclass override sees the starting
            // configuration even if the user never changes it.
            OnConfigurationSelected(Configuration);

            // Launch panel
            Overlay.Title.text = Activity.Title;
            // Set to false before the two updates that read it, so the overlay opens on
            // instructions rather than results.
            Assessable = false;
            UpdateActivityLaunchPanel();
            UpdateActivityStatePanel();

            // Activity must already be assigned here; it is used without a null check.
            Activity.Perform();
            
            // Assessable was set to false just above, so this reports the configuration view.
            if (logConfig) {
                Peldevio.CurrentViewTracker.SetCurrent(analyticsName + (Assessable ? "_activity_assesment" : "_activity_configuration"), Overlay.GetType().ToString(), false);
            }
            // Shown at once, unlike the animated presentation in ShowOverlay.
            navigationController.PresentViewImmediate(Overlay);
        }

        public override void WillDisappear() { base.WillDisappear(); }

        public override void DidDisappear()
        {
            base.DidDisappear();

            // The overlay is dismissed before the panels return to their original parents.
            this.navigationController.DismissViewImmediate(Overlay);

            ReparentPanel(ConfigurationPanel, configurationPanelParentTransform);
            ReparentPanel(LockedPanel, lockedPanelParentTransform);
            ReparentPanel(ResultPanel, resultPanelParentTransform);
            ReparentPanel(InstructionsPanel, instructionsPanelParentTransform);

            Overlay.PlayButton.onClick.RemoveListener(Perform);
            Overlay.BackButton.onClick.RemoveListener(Dismiss);
            Overlay.CloseButton.onClick.RemoveListener(Dismiss);
            ResultPanel.onAssessmentSelected.RemoveListener(OnAssessmentSelected);
            
            if (ConfigurationPanel != null) {
                ConfigurationPanel.Configuration = Configuration;
                ConfigurationPanel.onConfigurationSelected.RemoveListener(OnConfigurationSelected);
            }

            // Complete runs first. The null assignment then goes through the Activity setter,
            // which sets IsActive to false on this activity.
            Activity.Complete();
            Activity = null;
        }


        /// <summary>
        /// Keeps Configuration in step with the panel. Subclasses override this to react to a new
        /// selection.
        /// </summary>
        protected virtual void OnConfigurationSelected(int configuration)
        {
            Utility.Log.Message("Configuration selected " + configuration);

            Configuration = configuration;
        }

        /// <summary>
        /// Hook for subclasses; the shown overrides store a result here and call Dismiss.
        /// </summary>
        protected virtual void OnAssessmentSelected(int assessment) { }

        // LAUNCH PANEL
        private void UpdateActivityLaunchPanel()
        {
            // Configuration and locked panels

            if (ConfigurationPanel != null) {
                ConfigurationPanel.gameObject.SetActive(Unlocked);
            }
            // The configuration container shows only when a panel exists and the activity is
            // unlocked.
            Overlay.ConfigurationContainer.SetActive(ConfigurationPanel != null && Unlocked);

            // Loading
            Overlay.PlayButton.gameObject.SetActive(Unlocked && !Loading);
            // Example: with Unlocked true and Loading true, the configuration is shown, the play
            // button is hidden, the loading indicator is shown and the locked panel is hidden.
            Overlay.LoadingIndicator.SetActive(Loading);

            // Locked
            LockedPanel.gameObject.SetActive(!Unlocked);
            Overlay.LockedContainer.SetActive(!Unlocked);
        }

        // ASSESMENT
        private void UpdateActivityStatePanel()
        {
            // Only one of the result and instructions panels is visible at a time, chosen by
            // Assessable.
            if (Assessable) {
                ResultPanel.gameObject.SetActive(true);
                InstructionsPanel.gameObject.SetActive(false);
            } else {
                ResultPanel.gameObject.SetActive(false);
                InstructionsPanel.gameObject.SetActive(true);

                // A preferredHeight of -1 turns the LayoutElement's preferred height off, so
                // unlocked instructions size to their content. Locked instructions copy the height
                // of the locked panel's body text.
                InstructionsPanel.BodyText.gameObject.GetComponent<LayoutElement>().preferredHeight = Unlocked ? -1 : LockedPanel.BodyText.gameObject.GetComponent<LayoutElement>().preferredHeight;
            }
        }

        private void ReparentPanel(BasicBehaviour panel, Transform parent)
        {
            // A null panel or parent makes this a no-op. Passing false for worldPositionStays
            // keeps local position, rotation and scale, so the panel lays out relative to its new
            // container.
            if (panel != null && parent != null)
                panel.transform.SetParent(parent.transform, false);
        }


        protected static DateTime TimestampForPresent()
        {
            // Local time, not UTC.
            return DateTime.Now;
        }

        public static float TempoForConfiguration(float tempo, int configuration)
        {
            // Scales the tempo by configuration: 0 keeps it, 1 gives 80% and 2 gives 50%. For
            // example, tempo 100 with configuration 1 returns 80. Any other configuration throws.
            switch (configuration) {
                case 0:
                    return 1.0f * tempo;
                case 1:
                    return 0.8f * tempo;
                case 2:
                    return 0.5f * tempo;
            }
            throw new IndexOutOfRangeException("Incompatible configuration " + configuration);
        }

        protected static string ComposeChordsPhrase(IEnumerable<string> chords)
        {
            // The chords are joined after sorting. If the sorted list is C, D, G, the result is
            // "the C, D and G chords"; one chord gives "the C chord". With no chords, GetRange(0,
            // -1) throws ArgumentOutOfRangeException.
            List<string> list = new List<string>(chords.Sorted());

            return list.Count == 1 ?
                string.Format("the {0} chord", list.First()) :
                string.Format("the {0} chords", Utility.Extensions.Join(", ", list.GetRange(0, list.Count - 1)) + " and " + list.Last());
        }
    }
}
