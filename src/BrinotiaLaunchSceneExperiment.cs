/*
 * Applies a remote launch-option experiment to scene objects and tracks when it starts and ends.
 * Each instance, on Awake and on every launch-option change, hides, shows or destroys its own game
 * object according to its Inspector-chosen Behaviour and whether the option matches the experiment
 * id and group. One shared SingletonState, created by the first instance to wake, compares the
 * stored group from the last remote option with the current option to raise OnBeginExperiment or
 * OnEndExperiment, then stores the new group.
 */
using System;
using UnityEngine;
using Peldevio;
using Peldevio.Config;
using Peldevio.Persistence;
using Peldevio.Remoting.Analytics;
using Peldevio.Utility;

public class BrinotiaLaunchSceneExperiment : BasicBehaviour {
    /* Enums for deciding what to do with the attached game object when the
     * experiment begins/ends. */
    [Serializable]
    public enum Behaviour {
        Ignore,
        Hide,
        Show,
        Destroy,
    }

    /* Constant declarations. */
    public const string ExperimentId = "brinotia_launch_scene";
    public const string ExperimentGroup = "songbook_tuner";

    /* Member variables. */
    private static SingletonState singleton = null;
    /// <summary>
    /// Set per object in the Inspector; Ignore is the first member, so an unset field leaves the
    /// object alone.
    /// </summary>
    [SerializeField]
    private Behaviour behaviourInExperiment;

    /* Properties. */
    public static Action OnBeginExperiment { get; set; }
    public static Action OnEndExperiment { get; set; }

    /// <summary>
    /// A matching id under another group, or a non-experiment option, yields false.
    /// </summary>
    public static bool ShouldApplyExperimentPolicy {
        get {
            var option = Modules.Config.AppConfig.LaunchOption;
            return option.IsExperiment &&
                option.Experiment.Id.Equals(ExperimentId) &&
                option.Experiment.Group.Equals(ExperimentGroup);
        }
    }

    /// <summary>
    /// Reads the stored group rather than the live option, so it can differ from
    /// ShouldApplyExperimentPolicy; SingletonState uses that difference to detect a start or an
    /// end.
    /// </summary>
    public static bool IsExperimenting {
        get {
            return currentExperimentGroup.Value != null &&
                currentExperimentGroup.Value == ExperimentGroup;
        }
    }

    private static ApplicationPersistentValue<string> currentExperimentGroup =
        new ApplicationPersistentValue<string>("BrinotiaLaunchSceneExperimentCurrentExperimentGroup");

    /* Initializers. */
    private void Awake() {
        // Only the first instance creates the shared state, so begin and end events are subscribed
        // once however many components exist; it is never cleared when objects are destroyed.
        if (singleton == null) {
            singleton = new SingletonState();
        }

        Modules.Config.AppConfig.LaunchOption.OnOptionChanged += OnOptionChanged;
        // Applied at once so the object matches the option already loaded, not only later changes.
        OnOptionChanged(Modules.Config.AppConfig.LaunchOption);
    }

    private void OnDestroy() {
        // Without this, a later option change would call SetActive or Destroy on a destroyed
        // object.
        Modules.Config.AppConfig.LaunchOption.OnOptionChanged -= OnOptionChanged;
    }

    private void OnOptionChanged(IOption option) {
        switch (behaviourInExperiment) {
        case Behaviour.Ignore:
            // Disregard option
            break;
        case Behaviour.Destroy:
            // Destroy object if we're in the experiment
            if (ShouldApplyExperimentPolicy) {
                Destroy(gameObject);
            }
            break;
        case Behaviour.Hide:
            // Hide object if we're NOT in the experiment
            gameObject.SetActive(!ShouldApplyExperimentPolicy);
            break;
        case Behaviour.Show:
            // Show object if we're in the experiment
            gameObject.SetActive(ShouldApplyExperimentPolicy);
            break;
        }
    }

    private class SingletonState {
        public SingletonState() {
            Modules.Config.AppConfig.LaunchOption.OnOptionChanged += OnOptionChanged;
            OnOptionChanged(Modules.Config.AppConfig.LaunchOption);
        }

        public void OnOptionChanged(IOption option) {
            Log.Message("Option changed: " + option);

            // Options from other sources change neither the events nor the stored group.
            if (Modules.Config.AppConfig.LaunchOption.Source == OptionSource.Remote) {
                // If option source is remote, check for experiment state
                if (!IsExperimenting && ShouldApplyExperimentPolicy) {
                    // Handle beginning of our experiment
                    if (OnBeginExperiment != null) {
                        // Example: stored group empty, remote option brings this id and group, so
                        // begin fires and the group is stored; a second identical remote option
                        // then fires nothing.
                        OnBeginExperiment();
                    }
                } else if (IsExperimenting && !ShouldApplyExperimentPolicy) {
                    // Handle ending of our experiment
                    Log.Attention("Cleanup experiment: " + currentExperimentGroup.Value);
                    // Reset before the end handlers run.
                    LaunchSceneChooser.LoadingSceneIndex = 1;
                    if (OnEndExperiment != null) {
                        OnEndExperiment();
                    }
                }

                // Track the current experiment
                currentExperimentGroup.Value = Modules.Config.AppConfig.LaunchOption.IsExperiment ?
                    Modules.Config.AppConfig.LaunchOption.Experiment.Group : string.Empty;
            }
        }
    }
}
