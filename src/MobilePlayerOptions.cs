/*
 * Drives the mobile playback options popup by mirroring an instrument configuration and several
 * stored profile flags into toggle and multiple-choice controls, and by writing user changes back.
 * Instrument setters update both the held configuration and the live FourChordsAudioSession at
 * once, while ApplyOptions assigns the whole configuration. Other toggles persist straight to
 * PlayerProfile or ChordDetectionMethodController. UpdateControls runs on Start and on every Enter
 * so the controls reflect current values.
 */
using UnityEngine;
using UnityEngine.UI;

public class MobilePlayerOptions : PlayerOptions {
    #region Defaults
    public const bool DefaultPlayerOptionLyrics = true;
    public const bool DefaultPlayerOptionFretboard = true;

    /// <summary>
    /// Chord recognition defaults on unless the app's default chord detection method is None.
    /// </summary>
    public static bool DefaultPlayerOptionChordRecognition => AppSettings.Instance().defaultChordDetectionMethod != ChordDetectionMethodController.Method.None;
    #endregion

    #region Editor
    [SerializeField]
    private TabSwitcher tabSwitcher = null;
    public Peldevio.TabNavigationController tabNavigationController;
    #endregion
    public PopupSettingMultipleChoice percussionSetting;
    public PopupSettingMultipleChoice guitarSetting;
    public PopupSettingMultipleChoice vocalSetting;
    public PopupSettingMultipleChoice transposingSetting;
    public PopupSettingToggle bassSetting;
    public PopupSettingToggle solnetorSetting;
    public PopupSettingToggle fretboardSetting;
    public PopupSettingToggle lyricsSetting;
    public PopupSettingToggle chordRecognitionSetting;
    public PopupSettingToggle audioChordDetectionSetting;
    public GameObject fretboardStyleSetting;

    /// <summary>
    /// One configuration shared by UpdateControls, the setters and ApplyOptions for the life of
    /// this component.
    /// </summary>
    private PersistentAudioSessionInstrumentConfiguration audioConfiguration = new PersistentAudioSessionInstrumentConfiguration(null);

    public bool Fretboard => PlayerProfile.GetBool("fretboard_enabled", DefaultPlayerOptionFretboard);
    public bool Lyrics => PlayerProfile.GetBool("lyrics_enabled", DefaultPlayerOptionLyrics);
    public bool ChordRecognition => PlayerProfile.GetBool("chord_recognition_enabled", DefaultPlayerOptionChordRecognition);
    /// <summary>
    /// In Solnetor mode the toggle reads on only for the Symbolic method, otherwise only for Audio;
    /// EnableAudioChordDetection writes the matching pair.
    /// </summary>
    public bool ChordDetection => AccessManager.IsSolnetorModeActive ? ChordDetectionMethodController.PreferredMethod == ChordDetectionMethodController.Method.Symbolic : ChordDetectionMethodController.PreferredMethod == ChordDetectionMethodController.Method.Audio;

    // Use this for initialization
    protected override void Start () {
        base.Start();
        UpdateControls();
    }

    public override void Enter()
    {
        base.Enter();
        UpdateControls();
    }

    public override void ApplyOptions()
    {
        FourChordsAudioSession.Instance.Assign(audioConfiguration);

    }
    public void UpdateControls()
    {
        // Enum values are used as choice indices, so each enum's order must match the order of
        // that setting's choice labels.
        percussionSetting.SetCurrentlySelected((int)audioConfiguration.PercussionConfiguration);
        vocalSetting.SetCurrentlySelected((int)audioConfiguration.LeadConfiguration);
        // Any backing other than None shows as on; SetBass only ever writes Full or None.
        bassSetting.SetToggleState(audioConfiguration.BackingConfiguration != BackingConfiguration.None);
        guitarSetting.SetCurrentlySelected((int)audioConfiguration.GuitarConfiguration);
        // An unset property defaults to DeviceForSong, so the toggle is on unless DeviceDisabled
        // is stored.
        solnetorSetting.SetToggleState(PlayerProfile.GetProperty("solnetor_sound", (int)Peldevio.Audio.BluetoothSoundModule.FourChordsDeviceConfiguration.DeviceForSong) != (int)Peldevio.Audio.BluetoothSoundModule.FourChordsDeviceConfiguration.DeviceDisabled);
        solnetorSetting.gameObject.SetActive(AccessManager.IsSolnetorModeActive);

        fretboardSetting.SetToggleState(Fretboard);

        // Guitar and fretboard controls are disabled whenever either navigator is past its first
        // tab, for example at tab index 1; with neither navigator present both stay enabled.
        if (tabNavigationController != null && tabNavigationController.currentTabIndex > 0)
        {
            guitarSetting.IsEnabled = false;
            fretboardSetting.IsEnabled = false;
        }
        else if (tabSwitcher != null && tabSwitcher.CurrentTab > 0)
        {
            guitarSetting.IsEnabled = false;
            fretboardSetting.IsEnabled = false;
        }
        else
        {
            guitarSetting.IsEnabled = true;
            fretboardSetting.IsEnabled = true;
        }

        if (fretboardStyleSetting != null)
        {
            // Shown only when custom fretboards are available, access is not limited and Solnetor
            // mode is off.
            fretboardStyleSetting.SetActive(FretboardCustomizationManager.HasCustomFretboards && !FretboardCustomizationManager.HasLimitedAccess && !AccessManager.IsSolnetorModeActive);
        }

        lyricsSetting.SetToggleState(Lyrics);
        chordRecognitionSetting.SetToggleState(ChordRecognition);
        audioChordDetectionSetting.SetToggleState(ChordDetection);
    }

    public void SetVocal(int vocal) {
		audioConfiguration.LeadConfiguration = (LeadConfiguration)vocal;
        // Writing the live session too makes the change heard at once, without waiting for
        // ApplyOptions.
        FourChordsAudioSession.Instance.LeadConfiguration = audioConfiguration.LeadConfiguration;
    }

    public void SetPercussion( int percussion ) {
		audioConfiguration.PercussionConfiguration = (PercussionConfiguration)percussion;
        FourChordsAudioSession.Instance.PercussionConfiguration = audioConfiguration.PercussionConfiguration;
    }

    public void SetGuitar(int mode) {
        audioConfiguration.GuitarConfiguration = (GuitarConfiguration)mode;
        FourChordsAudioSession.Instance.GuitarConfiguration = audioConfiguration.GuitarConfiguration;
    }

    public void SetBass(bool enabled) {
        audioConfiguration.BackingConfiguration = enabled ? BackingConfiguration.Full : BackingConfiguration.None;
        FourChordsAudioSession.Instance.BackingConfiguration = audioConfiguration.BackingConfiguration;
    }

    public void EnableFretboard(bool enabled) {
        // Profile toggles only persist the flag; the controls pick it up on the next
        // UpdateControls.
        PlayerProfile.SetBool("fretboard_enabled", enabled);
    }

    public void EnableLyrics(bool enabled) {
        PlayerProfile.SetBool("lyrics_enabled", enabled);
    }

    public void EnableSolnetor(bool enabled)
    {
        PlayerProfile.SetProperty("solnetor_sound", enabled ? (int)Peldevio.Audio.BluetoothSoundModule.FourChordsDeviceConfiguration.DeviceForSong : (int)Peldevio.Audio.BluetoothSoundModule.FourChordsDeviceConfiguration.DeviceDisabled);
    }

    public void EnableChordRecognition(bool enabled) {
        PlayerProfile.SetBool("chord_recognition_enabled", enabled);
    }

    public void EnableAudioChordDetection(bool enabled)
    {
        // Enabling picks Symbolic in Solnetor mode and Audio otherwise; disabling always picks
        // None.
        if (enabled && AccessManager.IsSolnetorModeActive)
        {
            ChordDetectionMethodController.SetPreferredMethod(ChordDetectionMethodController.Method.Symbolic);
        }
        else if (enabled)
        {
            ChordDetectionMethodController.SetPreferredMethod(ChordDetectionMethodController.Method.Audio);
        }
        else
        {
            ChordDetectionMethodController.SetPreferredMethod(ChordDetectionMethodController.Method.None);
        }
    }
}
