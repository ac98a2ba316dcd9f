/*
 * Shows one strum cell: a markup label plus an up or down arrow chosen by a strum character. On a
 * hit, a coroutine pulses the visible arrow, growing it and then shrinking it back over
 * scaleEffectDuration seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StrumUIElement : MonoBehaviour {

    public float scaleEffectDuration = .25f;

    public Text markupText;
    public Image strumUp;
    public Image strumDown;

    public RectTransform rectTransform;

    public char strumMark;

    Chord strumDownSound;
    Chord strumUpSound;
    
    public void SetStrum(string markupString, char strum, Color markupTextColor) {
        markupText.text = markupString;
        markupText.color = markupTextColor;
        strumMark = strum;

        // Any character other than d, u or . leaves both arrows as they were.
        switch (strum) {
        case 'd':
            strumUp.gameObject.SetActive(false);
            strumDown.gameObject.SetActive(true);
            break;
        case 'u':
            strumUp.gameObject.SetActive(true);
            strumDown.gameObject.SetActive(false);
            break;
        case '.':
            strumUp.gameObject.SetActive(false);
            strumDown.gameObject.SetActive(false);
            break;
        }
    }

    public void StrumHit() {
        // Up is checked first; if neither arrow is active, nothing animates.
        if (strumUp.gameObject.activeSelf) {
            StartCoroutine(ScaleEffect(strumUp));
        } else if (strumDown.gameObject.activeSelf) {
            StartCoroutine(ScaleEffect(strumDown));
        }
    }

    IEnumerator ScaleEffect(Image toScale) {
        float elapsed = 0;
        // Growth takes the first quarter of the duration. With .25 s, the scale rises from 1 to
        // 1.5 over 0.0625 s, then falls back to 1 over the remaining 0.1875 s.
        float scaleUpTime = scaleEffectDuration / 4f;

        while (elapsed < scaleUpTime) {
            toScale.rectTransform.localScale = new Vector2(1f + (.5f * elapsed / scaleUpTime), 1f + (.5f * elapsed / scaleUpTime));
            elapsed += Time.deltaTime;
            yield return null;
        }

        while (elapsed < scaleEffectDuration) {
            toScale.rectTransform.localScale = new Vector2(1.5f - (.5f * (elapsed - scaleUpTime) / (scaleEffectDuration - scaleUpTime)), 1.5f - (.5f * (elapsed - scaleUpTime) / (scaleEffectDuration - scaleUpTime)));
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Frame steps overshoot the end time, so the final scale is set exactly.
        toScale.rectTransform.localScale = new Vector2(1f, 1f);
    }
}
