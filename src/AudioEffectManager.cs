using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// This class manages all UI button sounds for the game
/// </summary>
public class AudioEffectManager : MonoBehaviour {
    // type of sound effect
    public enum SoundEffect {
        Selection,
        Submit,
        Click
    }

    [System.Serializable]
    public class AudioPiece {
        public SoundEffect Sound;
        public AudioClip AudioClip;
    }

    /// the single instance of this object
    private static AudioEffectManager _instance;

    private static bool _enabled = true;

    // The audio source to play a sound on click as our own sounds might break with time
    public AudioSource audioSource;

    private static float soundEffectPlayTime = 0f;
    private static float duplicateSoundEffectBuffer = 0.1f;

    [SerializeField]
    private List<AudioPiece> _audioPieces;

    private void Awake() {
        _instance = this;
    }

    // Add click sound listeners for all buttons and toggles
    void Start() {
        Button[] allButtons = Resources.FindObjectsOfTypeAll<Button>();
        
        for (int i = 0; i < allButtons.Length; i++) {
            allButtons[i].onClick.AddListener(() => {
                if (Time.time < soundEffectPlayTime + duplicateSoundEffectBuffer) {
                    return;
                }
                if (MenuStateManager.ChangeState == "SongPlayer") {
                    PlayClip(SoundEffect.Submit, 0.4f);
                } else {
                    PlayClip(SoundEffect.Submit, 0.8f);
                }

                soundEffectPlayTime = Time.time;
            });
        }

        // Add shortcut for Toggle onValueChanged
        Toggle[] allToggles = Resources.FindObjectsOfTypeAll<Toggle>();

        for (int i = 0; i < allToggles.Length; i++) {
            allToggles[i].onValueChanged.AddListener((arg0) => {
                if (Time.time < soundEffectPlayTime + duplicateSoundEffectBuffer) {
                    return;
                }

                if (MenuStateManager.ChangeState == "SongPlayer") {
                    PlayClip(SoundEffect.Submit, 0.4f);
                } else {
                    PlayClip(SoundEffect.Submit, 0.8f);
                }

                soundEffectPlayTime = Time.time;
            });
        }
    }

    public void OnEnable() {
        FocusLossManager.OnUserFocusChanged += SelectSoundByInvoke;
    }

    public void OnDisable() {
        FocusLossManager.OnUserFocusChanged -= SelectSoundByInvoke;
    }

    public static void SetUpButtonSoundsForChildren(GameObject go) {
        Button[] allButtons = go.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < allButtons.Length; i++) {
            allButtons[i].onClick.AddListener(() => {
                if (Time.time < soundEffectPlayTime + duplicateSoundEffectBuffer) {
                    return;
                }
                if (MenuStateManager.ChangeState == "SongPlayer") {
                    PlayClip(SoundEffect.Submit, 0.4f);
                } else {
                    PlayClip(SoundEffect.Submit, 0.8f);
                }

                soundEffectPlayTime = Time.time;
            });
        }
    }

    /// <summary>
    /// Sets whether menu sound effects are enabled
    /// </summary>
    /// <param name="enabled"></param>
    public static void SetEnabled(bool enabled) {
        _enabled = enabled;
    }

    public void SelectSoundByInvoke(string invokeType) {
        if (invokeType.Contains("UserFocusChange")) {
            if (MenuStateManager.ChangeState == "SongPlayer") {
                PlayClip(SoundEffect.Selection, 0.2f);
            } else {
                PlayClip(SoundEffect.Selection, 0.5f);
            }
        } else if (invokeType.Contains("MenuStateTo")) {
            // playing clip here so we can prevent duplicate sound when selection sound plays on focus change
            PlayClip(SoundEffect.Submit);
            FocusLossManager.SetChanging();
        }
    }

    /// <summary>
    /// Called with enums to play AudioSource clip
    /// </summary>
    /// <param name="sound">The enum sound to play</param>
    public static void PlayClip(SoundEffect sound) {
        if (!_enabled) {
            return;
        }

        var soundToPlay = _instance._audioPieces.Find(p => p.Sound == sound);

        if (soundToPlay != null) {
            AudioSource.PlayClipAtPoint(soundToPlay.AudioClip, Vector3.zero);
        }
    }

    /// <summary>
    /// Called with enums to play AudioSource clip with volume
    /// </summary>
    /// <param name="sound">The enum sound to play</param>
    public static void PlayClip(SoundEffect sound, float vol) {
        if (!_enabled) {
            return;
        }

        var soundToPlay = _instance._audioPieces.Find(p => p.Sound == sound);

        if (soundToPlay != null) {
            _instance.audioSource.PlayOneShot(soundToPlay.AudioClip, vol);
        }
    }
}
