/*
 * Boots the app into its launch scene from a small loader scene. Start builds the per-scene
 * orientation table and picks a random tip, then runs LoadConfiguration; its completion, or the
 * error callback, chains into LoadScene with the scene id stored in PlayerProfile under
 * "default_loading_scene". LoadConfiguration waits for remote launch options only when no usable
 * scene id is stored, and saves the result so later launches skip the wait. LoadScene rotates the
 * screen if needed, loads the target additively, fades this scene's canvas out and then unloads
 * the loader scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Modules.Config;
using Peldevio.Remoting;
using Peldevio.Utility.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Handles loading procedures and transition between game and minigame.
/// </summary>
public class LoadingScene : MonoBehaviour
{
    /// <summary>
    /// The length, in seconds, that we should wait for the remote configuration.
    /// </summary>
    private const float RemoteConfigTimeout = 15f;
    /// <summary>
    /// The time, in seconds, before we show the loading hint to the player.
    /// </summary>
    private const float MessageDisplayThreshold = 3f;
    /// <summary>
    /// Reference to the group in charge of the fade transitions.
    /// </summary>
    public CanvasGroup cGroup;
    /// <summary>
    /// Forces loading transitions to occur instantly, in harsh cut.
    /// </summary>
    public bool hardCutTransition = false;
    /// <summary>
    /// Animation curve for the fadeout.
    /// </summary>
    public AnimationCurve fadeoutCurve;

	/// <summary>
	/// Hidden at first; shown after about 3 s of waiting for remote config or 2 s of scene loading,
	/// and gains one dot per whole second of loading.
	/// </summary>
	public Text loadingText;
	public Text tipText;
	public Image tipIcon;

    /// <summary>
    /// One loading hint; a null icon hides the icon image and moves the text left.
    /// </summary>
    [Serializable]
    public struct LoadingScreenTip {
        public string text;
        public Sprite icon;
    }

    public LoadingScreenTip[] loadingScreenTips;

    /// <summary>
    /// Inspector entry listing the orientations a build-index scene allows; Start copies these into
    /// sceneToOrientation.
    /// </summary>
    [Serializable]
    public struct SceneOrientation {
        public int sceneId;
        public ScreenOrientation[] orientations;
    }

    [Header ("Screen orientations")]
    public SceneOrientation[] sceneOrientations;

    /// <summary>
    /// Built in Start from sceneOrientations; if two entries share a sceneId, the later one
    /// replaces the earlier set.
    /// </summary>
    private Dictionary<int, HashSet<ScreenOrientation>> sceneToOrientation = new Dictionary<int, HashSet<ScreenOrientation>>();

	/// <summary>
	/// Whole seconds of loading already counted, so only one dot is added per second.
	/// </summary>
	private int lastTimeSpent = 0;

	private void Start () {
        // Keeps the screen awake during startup; LoadScene restores the system setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        foreach(var sceneOrientation in sceneOrientations) {
            sceneToOrientation[sceneOrientation.sceneId] = new HashSet<ScreenOrientation> ();
            foreach (var orientation in sceneOrientation.orientations) {
                Debug.Log ("Scene " + sceneOrientation.sceneId + " allows " + orientation + "\n");
                sceneToOrientation[sceneOrientation.sceneId].Add (orientation);
            }
        }

        if (PlayerProfile.HasProperty ("default_loading_scene")) {
            Peldevio.Utility.Log.Message ("Loading configured to scene: " + PlayerProfile.GetProperty ("default_loading_scene", 0));
        } else {
            Peldevio.Utility.Log.Message ("Loading scene not configured.");
        }

        // The second lambda handles an error from the configuration coroutine: it stores
        // AppConfig's default scene if none is saved, then loads whatever scene id is stored.
        this.StartCoroutine (LoadConfiguration(() => {
            base.StartCoroutine(LoadScene(PlayerProfile.GetProperty ("default_loading_scene", 0)));
        }), (e) => {
            Peldevio.Utility.Log.Error ("Configuration loading failed with error: " + e);
            if (!PlayerProfile.HasProperty ("default_loading_scene")) {
                PlayerProfile.SetProperty ("default_loading_scene", AppConfig.DefaultLaunchOption.Scene);
            }
            // Load default.
            base.StartCoroutine(LoadScene(PlayerProfile.GetProperty ("default_loading_scene", 0)));
        });

		// Random.Range with int bounds excludes the upper bound, so the index is always valid;
		// with no tips the tip UI is left as is.
		if (loadingScreenTips.Length > 0) {
			var tipToShow = UnityEngine.Random.Range (0, loadingScreenTips.Length);
			var tip = loadingScreenTips[tipToShow];
			if (tip.icon != null) {
				tipIcon.sprite = tip.icon; 
			} else {
				tipText.GetComponent<RectTransform>().offsetMin = new Vector2(30f, 0f);
				tipIcon.gameObject.SetActive(false);
			}
			tipText.text = tip.text;
		}
    }

    /// <summary>
    /// Limits autorotation to the orientations in the set; any orientation not listed is turned
    /// off.
    /// </summary>
    private void ApplyRestrictions(HashSet<ScreenOrientation> sceneOrientation) {
        Screen.autorotateToLandscapeLeft = sceneOrientation.Contains (ScreenOrientation.LandscapeLeft);
        Screen.autorotateToLandscapeRight = sceneOrientation.Contains (ScreenOrientation.LandscapeRight);
        Screen.autorotateToPortrait = sceneOrientation.Contains (ScreenOrientation.Portrait);
        Screen.autorotateToPortraitUpsideDown = sceneOrientation.Contains (ScreenOrientation.PortraitUpsideDown);
    }

    private IEnumerator LoadConfiguration (Action complete) {
        Peldevio.Utility.Log.Message ("Loading configuration...");

        yield return null;

        // Remote options are awaited only when no scene id is stored or it is below 1; a stored 2,
        // for example, skips straight to completion.
        if (!PlayerProfile.HasProperty ("default_loading_scene") || PlayerProfile.GetProperty ("default_loading_scene", 0) < 1) {
            var begin = Time.realtimeSinceStartup;
            var wait = new WaitForSeconds (1f);
            // Polls once per second until remoting is operating and the launch option comes from
            // the remote source, giving up after 15 s and continuing with whatever AppConfig
            // holds.
            while (RemotingManager.CurrentState != RemotingManager.State.Operating || AppConfig.LaunchOption.Source != Peldevio.Config.OptionSource.Remote) {
                yield return wait;
                var elapsed = Time.realtimeSinceStartup - begin;
                if (elapsed > RemoteConfigTimeout) {
                    Peldevio.Utility.Log.Message ("Remote config launch options timed out. Proceeding launch with defaults.");
                    RemotingManager.Analytics.Track ("remote_config_timeout");
                    break;
                }

                if (elapsed > MessageDisplayThreshold && loadingText != null && !loadingText.gameObject.activeSelf) {
                    loadingText.gameObject.SetActive (true);
                }
            }

            Peldevio.Utility.Log.Message ("Launch options: scene = " + AppConfig.LaunchOption.Scene + ", section = " + AppConfig.LaunchOption.Section + ", source = " + AppConfig.LaunchOption.Source);

            // Saving the scene here means the next launch passes the check above without waiting.
            PlayerProfile.SetProperty ("default_loading_scene", AppConfig.LaunchOption.Scene);

            if (AppConfig.LaunchOption.IsExperiment) {
                Peldevio.Utility.Log.Message ("Experiment id: " + AppConfig.LaunchOption.Experiment.Id + ", group: " + AppConfig.LaunchOption.Experiment.Group);
                RemotingManager.Analytics.Track ("experiment", new Dictionary<string, object> {
                    { "id", AppConfig.LaunchOption.Experiment.Id },
                    { "group", AppConfig.LaunchOption.Experiment.Group }
                });
            }
        }

        yield return null;

        if (complete != null) {
            complete ();
        }
    }

    /// <summary>
    /// The target scene must differ from the active one; a matching id logs an error and stops
    /// without loading anything.
    /// </summary>
    private IEnumerator LoadScene (int sceneId) {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        var currentScene = SceneManager.GetActiveScene ();
        if (sceneId == currentScene.buildIndex) {
            Peldevio.Utility.Log.Error ("This loader cannot reload the same scene");
            yield break;
        }

        // When the scene lists orientations and the current one is not among them, the screen is
        // forced to one returned by Any(), the code waits until the device reports it, applies the
        // restrictions and pauses 0.25 s before loading.
        if (sceneToOrientation.ContainsKey (sceneId) && !sceneToOrientation[sceneId].Contains (Screen.orientation)) {
            var targetOrientation = sceneToOrientation[sceneId].Any ();
            Screen.orientation = targetOrientation;
            yield return new WaitWhile (() => Screen.orientation != targetOrientation);
            ApplyRestrictions (sceneToOrientation[sceneId]);
            yield return new WaitForSeconds (0.25f);
        } else if (sceneToOrientation.ContainsKey (sceneId)) {
            ApplyRestrictions (sceneToOrientation[sceneId]);
        }

        yield return null;

        Peldevio.Utility.Log.Message ("Loading scene " + sceneId);
        // Additive loading keeps this scene and its fade canvas visible until the new scene is
        // ready; it is unloaded afterwards.
        var async = SceneManager.LoadSceneAsync (sceneId, LoadSceneMode.Additive);
        var timeSpent = 0f;

        while (!async.isDone) {
            timeSpent += Time.deltaTime;
            if (timeSpent > 2f) {
                if (loadingText != null && !loadingText.gameObject.activeSelf) {
                    loadingText.gameObject.SetActive(true);
                }

                // Adds a dot whenever the whole-second count rises: at 2.1 s it goes from 0 to 2
                // and adds one dot, at 2.5 s nothing, at 3.0 s another.
                if (loadingText != null && lastTimeSpent < (int)timeSpent) {
					loadingText.text += ".";
				}

				lastTimeSpent = (int)timeSpent;
            }
            yield return null;
        }

        // When loading is done, apply fadeout and we're done.
        if(!hardCutTransition) {

            var elapsed = 0f;
            var duration = .5f;

            // Over 0.5 s the canvas alpha follows fadeoutCurve, sampled at elapsed divided by
            // duration.
            while(elapsed < duration) {
                elapsed += Time.deltaTime;
                cGroup.alpha = fadeoutCurve.Evaluate (elapsed / duration);
                yield return null;
            }
        }

        // Unloads the loader scene captured before loading, leaving only the newly loaded scene.
        SceneManager.UnloadSceneAsync (currentScene);
    }
}
