/*
 * Fades a CanvasGroup in to max, pulses its alpha between max and min on a cosine wave, and fades
 * it back to zero on request. Show and Hide only request fades. Update then advances them each
 * frame, moving FadeIn into Oscillate and FadeOut into Idle. ShowFast and HideFast jump straight
 * to the end states.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class AlphaOscillator : MonoBehaviour
{
    private enum State { FadeIn, Oscillate, FadeOut, Idle };

    public float frequency = 1.0f;
    public float min = 0.0f;
    public float max = 1.0f;
    public bool startVisible = false;

    private State state = State.Idle;
    private CanvasGroup canvasGroup;
    private float phase;

    /// <summary>
    /// Fades move 2·frequency alpha units per second, so with frequency 1 a fade from 0 to 1 takes
    /// half a second, half of one pulse period.
    /// </summary>
    private float FadeSpeed
    {
        get { return 2.0f * frequency; }
    }

    private void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0.0f;
        state = State.Idle;
        if (startVisible) Show();
    }

    private void Update()
    {
        switch (state)
        {
            case State.FadeIn:
                // Stepping only while a whole step still fits below max, then snapping to max,
                // keeps alpha from overshooting before oscillation begins.
                if (canvasGroup.alpha < max - (Time.deltaTime * FadeSpeed))
                {
                    canvasGroup.alpha += Time.deltaTime * FadeSpeed;
                }
                else
                {
                    canvasGroup.alpha = max;
                    state = State.Oscillate;
                }
                break;
            case State.Oscillate:
                // Phase 0 gives cos = 1 and alpha = max, and phase 0.5 gives alpha = min, so the
                // pulse starts exactly where the fade-in ended.
                canvasGroup.alpha = min + ((max - min) * 0.5f) * (Mathf.Cos(2.0f * Mathf.PI * phase) + 1.0f);
                phase += Time.deltaTime * frequency;
                if (phase >= 1.0f) phase -= 1;
                break;
            case State.FadeOut:
                if (canvasGroup.alpha > Time.deltaTime * FadeSpeed)
                {
                    canvasGroup.alpha -= Time.deltaTime * FadeSpeed;
                }
                else
                {
                    canvasGroup.alpha = 0.0f;
                    state = State.Idle;
                }
                break;
            case State.Idle:
                // Do nothing.
                break;
        }
    }

    public void Show()
    {
        // Show is ignored while fading in or oscillating; from FadeOut it fades back in from the
        // current alpha.
        if (state == State.Idle || state == State.FadeOut)
        {
            phase = 0;
            state = State.FadeIn;
        }
    }

    public void Hide()
    {
        if (state != State.Idle)
        {
            state = State.FadeOut;
        }
    }

    public void ShowFast()
    {
        phase = 0;
        canvasGroup.alpha = max;
        state = State.Oscillate;
    }

    public void HideFast()
    {
        canvasGroup.alpha = 0.0f;
        state = State.Idle;
    }
        
}
