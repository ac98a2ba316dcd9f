/*
 * Keeps the stored chord detection method (CurrentMethod) in step with the user's choice
 * (PreferredMethod) through a three-state machine: detecting, suspended and disabled. Each state's
 * Enter and Exit toggle one status GameObject and set CurrentMethod. Detecting copies the
 * preference into it, and the other two write None. Preference changes, audio route changes and
 * taps on the status display all go to the current state's delegates, which decide the
 * transitions. Awake must run first, because it wires every delegate and picks the initial state.
 * OnEnable and returning from pause recheck microphone permission and then call Resume.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChordDetectionMethodController : MonoBehaviour {
	/// <summary>
	/// Values are stored as ints in PlayerProfile and cast back, so SetPreferredMethodIndex depends
	/// on this order: None=0, Audio=1, Symbolic=2.
	/// </summary>
	public enum Method : int
	{
		None,
		Audio,
		Symbolic
	};

	/// <summary>
	/// Holds the method actually in effect, which observers react to. Key 14 holds what the user
	/// chose. The two differ while detection is suspended.
	/// </summary>
	public const string ChordDetectionMethodKey = "chord_detection_method";
	public const string ChordDetectionPreferenceKey = "chord_detection_preference";

	[SerializeField]
	private GameObject detectionActive;
	[SerializeField]
	private GameObject detectionInactive;
	[SerializeField]
	private GameObject detectionDisabled;
	[SerializeField]
	private GameObject playerOptionsButton;

	/// <summary>
	/// Awake assigns all four handlers on every state, so the dispatch sites call them without null
	/// checks.
	/// </summary>
	private class State : FiniteStateMachineState {
		public delegate void DetectionMethod(Method method);
		public delegate void Route(AudioRouting.Routing route);
		public delegate void StatusDisplayAction();

		public Transition Resume;
		public Route OnOutputRouteChanged;
		public DetectionMethod OnDetectionPreferenceChanged;
		public StatusDisplayAction OnStatusDisplayAction;
	}

	private FiniteStateMachine<State> fsm = new FiniteStateMachine<State>();
	private State detecting = new State();
	private State suspended = new State();
	private State disabled = new State();
	/// <summary>
	/// Starts true so the first OnApplicationPause(false) counts as a change and runs Resume.
	/// </summary>
	bool isPaused = true;

	/// <summary>
	/// Falls back to the AppSettings default when the profile has no value. Only the state Enter
	/// handlers and detecting's preference handler write it.
	/// </summary>
	public static ChordDetectionMethodController.Method CurrentMethod {
		get {
			return (ChordDetectionMethodController.Method)PlayerProfile.GetProperty(ChordDetectionMethodKey, (int) AppSettings.Instance().defaultChordDetectionMethod);
		}

		private set {
			PlayerProfile.SetProperty(ChordDetectionMethodKey, (int) value);
		}
	}

	/// <summary>
	/// Setting this logs, persists and sends an analytics event. The write to
	/// ChordDetectionPreferenceKey is what the observer registered in Awake watches to forward the
	/// new value to the current state.
	/// </summary>
	public static ChordDetectionMethodController.Method PreferredMethod {
		get {
			return (ChordDetectionMethodController.Method)PlayerProfile.GetProperty(ChordDetectionPreferenceKey, (int) AppSettings.Instance().defaultChordDetectionMethod);
		} private set {
			Debug.Log("Selected chord detection preference " + value.ToString() + "\n");

			PlayerProfile.SetProperty(ChordDetectionPreferenceKey, (int)value);

			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("Method", value.ToString());
			MellevelAnalytics.Instance().MixpanelLogEvent("Selected Chord Detection Preference", dict);

			UpdateAnalytics();
		}
	}

	public static void SetPreferredMethod(Method method) {
		PreferredMethod = method;
	}

	/// <summary>
	/// An index is cast without a range check; for example, 2 becomes Symbolic, and 5 becomes a
	/// value that no case in SwitchCurrentState matches.
	/// </summary>
	public void SetPreferredMethodIndex(int index) {
		SetPreferredMethod((Method) index);
	}

	public static bool IsChordDetectionEnabled {
		get { return CurrentMethod != Method.None; }
	}

	public static bool IsAudioChordDetectionEnabled {
		get { return CurrentMethod == Method.Audio; }
	}

	public static bool IsSymbolicChordDetectionEnabled {
		get { return CurrentMethod == Method.Symbolic; }
	}

	/// <summary>
	/// Each state answers differently: a tooltip when detecting, a route warning when suspended, an
	/// offer to start tracking when disabled.
	/// </summary>
	public void StatusDisplayAction() {
		fsm.CurrentState.OnStatusDisplayAction();
	}

	/// <summary>
	/// Acts only when the user chose Audio and the microphone permission has already been asked
	/// for. A refusal downgrades the preference to None and shows the disabled indicator. A grant
	/// rewrites Audio and hides it. The state is then re-picked from the preference.
	/// </summary>
	private void CheckMicrophonePermission() {
		if(PreferredMethod == Method.Audio && iOSAudio.IsMicrophonePermissionRequested() && !iOSAudio.HasMicrophonePermission()) {
			PreferredMethod = Method.None;

			if (detectionDisabled != null) {
				detectionDisabled.gameObject.SetActive(true);
			}
		} else if(PreferredMethod == Method.Audio && iOSAudio.IsMicrophonePermissionRequested() && iOSAudio.HasMicrophonePermission()) {
			PreferredMethod = Method.Audio;
			if (detectionDisabled != null) {
				detectionDisabled.gameObject.SetActive(false);
			}
		}

		SwitchCurrentState();
	}

	/// <summary>
	/// Audio starts in suspended rather than detecting. Suspended's Resume or a route change then
	/// moves it to detecting once input is available for the current route.
	/// </summary>
	void SwitchCurrentState() {
		switch(PreferredMethod) {
		case Method.None:
			fsm.CurrentState = disabled;
			break;

		case Method.Audio:
			fsm.CurrentState = suspended;
			break;

		case Method.Symbolic:
			fsm.CurrentState = detecting;
			break;
		}
	}

	void Awake() {
		// This is the only Enter that sets CurrentMethod to something other than None.
		detecting.Enter = delegate {
			Debug.Log ("Started detection with method " + PreferredMethod.ToString() + " and route " + AudioRouting.Instance.CurrentRouting.ToString() + "\n");

			if (detectionActive != null) {
				detectionActive.gameObject.SetActive(true);
			}

			CurrentMethod = PreferredMethod;
		};

		detecting.Exit = delegate {
			if (detectionActive != null) {
				detectionActive.gameObject.SetActive(false);
			}
		};

		detecting.Resume = delegate {
			if(!IsInputAvailableForRouting(AudioRouting.Instance.CurrentRouting) && CurrentMethod == Method.Audio) {
				fsm.CurrentState = suspended;
			}
		};

		// Audio without usable input suspends and None disables. Otherwise the machine stays in
		// detecting and only updates CurrentMethod, for example when switching from Symbolic to
		// Audio.
		detecting.OnDetectionPreferenceChanged = delegate(Method method) {
			if(method == Method.Audio && !IsInputAvailableForRouting(AudioRouting.Instance.CurrentRouting)) {
				fsm.CurrentState = suspended;
			} else if(method == Method.None) {
				fsm.CurrentState = disabled;
			} else {
				CurrentMethod = method;
			}
		};

		detecting.OnOutputRouteChanged = delegate(AudioRouting.Routing route) {
			if(!IsInputAvailableForRouting(route) && CurrentMethod == Method.Audio) {
				fsm.CurrentState = suspended;
			}
		};

		detecting.OnStatusDisplayAction = delegate {
			TooltipViewer.Instance.ShowTooltipFor(detectionActive, "Chord play feedback is enabled", 3f, null);
		};

		// Writing None lets observers of CurrentMethod treat a suspension as detection being off.
		suspended.Enter = delegate {
			Debug.Log ("Suspended detection with method " + PreferredMethod.ToString() + " and route " + AudioRouting.Instance.CurrentRouting.ToString() + "\n");

			if (detectionInactive != null) {
				detectionInactive.gameObject.SetActive(true);
			}

			CurrentMethod = Method.None;
		};

		suspended.Exit = delegate {
			if (detectionInactive != null) {
				detectionInactive.gameObject.SetActive(false);
			}
		};

		suspended.Resume = delegate {
			if(IsInputAvailableForRouting(AudioRouting.Instance.CurrentRouting)) {
				fsm.CurrentState = detecting;
			}
		};

		// Symbolic detection does not need audio input, so it resumes at once. A renewed Audio
		// choice keeps waiting for a usable route.
		suspended.OnDetectionPreferenceChanged = delegate(Method method) {
			if(method == Method.Symbolic) {
				fsm.CurrentState = detecting;
			} else if(method == Method.None) {
				fsm.CurrentState = disabled;
			}
		};

		suspended.OnOutputRouteChanged = delegate(AudioRouting.Routing routing) {
			if(IsInputAvailableForRouting(routing)) {
				fsm.CurrentState = detecting;
			}
		};

		// The warning names Bluetooth when that is the current routing, and a generic external
		// device otherwise.
		suspended.OnStatusDisplayAction = delegate {
			OverlayController.Instance.ShowOverlay(
				OverlayType.Standard,
				"audioDetect_warning_popup",
				string.Empty,
				LocalizationFromScriptUtil.TryGetLocalizationForTerm(
					"AudioDetectionMethod_Warning",
					"Tracking is unavailable while playing audio through"
				) + ' ' +
				(AudioRouting.Instance.CurrentRouting == AudioRouting.Routing.Bluetooth ? 
				LocalizationFromScriptUtil.TryGetLocalizationForTerm("AudioDetectionMethod_BT", "a bluetooth device") :
				LocalizationFromScriptUtil.TryGetLocalizationForTerm("AudioDetectionMethod_External", "the current external output device")) +
				".\n\n" +
				LocalizationFromScriptUtil.TryGetLocalizationForTerm(
					"AudioDetectionMethod_Tip",
					"TIP: You can track with wired headphones."
				),
				string.Empty,
				"OK",
				string.Empty,
				false,
				null,
				null,
				null,
				OverlayController.Instance.Dismiss);
		};

		disabled.Enter = delegate {
			Debug.Log ("Disabled detection with method " + PreferredMethod.ToString() + " and route " + AudioRouting.Instance.CurrentRouting.ToString() + "\n");

			if (detectionDisabled != null) {
				detectionDisabled.gameObject.SetActive(true);
			}

			CurrentMethod = Method.None;
		};

		disabled.Exit = delegate {
			if (detectionDisabled != null) {
				detectionDisabled.gameObject.SetActive(false);
			}
		};

		// Empty on purpose: disabled is left only through a preference change, never through
		// Resume or a route change.
		disabled.Resume = delegate {
		};

		// Audio goes straight to detecting when input is available and microphone permission is
		// either granted or not yet asked for. If it was asked for and refused, an overlay offers
		// to open Settings. If input is unavailable, the machine goes to suspended. Symbolic
		// always goes to detecting.
		disabled.OnDetectionPreferenceChanged = delegate(Method method) {
			if(method == Method.Audio) {
				if(IsInputAvailableForRouting(AudioRouting.Instance.CurrentRouting)) {
					if(iOSAudio.HasMicrophonePermission() || !iOSAudio.IsMicrophonePermissionRequested()) {
						fsm.CurrentState = detecting;
					} else {
						OverlayController.Instance.ShowOverlay(
							OverlayType.Standard,
							"audioDetect_allowMicrophone_popup",
							string.Empty,
							LocalizationFromScriptUtil.TryGetLocalizationForTerm(
								"AudioDetectionMethod_AllowMicrophone",
								"Please allow microphone permission in the Settings.\n\nWould you like to open Settings now?"
							),
							string.Empty,
							LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_YES", "YES"),
							LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_NO", "NO"),
							false,
							null,
							null,
							null,
							delegate {
								iOSAudio.LaunchSettings();
								OverlayController.Instance.Dismiss();
							},
							delegate {
								// The state is switched explicitly here rather than left to the
								// preference observer, so the machine settles on disabled before
								// the tip is shown.
								PreferredMethod = ChordDetectionMethodController.Method.None;
								SwitchCurrentState();
								OverlayController.Instance.ShowOverlay(OverlayType.Standard, string.Empty, string.Empty,
									LocalizationFromScriptUtil.TryGetLocalizationForTerm(
										"AudioDetectionMethod_Tip_Options",
										"TIP\n\nYou can turn tracking on and off from the player options."
									), string.Empty, "OK", string.Empty, false, null, null, null,
									OverlayController.Instance.Dismiss);

								if (playerOptionsButton != null)
								{
									Highlighter.ShowHighlight(playerOptionsButton.transform as RectTransform, Highlighter.DefaultOptions);
								}

								OverlayController.Instance.Dismiss();
							}
						);
					}
				} else {
					fsm.CurrentState = suspended;
				}
			} else if(method == Method.Symbolic) {
				fsm.CurrentState = detecting;
			}
		};

		disabled.OnOutputRouteChanged = delegate(AudioRouting.Routing route) {
		};

		// Answering YES sets the preference to Audio, which comes back to
		// disabled.OnDetectionPreferenceChanged through the profile observer.
		disabled.OnStatusDisplayAction = delegate {
			OverlayController.Instance.ShowOverlay(
				OverlayType.Standard,
				string.Empty,
				string.Empty,
				LocalizationFromScriptUtil.TryGetLocalizationForTerm(
					"AudioDetectionMethod_Query", 
					"Tracking has been turned off.\n\nWould you like to start tracking now?"),
				string.Empty,
				LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_YES", "YES"),
				LocalizationFromScriptUtil.TryGetLocalizationForTerm("ButtonOption_NO", "NO"),
				false,
				null,
				null,
				null,
				delegate {
					PreferredMethod = ChordDetectionMethodController.Method.Audio;
					OverlayController.Instance.Dismiss();
				},
				delegate {
					OverlayController.Instance.Dismiss();
				});
		};

		// Preference writes, route changes and microphone denials are all sent through the current
		// state, so the state in effect when an event fires decides how it is handled.
		PlayerProfile.AddObserver(ChordDetectionPreferenceKey, delegate(string name, int value) {
			fsm.CurrentState.OnDetectionPreferenceChanged((Method) value);
		});

		AudioRouting.Instance.OnRoutingChanged.AddListener(delegate(AudioRouting.Routing routing) {
			fsm.CurrentState.OnOutputRouteChanged(routing);
		});

		MicrophoneInput.onMicrophonePermissionDenied.AddListener(delegate {
			SetPreferredMethod(Method.None);
		});

		// The initial state comes from the stored preference alone; Resume in OnEnable then
		// adjusts it for the current route.
		SwitchCurrentState();
	}

	void Start() {
		UpdateAnalytics();
	}

	void OnEnable() {
		// Permission is checked first so that the state Resume runs on already reflects a refusal
		// made outside the app.
		CheckMicrophonePermission();

		fsm.CurrentState.Resume();
	}

	void OnDisable() {
		// Leaving detecting writes CurrentMethod None while the component is inactive; OnEnable's
		// Resume can return to detecting.
		if(fsm.CurrentState == detecting) {
			fsm.CurrentState = suspended;
		}
	}

	/// <summary>
	/// The parameter hides the field, hence this.isPaused. Resume runs only on a real change from
	/// paused to unpaused, after the permission recheck.
	/// </summary>
	void OnApplicationPause(bool isPaused) {
		if(!isPaused) {
			CheckMicrophonePermission();
		}

		if(this.isPaused != isPaused) {
			this.isPaused = isPaused;
			if(!isPaused) {
				fsm.CurrentState.Resume();
			}
		}
	}

	void OnApplicationQuit() {
		fsm.CurrentState = null;
	}

	private static void UpdateAnalytics() {
	}

	private static bool IsInputAvailableForRouting(AudioRouting.Routing routing) {
		return true;
	}
}
