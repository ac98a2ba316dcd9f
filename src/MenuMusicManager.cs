using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls the menu background music volume. Turns it off or fades it in/out depending on the menu state changes.
/// </summary>
public class MenuMusicManager : MonoBehaviour {
    /// <summary>
    /// Fades music out when going into any of the menus listed here.
    /// </summary>
    public GameObject[] fadeOutWhenIn;
    /// <summary>
    /// Fades Music back in when going into any of the menus listed here.
    /// </summary>
    public GameObject[] fadeInWhenIn;
    /// <summary>
    /// Audio source of the menu music.
    /// </summary>
    public AudioSource menuMusicSource;
    /// <summary>
    /// Maximum volume of menu background music.
    /// </summary>
    public float menuMusicVolume = 1f;
    /// <summary>
    /// Duration of menu music fade in.
    /// </summary>
    public float fadeInDuration = .5f;
    /// <summary>
    /// Duration of menu music fade out.
    /// </summary>
    public float fadeOutDuration = 1f;
    /// <summary>
    /// Whether a fade out is currently running.
    /// </summary>
    private bool isFadingOut;

    /// <summary>
    /// Start is called before the first frame update
    /// </summary>
    private void Start() {
        MenuStateManager.OnStateChanged += MenuStateChanged;
    }

    private void OnDestroy() {
        MenuStateManager.OnStateChanged -= MenuStateChanged;
    }

    /// <summary>
    /// Checks to see if Menu state change requires Music fade or turn off
    /// </summary>
    /// <param name="stateChange">string representing last Menu change</param>
    public void MenuStateChanged(string stateChange) {
        if (stateChange.Contains("MenuStateTo")) {
            for (int i = 0; i < fadeOutWhenIn.Length; i++) {
                if (stateChange.Contains(fadeOutWhenIn[i].name)) {
                    FadeOutMenuMusic();
                    return;
                }
            }
            for (int i = 0; i < fadeInWhenIn.Length; i++) {
                if (stateChange.Contains(fadeInWhenIn[i].name)) {
                    FadeInMenuMusic();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Starts the corotine to fade the menu music in.
    /// </summary>
    public void FadeInMenuMusic() {
        if ((menuMusicSource.isPlaying && !isFadingOut) || !FourchordsSystemSettings.menuMusicEnabled || MenuStateManager.CurrentMenuState == "SongPlayer")
            return;
        StopAllCoroutines();
        StartCoroutine(Fade(true));
    }
    /// <summary>
    /// Starts the corotine to fade the menu music out.
    /// </summary>
    public void FadeOutMenuMusic() {
        if (!menuMusicSource.isPlaying || !FourchordsSystemSettings.menuMusicEnabled)
            return;
        StartCoroutine(Fade(false));
    }
    /// <summary>
    /// Launches the fade in or fade out coroutine.
    /// </summary>
    /// <param name="fadeIn">Whether it should fade in or out.</param>
    private IEnumerator Fade(bool fadeIn) {
        float duration;
        float fromVol;
        float volDiff;
        isFadingOut = !fadeIn;
        if (fadeIn) {
            duration = fadeInDuration;
            fromVol = 0f;
            volDiff = menuMusicVolume;
            menuMusicSource.volume = fromVol;
            menuMusicSource.Play();
        } else {
            duration = fadeOutDuration;
            fromVol = menuMusicVolume;
            volDiff = -menuMusicVolume;
            menuMusicSource.volume = fromVol;
        }
        var elapsed = 0f;
        while (elapsed < duration) {
            elapsed += Time.deltaTime;
            menuMusicSource.volume = fromVol + Mathf.Clamp01(elapsed / duration) * volDiff;
            yield return null;
        }
        if (!fadeIn) {
            menuMusicSource.Stop();
            isFadingOut = false;
        }
    }
}
