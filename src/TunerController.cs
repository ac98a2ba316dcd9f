/*
 * Runs the tuner screen with a small state machine that switches between automatic string
 * detection, manual selection and reference-tone playback, enabling or disabling the pitch logic,
 * the reference player and the microphone to match. The chosen mode is saved in PlayerPrefs and
 * broadcast through onTunerModeChanged, which also serves as the tab-change event. Entering
 * restores the saved mode, relabels the string toggles from the current tuning and configures
 * audio after a 0.75 s delay. String picks flow through TargetString to the logic and the active
 * state, while SetInTuneState logs tuned strings and plays a sound once per target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Utility;

public class TunerController : StateBehaviour, IObservableTabView
{
	public TunerLogic logic;

	public TunerPlayer player;

	public NaviButton[] modeButtons;

	public string[] modeMessages;

	public Toggle[] handles;

	public TunerString[] strings;

	public Text messageDisplay;

	public AudioSource inTuneAudioSource;

	public MicrophoneInput microphone;

	[SerializeField]
	private int defaultTuningModeIndex = 1;

	public UnityEventWithInt onTunerModeChanged;

	private FiniteStateMachine<State> fsm = new FiniteStateMachine<State>();

	private State autoSelectionState = new State();

	private State tuningHintState = new State();

	private State manualSelectionState = new State();

	private State tuningReferenceState = new State();

	public const string TuningMethodPreferencePlayerPrefsKey = "tuner_mode";

	private const int TunerModeManual = 0;

	private const int TunerModeAutomatic = 1;

	private const int TunerModeReference = 2;

	private int currentStringIndex;

	private bool isInTune;

	public bool IsActive = true;

	private bool hasGeneratedSkillEvent;

	private bool isProcessing;

	/// <summary>
	/// -1 means nothing has been logged yet, so the first in-tune string, including index 0, is
	/// logged.
	/// </summary>
	private int previouslyReportedInTuneString = -1;

	/// <summary>
	/// The hint state falls back to manual selection once TuningReferencePlaybackDuration of real
	/// time has passed since this moment.
	/// </summary>
	private float tuningReferencePlaybackBeginTime;

	private const float TuningReferencePlaybackDuration = 1f;

	private static int StringCount
	{
		get
		{
			return ChordService.StringCount;
		}
	}

	/// <summary>
	/// Reading falls back to defaultTuningModeIndex when the key is unset; writing saves the value
	/// and fires onTunerModeChanged, so every mode change also raises OnTabChanged.
	/// </summary>
	private int TunerMode
	{
		get
		{
			return PlayerPrefs.GetInt("tuner_mode", defaultTuningModeIndex);
		}
		set
		{
			PlayerPrefs.SetInt("tuner_mode", value);
			onTunerModeChanged.Invoke(value);
		}
	}

	public UnityEventWithInt OnTabChanged
	{
		get
		{
			return onTunerModeChanged;
		}
	}

	public int CurrentTab
	{
		get
		{
			return TunerMode;
		}
	}

	public string CurrentAnalyticsName
	{
		get
		{
			// Any stored value outside 0–2 gets the generic name.
			switch (TunerMode)
			{
				case TunerModeManual:
					return "tuner_manual";
				case TunerModeAutomatic:
					return "tuner_automatic";
				case TunerModeReference:
					return "tuner_reference";
				default:
					return "tuner";
			}
		}
	}

	private void Start()
	{
		SetStringButtonsInteractable(true);
		autoSelectionState.Enter = delegate
		{
			Log.Message("Auto enter");
			logic.StringSelectionMode = TunerLogic.StringSelection.Automatic;
			logic.enabled = true;
		};
		// Picking a string while in automatic mode saves manual mode and switches to the manual
		// state, so the picked string stays targeted.
		autoSelectionState.OnStringSelected = delegate(int stringIndex)
		{
			Log.Message("Auto string " + stringIndex);
			UpdateStringSelectionModeIndex(TunerModeManual);
			fsm.CurrentState = manualSelectionState;
		};
		tuningHintState.Enter = delegate
		{
			Log.Message("Play enter");
			tuningReferencePlaybackBeginTime = Time.realtimeSinceStartup;
			logic.enabled = false;
			// Before StartProcessing has run, the microphone is left untouched; after it, the
			// reference configuration turns the microphone off while the tone plays.
			if (isProcessing)
			{
				SetAudioConfiguration(TunerModeReference);
			}
			player.gameObject.SetActive(true);
			player.PlayAudio(currentStringIndex);
		};
		tuningHintState.Update = delegate
		{
			if (Time.realtimeSinceStartup > tuningReferencePlaybackBeginTime + TuningReferencePlaybackDuration)
			{
				fsm.CurrentState = manualSelectionState;
			}
		};
		tuningHintState.OnStringSelected = delegate(int stringIndex)
		{
			Log.Message("Play string " + stringIndex);
			// Restarting the timer gives each newly picked string its own full second before the
			// fallback to manual.
			tuningReferencePlaybackBeginTime = Time.realtimeSinceStartup;
			player.PlayAudio(stringIndex);
		};
		tuningHintState.Exit = delegate
		{
			Log.Message("Play exit");
			player.gameObject.SetActive(false);
			if (isProcessing)
			{
				SetAudioConfiguration(TunerModeManual);
			}
		};
		manualSelectionState.Enter = delegate
		{
			Log.Message("Manual enter");
			logic.StringSelectionMode = TunerLogic.StringSelection.Manual;
			logic.enabled = true;
		};
		manualSelectionState.OnStringSelected = delegate(int stringIndex)
		{
			Log.Message("Manual string " + stringIndex);
		};
		tuningReferenceState.Enter = delegate
		{
			Log.Message("Reference enter");
			logic.StringSelectionMode = TunerLogic.StringSelection.Manual;
			// Pitch logic is off so that detection does not run while reference tones play.
			logic.enabled = false;
			player.PlayAudio(currentStringIndex);
		};
		tuningReferenceState.OnStringSelected = delegate(int stringIndex)
		{
			Log.Message("Reference string " + stringIndex);
			player.PlayAudio(stringIndex);
		};
		// The initial state comes from the serialized default; Enter later applies the stored
		// mode.
		switch (defaultTuningModeIndex)
		{
			case TunerModeManual:
				fsm.CurrentState = manualSelectionState;
				break;
			case TunerModeAutomatic:
				fsm.CurrentState = autoSelectionState;
				break;
			case TunerModeReference:
				fsm.CurrentState = tuningReferenceState;
				break;
		}
		// OnDestroy removes this subscription so the static event keeps no reference to a
		// destroyed controller.
		ChordService.onChordDefinitionChanged += UpdateTuning;
	}

	private void OnDestroy()
	{
		ChordService.onChordDefinitionChanged -= UpdateTuning;
	}

	public override void Enter()
	{
		hasGeneratedSkillEvent = false;
		SetStringSelectionModeIndex(TunerMode);
		// Exit restores the system sleep setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		UpdateTuning();
		// Until this fires, isProcessing stays false, so mode changes leave the microphone alone;
		// Exit cancels it if the screen is left sooner.
		Invoke("StartProcessing", 0.75f);
	}

	private void StartProcessing()
	{
		SetAudioConfiguration(TunerMode);
		isProcessing = true;
	}

	public override void Exit()
	{
		CancelInvoke("StartProcessing");
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		isProcessing = false;
	}

	protected override void Update()
	{
		base.Update();
		fsm.Update();
	}

	public int TargetString
	{
		get
		{
			return currentStringIndex;
		}
		set
		{
			// Clearing isInTune lets the in-tune sound play again for the new target; the current
			// state's handler may then change state, as the automatic one does.
			isInTune = false;
			currentStringIndex = value;
			logic.TargetString = value;
			fsm.CurrentState.OnStringSelected(value);
		}
	}

	/// <summary>
	/// Only updates the UI and flags; unlike TargetString it notifies neither the logic nor the
	/// state. stringIndex must be a valid index into handles.
	/// </summary>
	public void OnTargetStringChanged(int stringIndex)
	{
		currentStringIndex = stringIndex;
		handles[stringIndex].Set(true, false);
		for (int i = 0; i < strings.Length; i++)
		{
			strings[i].SetHighlight(i == stringIndex);
		}
		handles[stringIndex].GetComponent<ToggleHighlightText>().ForceRefresh();
		isInTune = false;
	}

	public void OnTargetStringSelected(int stringIndex)
	{
		IsActive = true;
	}

	public void OnTuneOffsetChanged(float tuneOffset)
	{
	}

	public void SetStringButtonsInteractable(bool isInteractable)
	{
		foreach (Toggle toggle in handles)
		{
			toggle.interactable = isInteractable;
		}
	}

	public void SetInTuneState(bool inTune)
	{
		// Reports are ignored until OnTargetStringSelected sets IsActive again.
		if (!IsActive)
		{
			return;
		}
		if (inTune && !hasGeneratedSkillEvent)
		{
			hasGeneratedSkillEvent = true;
		}
		// Logs only when the string differs from the last one logged: strings 2, 2, 3, 2 log three
		// events.
		if (inTune && currentStringIndex != previouslyReportedInTuneString)
		{
			// Any non-zero selection mode is reported as automatic.
			string mode = ((logic.StringSelectionMode != 0) ? "automatic" : "manual");

			MellevelAnalytics.Instance().FlurryLogEvent("TunedString", new Dictionary<string, string>
			{
				{ "stringIndex", $"{currentStringIndex}" },
				{ "mode", mode }
			});

			previouslyReportedInTuneString = currentStringIndex;
		}
		// The sound plays once per target until TargetString or OnTargetStringChanged clears
		// isInTune.
		if (inTune && !isInTune)
		{
			isInTune = true;
			inTuneAudioSource.Play();
		}
	}

	public void SetStringSelectionModeIndex(int modeIndex)
	{
		// A mode outside 0–2 leaves the state unchanged; when messageDisplay is set, modeIndex
		// must also index modeMessages.
		UpdateStringSelectionModeIndex(modeIndex);
		switch (modeIndex)
		{
			case TunerModeAutomatic:
				fsm.CurrentState = autoSelectionState;
				break;
			case TunerModeManual:
				fsm.CurrentState = manualSelectionState;
				break;
			case TunerModeReference:
				fsm.CurrentState = tuningReferenceState;
				break;
		}
	}

	/// <summary>
	/// Saves the mode and sets the buttons, message and components, but leaves the state machine's
	/// state to the caller.
	/// </summary>
	public void UpdateStringSelectionModeIndex(int modeIndex)
	{
		TunerMode = modeIndex;
		for (int i = 0; i < modeButtons.Length; i++)
		{
			modeButtons[i].SetPressed(i == modeIndex);
		}
		if (messageDisplay != null)
		{
			messageDisplay.text = modeMessages[modeIndex];
		}
		logic.StringSelectionMode = ((modeIndex != TunerModeAutomatic) ? TunerLogic.StringSelection.Manual : TunerLogic.StringSelection.Automatic);
		// Reference mode enables the player and disables pitch logic; other modes do the reverse.
		player.gameObject.SetActive(modeIndex == TunerModeReference);
		logic.enabled = modeIndex != TunerModeReference;
		if (isProcessing)
		{
			SetAudioConfiguration(modeIndex);
		}
	}

	public void UpdateTuning()
	{
		// Toggles run opposite to string indices: with six strings, toggle 0 shows string 5.
		// handles needs at least StringCount entries.
		for (int i = 0; i < StringCount; i++)
		{
			Text label = handles[i].transform.Find("Label").gameObject.GetComponent<Text>();
			label.text = ChordService.NoteNameForString(StringCount - 1 - i);
		}
	}

	private void SetAudioConfiguration(int modeIndex)
	{
		// The microphone runs in every mode except reference.
		if (modeIndex != TunerModeReference)
		{
			microphone.gameObject.SetActive(true);
		}
		else
		{
			microphone.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// TargetString calls OnStringSelected without a null check, and each state built in Start
	/// assigns it.
	/// </summary>
	private class State : FiniteStateMachineState
	{
		public StringSelectionDelegate OnStringSelected;

		public delegate void StringSelectionDelegate(int stringIndex);
	}
}
