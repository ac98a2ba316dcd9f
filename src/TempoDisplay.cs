/*
 * Shows the song tempo on a slider. When fade-out is enabled, it waits fadeOutTime seconds after
 * the last change and then fades the panel from full alpha to targetFade over fadeDuration. Each
 * TempoChanged call restores full alpha and restarts the wait.
 */
using UnityEngine;
using UnityEngine.UI;

public class TempoDisplay : MonoBehaviour {

    public Slider tempoSlider;
    public CanvasGroup canvasGroup;
    public Text originalTempoText;

    public float targetFade;
    bool isFadeOutEnabled;
    public float fadeOutTime = 0.5f;
    float timeToWaitUntilFadeout;

    public float fadeDuration = .25f;
    float fadingTime;

    bool isFading;

    public Image backgroundFadeImage;

    private void OnEnable() {
        if (originalTempoText != null && CurrentSong.song != null) {
            originalTempoText.text = "ORIGINAL:\n " + CurrentSong.song.tempo.bpm + " BPM";
        }
    }

    public void TempoChanged(float tempo) {
        canvasGroup.alpha = 1f;
        backgroundFadeImage.CrossFadeAlpha(1, fadeDuration, true);
        timeToWaitUntilFadeout = fadeOutTime;
        ResetFading();
        // The slider holds tempo as a fraction of FCAudioSession.TEMPO_MAX.
        tempoSlider.value = (tempo / FCAudioSession.TEMPO_MAX);
    }

    public void EnableFadeout(bool enabled) {
        ResetFading();
        isFadeOutEnabled = enabled;
        
        backgroundFadeImage.CrossFadeAlpha((enabled ? 0 : 1), fadeDuration, true);

        if (enabled) {
            timeToWaitUntilFadeout = fadeOutTime;
        } else {
            canvasGroup.alpha = 1;
        }
    }

    private void Update() {
        if (!isFadeOutEnabled) {
            return;
        }

        if (timeToWaitUntilFadeout > 0) {
            timeToWaitUntilFadeout -= Time.deltaTime;
            // Marks the fade as pending, so it starts once the countdown reaches zero.
            isFading = true;
            return;
        }

        if (isFading) {
            fadingTime += Time.deltaTime;
            // Lerp clamps its fraction at 1, so alpha lands on targetFade and the check below ends
            // the fade. Alpha then stays there until the next tempo change.
            canvasGroup.alpha = Mathf.Lerp(1f, targetFade, fadingTime / fadeDuration);
            backgroundFadeImage.CrossFadeAlpha(0, fadeDuration, true);
            if (canvasGroup.alpha <= targetFade) {
                canvasGroup.alpha = targetFade;
                ResetFading();
            }
        }
    }

    void ResetFading() {
        isFading = false;
        fadingTime = 0;
    }
}
