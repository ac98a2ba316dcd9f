using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// UnityEvent for resolution change.
/// </summary>
[System.Serializable]
public class OnResolutionChanged : UnityEvent<Resolution> { }

/// <summary>
/// Controls the system settings for the game.
/// </summary>
public class FourchordsSystemSettings : MonoBehaviour {
    // UnityEvent for notifying resolution changes.
    public OnResolutionChanged onResolutionChanged;

    // The selected resolution
    public Resolution selectedResolution;

    // The selected fullscreen boolean.
    public bool selectedFullscreen;

    // The selected vsync boolean.
    public bool selectedVsync;

    // The selected volume.
    public float selectedVolume = 1f;

    // The selected audio quality.
    public FCAudioSession.AudioPerformance selectedAudioQuality;

    // Determines whether menu sounds are enabled.
    public bool menuSoundsEnabled = true;

    // Strings for accessing system settings.
    public static string resolutionKeyWidth = "selected_resolution_width";
    public static string resolutionKeyHeight = "selected_resolution_height";
    public static string resolutionRefreshKey = "selected_resolution_refresh";
    public static string fullscreenKey = "selected_isfullscreen";
    public static string vsyncKey = "selected_vsync";
    public static string volumeKey = "selected_volume";
    public static string audioQualityKey = "selected_audio_quality";
    public static string menuSoundsKey = "menu_sounds";
    public static string menuMusicKey = "menu_music";
    public static bool menuMusicEnabled = true;

    // Fallback resolution if the user's saved one is invalid
    public int resolutionWidth = 1024;
    public int resolutionHeight = 576;

    // We use the system settings object to cache the audio session.
    private FCAudioSession audioSession;

    [SerializeField]
    private AudioSource menuMusicSource;

    /// <summary>
    /// Load the previous system settings.
    /// </summary>
    private void Awake() {
        if (PlayerPrefs.GetInt(fullscreenKey, 0) == 1) {
            selectedFullscreen = true;
        } else {
            selectedFullscreen = false;
        }
        if (PlayerPrefs.GetInt(vsyncKey, 0) == 1) {
            selectedVsync = true;
        } else {
            selectedVsync = false;
        }

        selectedResolution.width = PlayerPrefs.GetInt(resolutionKeyWidth, 0);
        selectedResolution.height = PlayerPrefs.GetInt(resolutionKeyHeight, 0);
        selectedResolution.refreshRate = PlayerPrefs.GetInt(resolutionRefreshKey, 0);
        if (selectedResolution.width == 0 || selectedResolution.width > Screen.width) {
            selectedResolution.width = resolutionWidth;
            selectedResolution.height = resolutionHeight;
        }
        selectedVolume = PlayerPrefs.GetFloat(volumeKey, 1f);
        menuSoundsEnabled = PlayerPrefs.GetInt(menuSoundsKey, 1) == 1 ? true : false;
        menuMusicEnabled = PlayerPrefs.GetInt(menuMusicKey, 1) == 1 ? true : false;

        selectedAudioQuality = (FCAudioSession.AudioPerformance)PlayerPrefs.GetInt(audioQualityKey, (int)FCAudioSession.AudioPerformance.Medium);
    }

    // Apply the settings once game starts
    private void Start() {
        ApplyGraphicsSettings();
        ApplyAudioSettings();
    }

    /// <summary>
    /// Sets the resolution.
    /// </summary>
    /// <param name="resolution">The selected resolution</param>
    public void SetResolution(Resolution resolution) {
        selectedResolution = resolution;
    }

    /// <summary>
    /// Sets fullscreen.
    /// </summary>
    /// <param name="fullscreen">The selected fullscreen</param>
    public void SetFullscreen(bool fullscreen) {
        selectedFullscreen = fullscreen;
    }

    /// <summary>
    /// Sets vsync.
    /// </summary>
    /// <param name="vsync">The selected vsync</param>
    public void SetVsync(bool vsync) {
        selectedVsync = vsync;
    }

    /// <summary>
    /// Sets the volume.
    /// </summary>
    /// <param name="volume">The selected volume</param>
    public void SetVolume(float volume) {
        selectedVolume = volume;
    }

    /// <summary>
    /// Sets menu sounds.
    /// </summary>
    /// <param name="enabled">Whether menu sounds are enabled</param>
    public void SetMenuSounds(bool enabled) {
        menuSoundsEnabled = enabled;
    }

    /// <summary>
    /// Sets menu music.
    /// </summary>
    /// <param name="enabled">Whether menu music is enabled</param>
    public void SetMenuMusic(bool enabled) {
        menuMusicEnabled = enabled;
    }

    /// <summary>
    /// Sets the audio quality.
    /// </summary>
    /// <param name="quality">The audio quality</param>
    public void SetAudioQuality(FCAudioSession.AudioPerformance quality) {
        selectedAudioQuality = quality;
    }

    /// <summary>
    /// Applies audio settings to the system.
    /// </summary>
    public void ApplyAudioSettings() {
        ApplyVolume();
        ApplyAudioQuality();
        ApplyMenuSoundsSetting();
        ApplyMenuMusicSetting();
    }

    /// <summary>
    /// Applies graphics settings to the system.
    /// </summary>
    public void ApplyGraphicsSettings() {
        ApplyResolution();
        ApplyFullscreen();
        ApplyVsync();
    }

    // Applies the selected volume, and saves it.
    private void ApplyVolume() {
        AudioListener.volume = selectedVolume;
        PlayerPrefs.SetFloat(volumeKey, selectedVolume);
    }

    // Applies the selected audio quality to the audio session, and saves it.
    private void ApplyAudioQuality() {
        PlayerPrefs.SetInt(audioQualityKey, (int)selectedAudioQuality);
        AudioSession.Performance = selectedAudioQuality;
    }

    // Applies the menu sounds setting. 
    private void ApplyMenuSoundsSetting() {
        PlayerPrefs.SetInt(menuSoundsKey, menuSoundsEnabled ? 1 : 0);
        AudioEffectManager.SetEnabled(menuSoundsEnabled);
    }

    // Applies the menu music setting. 
    private void ApplyMenuMusicSetting() {
        PlayerPrefs.SetInt(menuMusicKey, menuMusicEnabled ? 1 : 0);

        if (menuMusicEnabled && !menuMusicSource.isPlaying) {
            menuMusicSource.Play();
        } else if (!menuMusicEnabled && menuMusicSource.isPlaying) {
            Debug.Log("Stopping music");
            menuMusicSource.Stop();
        }
    }

    // Applies and saves the selected resolution.
    private void ApplyResolution() {
        if (selectedResolution.width > 0 && selectedResolution.height > 0) {
            Screen.SetResolution(selectedResolution.width, selectedResolution.height, selectedFullscreen, selectedResolution.refreshRate);
            PlayerPrefs.SetInt(resolutionKeyWidth, selectedResolution.width);
            PlayerPrefs.SetInt(resolutionKeyHeight, selectedResolution.height);
            PlayerPrefs.SetInt(resolutionRefreshKey, selectedResolution.refreshRate);
            onResolutionChanged.Invoke(selectedResolution);
        }
    }

    // Applies and saves the selected fullscreen mode.
    private void ApplyFullscreen() {
        Screen.fullScreen = selectedFullscreen;
        if (selectedFullscreen) {
            PlayerPrefs.SetInt(fullscreenKey, 1);
        } else {
            PlayerPrefs.SetInt(fullscreenKey, 0);
        }
    }

    // Applies and saves the selected vsync.
    private void ApplyVsync() {
        QualitySettings.vSyncCount = selectedVsync ? 1 : 0;
        PlayerPrefs.SetInt(vsyncKey, QualitySettings.vSyncCount);
    }
    
    // Gets a cached audio reference from the game's persistent object.
    private FCAudioSession AudioSession {
        get {
            // Cache in case we use it while pausing.
            if (audioSession == null) {
                GameObject mainCamera = GameObject.Find("Main Camera");
                if (mainCamera != null) {
                    audioSession = mainCamera.GetComponent<FCAudioSession>();
                }
            }
            return audioSession;
        }
    }
}
