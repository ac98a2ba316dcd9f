/*
 * Drives a playback screen tied to an external device. On Enter it subscribes to device add and
 * remove events, connects an available device, restyles the shared fretboard and resets scoring,
 * and Exit undoes each of these. The mode setter rewires the strum detector: completed strums go
 * to PlayChord in Learn mode, and begun strums go to PlayLogic in Play mode. A connected device's
 * tutor mode is saved and forced to 1, then written back when the device changes or the screen
 * exits. The stored sound preference pauses the native audio unless it is Free.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// View logic for Solnetor, shows LEARN and PLAY fretboards depending on mode.
public class SolnetorController : PlaybackBehaviour
{
	public enum Mode
	{
		Learn,
		Play
	}

	/// <summary>
	/// These values are stored as ints under the "solnetor_sound" profile key and also serve as
	/// toggle indexes in the sound popup. Only Free leaves native audio running.
	/// </summary>
	public enum Sound
	{
		None,
		Chord,
		Free
	}

	public BTConnectHandler connectHandler;

	public ConnectionManager connectionManager;

	public GameObject scoreDisplay;

	public StrumDetector strumDetector;

	public PlayLogic playLogic;

	public Fretboard fretboard;
	public Sprite fretboardImage;
	public float fretboardVerticalPosition;

	public Text statusText;

	public GameObject performanceWarningPopup;

	public GameObject soundSelectionPopup;

	/// <summary>
	/// These events are forwarded only while TrackingEnabled is set.
	/// </summary>
	public SymbolicChordDynamicDetector.ChordDetectionEvent onDetectedChord = null;
	public SymbolicChordDynamicDetector.ChordDetectionEvent onMissedChord = null;
	public UnityEventWithFloat onCorrectChordAt = null;

	private Mode playerMode = Mode.Play;

	public Mode mode
	{
		get
		{
			return playerMode;
		}
		set
		{
			// The old mode's listener is removed first, so switching modes, or setting the same
			// mode again, never leaves two listeners attached.
			switch(playerMode)
			{
				case Mode.Learn:
					strumDetector.onStrumCompleted.RemoveListener(PlayChord);
					break;
				case Mode.Play:
					strumDetector.onStrumBegan.RemoveListener(playLogic.UpdateWithChordStrum);
					break;
			}

			playerMode = value;

			switch (playerMode)
			{
				case Mode.Learn:
					scoreDisplay.SetActive(false);
					strumDetector.onStrumCompleted.AddListener(PlayChord);
					strumDetector.allowStrokesOnMutedStrings = false;
					break;
				case Mode.Play:
					// In Play mode, the score shows only while the fretboard object is active.
					scoreDisplay.SetActive(fretboard.gameObject.activeSelf);
					strumDetector.onStrumBegan.AddListener(playLogic.UpdateWithChordStrum);
					strumDetector.allowStrokesOnMutedStrings = true;
					break;
			}

			UpdateConnectionStatus();
		}
	}

	public bool TrackingEnabled { get; set; }
	
	/// <summary>
	/// Holds the connected device's own tutor mode while this screen forces it to 1, so it can be
	/// written back later.
	/// </summary>
	private int deviceTutorMode;

	/// <summary>
	/// Makes sure UpdateSolnetorSounds adds its profile listener only once.
	/// </summary>
	private bool solnetorSoundListening;

	/// <summary>
	/// These are captured by CustomizeFretboard and written back by RestoreFretboard.
	/// </summary>
	private float normalFretboardVerticalPosition;
	private Sprite normalFretboardImage;
	private Color normalFretboardLabelColor = Color.white;
	private Color normalFretboardTargetIndicatorColor = Color.white;

	public void PlayChord(string chord)
	{
		// Goes from the highest string index down to 0 and plays each string whose fret index
		// isn't -1 at the current chord level.
		for (int stringIndex = ChordService.StringCount - 1; stringIndex >= 0; stringIndex--)
		{
			int fretIndex = ChordService.FretIndex(chord, stringIndex, ChordService.chordLevel);
			if (fretIndex != -1)
			{
				AudioSession.TriggerNote(ChordService.PitchForFretOnString(stringIndex, fretIndex));
			}
		}
	}

	protected override void Start()
	{
		base.Start();

		// Set a default preferred sound, either there is no preferred sound, or the user changed the setting
		// back to the first option after having changed it to something else.
		if (PlayerProfile.GetProperty("solnetor_sound", (int)Sound.Free) == (int)Sound.Chord)
		{
			PlayerProfile.SetProperty("solnetor_sound", (int)Sound.Free);
		}

		// Fret changes reported by the device manager go straight to the fretboard.
		DeviceManager.Instance.onChangeFretWithString.AddListener(fretboard.SetCurrentFret);

		GuitarDiaryManager.Instance().onChordLevelChanged += OnChordLevelChanged;
		// Called once right away so the detector matches the current level before any change event
		// arrives.
		OnChordLevelChanged(GuitarDiaryManager.Instance().GetCurrentChordLevel());

		PlayerProfile.nameToUpdateEvent["fretboard_enabled"] += OnFretboardEnabledChanged;

		connectHandler.onShowMidiDeviceManager.AddListener(()=> 
		{
			if (performanceWarningPopup != null)
			{
				// The performance warning shows once, the first time the device screen opens with
				// audio performance below Best; the profile flag stops it from showing again.
				if (DeviceManager.Instance.Performance != DeviceManager.AudioPerformance.Best && !PlayerProfile.GetBool("solnetor_performance_warning", false))
				{
					performanceWarningPopup.SetActive(true);
					PlayerProfile.SetBool("solnetor_performance_warning", true);
				}
			}
		});

		// After half a second, opens the device list if the manager knows no device.
		StartCoroutine(FirstTimePopout());

		// Runs the setter so the listener for the starting mode gets attached.
		mode = playerMode;
	}

	public void Reset()
	{
		// Clears the scores, gives the strum detector the song's chords converted for the current
		// chord level, and zeroes every ValueDisplay child.
		playLogic.Reset();

		if (CurrentSong.song != null)
		{
			List<string> chordNames = new List<string>();
			foreach (string key in CurrentSong.song.usedChords())
			{
				chordNames.Add(ChordService.ChordForCurrentChordLevel(key));
			}

			strumDetector.chords = chordNames;
		}
		
		foreach (ValueDisplay display in GetComponentsInChildren<ValueDisplay>())
		{
			display.value = 0;
		}
	}

	IEnumerator FirstTimePopout()
	{
		yield return new WaitForSeconds(0.5f);

		if (connectHandler != null && DeviceManager.Instance.CurrentDeviceList.Count == 0)
		{
			connectHandler.ShowBTMIDIDevices();
		}
	}

	private void OnChordLevelChanged(ChordLevel chordLevel)
	{
		// The Easy level lets single-string chords be detected.
		strumDetector.detectSingleStringChords = chordLevel == ChordLevel.Easy;
	}

	private void OnDestroy()
	{
		GuitarDiaryManager.Instance().onChordLevelChanged -= OnChordLevelChanged;
		PlayerProfile.nameToUpdateEvent["fretboard_enabled"] -= OnFretboardEnabledChanged;
	}

	private void OnFretboardEnabledChanged(string name, int value)
	{
		// The score shows only in Play mode, with the profile value 1 and an active fretboard.
		scoreDisplay.SetActive(mode == Mode.Play && value == 1 && fretboard.gameObject.activeSelf);
	}

	public override void Enter()
	{
		Debug.Log("Enter Solnetor\n");
		foreach (GalmeraDevice device in DeviceManager.Instance.CurrentDeviceList)
		{
			Debug.Log("Found device " + device.Name + " -------------------------------------------------\n");
		}

		DeviceManager.Instance.onDeviceAdded += OnDeviceAdded;
		DeviceManager.Instance.onDeviceRemoved += OnDeviceRemoved;

		// With no connected device, an available one is connected. Otherwise the connected
		// device's tutor mode is saved and forced to 1, just as ConnectDevice does.
		if (!DeviceManager.Instance.HasDevice && DeviceManager.Instance.IsDeviceAvailable)
		{
			ConnectDevice(DeviceManager.Instance.GetAvailableDevice());
		}
		else if (DeviceManager.Instance.HasDevice)
		{
			deviceTutorMode = DeviceManager.Instance.CurrentDevice.TutorMode;
			DeviceManager.Instance.CurrentDevice.TutorMode = 1;
		}

		CustomizeFretboard();
		
		UpdateConnectionStatus();
		UpdateSolnetorSounds();

		// Reset comes last, so the strum detector gets the current song's chords.
		Reset();
	}

	public override void Exit()
	{
		Debug.Log("Exit Solnetor\n");

		DeviceManager.Instance.onDeviceAdded -= OnDeviceAdded;
		DeviceManager.Instance.onDeviceRemoved -= OnDeviceRemoved;

        if (DeviceManager.Instance.HasDevice)
		{
			// The tutor mode is written back here, and ConnectDevice(null) writes the same saved
			// value again before switching.
			DeviceManager.Instance.CurrentDevice.TutorMode = deviceTutorMode;

			ConnectDevice(null);
			UpdateConnectionStatus();
		}

		// RestoreFretboard relies on CustomizeFretboard having run in Enter, since the values it
		// restores are captured there.
		RestoreFretboard();

		// Both listeners are removed whatever the mode, which detaches the detector from this
		// screen.
		strumDetector.onStrumCompleted.RemoveListener(PlayChord);
		strumDetector.onStrumBegan.RemoveListener(playLogic.UpdateWithChordStrum);

		// Native audio is unpaused on leaving, whatever the sound preference.
		SolnetorBinding.PauseAudio(false);
	}

	public void OnDetectedChord(string chord, float position, float length)
	{
		if (TrackingEnabled)
		{
			onDetectedChord.Invoke(chord, position, length);
		}
	}

	public void OnMissedChord(string chord, float position, float length)
	{
		if (TrackingEnabled)
		{
			onMissedChord.Invoke(chord, position, length);
		}
	}

	public void OnCorrectChordAt(float position)
	{
		if (TrackingEnabled)
		{
			onCorrectChordAt.Invoke(position);
		}
	}

	private void CustomizeFretboard()
	{
		// Saves the original vertical position, sprite and colors before applying this screen's
		// look. It then moves the connection icon under the fretboard as its first child, so the
		// icon draws behind the fretboard's other children.
		Vector3 anchoredPosition = fretboard.GetComponent<RectTransform>().anchoredPosition;
		normalFretboardVerticalPosition = anchoredPosition.y;
		anchoredPosition.y = fretboardVerticalPosition;
		fretboard.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;

		normalFretboardImage = fretboard.background.sprite;

		normalFretboardLabelColor = fretboard.LabelColor;
		normalFretboardTargetIndicatorColor = fretboard.TargetIndicatorColor;

		fretboard.background.sprite = fretboardImage;
		fretboard.LabelColor = Color.white;
		fretboard.TargetIndicatorColor = Color.white;

		connectionManager.GetComponent<RectTransform>().SetParent(fretboard.GetComponent<RectTransform>(), false);
		connectionManager.GetComponent<RectTransform>().SetAsFirstSibling();
		connectionManager.gameObject.SetActive(true);
	}

	private void RestoreFretboard()
	{
		Vector3 anchoredPosition = fretboard.GetComponent<RectTransform>().anchoredPosition;
		anchoredPosition.y = normalFretboardVerticalPosition;
		fretboard.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;

		fretboard.background.sprite = normalFretboardImage;
		fretboard.LabelColor = normalFretboardLabelColor;
		fretboard.TargetIndicatorColor = normalFretboardTargetIndicatorColor;

		// The icon stays parented to the fretboard and is only hidden.
		connectionManager.gameObject.SetActive(false);
	}

	protected override void OnSongStart()
	{
		Reset();
	}

	private void OnDeviceAdded(GalmeraDevice device)
	{
		Debug.Log("Added device " + device.Name + " ------------------------------------------------\n");

		if (!DeviceManager.Instance.HasDevice && DeviceManager.Instance.IsDeviceAvailable)
		{
			ConnectDevice(DeviceManager.Instance.GetAvailableDevice());

			UpdateConnectionStatus();
		}
	}

	private void OnDeviceRemoved(GalmeraDevice device)
	{
		Debug.Log("Removed device " + device.Name + " ------------------------------------------------\n");

		// Only the removal of the connected device matters, and it is matched by name.
		if (DeviceManager.Instance.HasDevice &&
			DeviceManager.Instance.CurrentDevice.Name.Equals(device.Name))
		{
			ConnectDevice(null);

			// If there is another device connected, connect to that one instead.
			if (DeviceManager.Instance.IsDeviceAvailable)
			{
				ConnectDevice(DeviceManager.Instance.GetAvailableDevice());
			}

			UpdateConnectionStatus();
		}
	}

	private void UpdateConnectionStatus()
	{
		// 'Connected' text is displayed on the general 'Connect' button (only when not using LEARN fretboard)
		if (statusText != null && DeviceManager.Instance != null)
		{
			statusText.text = DeviceManager.Instance.HasDevice ? "Connected" : "Disconnected";
		}

		// 'Connected' picture is displayed on the fretboard (only when using LEARN fretboard)
		if (connectionManager != null && DeviceManager.Instance != null)
		{
			connectionManager.SetConnected(DeviceManager.Instance.HasDevice);

			// In Play mode the icon shifts 36 units right and shows only while disconnected; in
			// Learn mode it sits at x 0 and always shows.
			float x = mode == Mode.Play ? 36 : 0;
			float y = 0;
			connectionManager.GetComponent<RectTransform>().anchoredPosition = new Vector3(x, y, 0);
			connectionManager.gameObject.SetActive(mode == Mode.Learn || !DeviceManager.Instance.HasDevice);
		}

		if (scoreDisplay != null && DeviceManager.Instance != null)
		{
			// In Play mode with no device, the score shrinks to 0.6 scale and moves 35 units left
			// of the fretboard's x; otherwise it is full size and aligned with it. Its width
			// always follows the fretboard's.
			bool useSmallScore = mode == Mode.Play && !DeviceManager.Instance.HasDevice;

			RectTransform scoreRect = scoreDisplay.GetComponent<RectTransform>();
			float scale = useSmallScore ? 0.6f : 1.0f;
			scoreRect.localScale = new Vector3(scale, scale, 1);
			
			Vector2 vec = scoreDisplay.GetComponent<RectTransform>().sizeDelta;
			vec.x = fretboard.GetComponent<RectTransform>().sizeDelta.x;
			scoreDisplay.GetComponent<RectTransform>().sizeDelta = vec;

			vec = scoreDisplay.GetComponent<RectTransform>().anchoredPosition;
			vec.x = fretboard.GetComponent<RectTransform>().anchoredPosition.x - (useSmallScore ? 35 : 0);
			scoreDisplay.GetComponent<RectTransform>().anchoredPosition = vec;
		}
	}

	private void ConnectDevice(GalmeraDevice device)
	{
		// Writes the old device's tutor mode back before switching, resets the fretboard, then
		// saves the new device's tutor mode and forces it to 1. Exit and OnDeviceRemoved pass null
		// here.
		if (DeviceManager.Instance.HasDevice)
		{
			DeviceManager.Instance.CurrentDevice.TutorMode = deviceTutorMode;
		}

		fretboard.ResetState();

		DeviceManager.Instance.ConnectDevice(device);

		if (DeviceManager.Instance.HasDevice)
		{
			deviceTutorMode = DeviceManager.Instance.CurrentDevice.TutorMode;
			DeviceManager.Instance.CurrentDevice.TutorMode = 1;
		}

		UpdateSolnetorSounds();
	}

	private void UpdateSolnetorSounds()
	{
		// Native audio is paused unless the stored preference is Free. The listener added once
		// below keeps this in sync when the preference changes later.
		SolnetorBinding.PauseAudio(PlayerProfile.GetProperty("solnetor_sound", (int)Sound.Free) != (int)Sound.Free);

        if (!solnetorSoundListening)
        {
            solnetorSoundListening = true;
            PlayerProfile.nameToUpdateEvent["solnetor_sound"] += (name, value) =>
            {
                SolnetorBinding.PauseAudio(value != (int)Sound.Free);
            };
        }
    }
}
