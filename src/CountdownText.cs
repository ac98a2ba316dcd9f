/*
 * Shows a whole-second countdown in a Text and reports start, finish and cancellation through
 * UnityEvents. StartCountdown fires the started event and runs the coroutine, and StopCountdown,
 * or disabling the object, cancels it only while one is running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CountdownText : MonoBehaviour {
    public UnityEvent onCountdownStarted;
    public UnityEvent onCountdownFinished;
    public UnityEvent onCountdownCancelled;

    public Text countdownText;

    private bool countingDown = false;

    public void StartCountdown(float countdownInSeconds) {
        onCountdownStarted.Invoke();
        StartCoroutine(Countdown(countdownInSeconds));
    }

    public void StopCountdown() {
        if (countingDown) {
            // Stops every coroutine on this component, not only the countdown.
            StopAllCoroutines();
            countingDown = false;
            onCountdownCancelled.Invoke();
        }
    }

    void OnDisable() {
        StopCountdown();
    }

    private IEnumerator Countdown(float time) {
        countingDown = true;
        float elapsed = 0;
        int remaining = (int)time;
        countdownText.text = remaining.ToString();
        while (elapsed < time) {
            elapsed += Time.deltaTime;
            // Rounds the remaining time up, so for 3 seconds, 2.5 left shows 3 and 0.2 left shows
            // 1; the text changes only when this value drops.
            int temp = (int)(time - elapsed) + 1;
            if (temp < remaining) {
                remaining = temp;
                countdownText.text = remaining.ToString();
            }
            yield return null;
        }
        onCountdownFinished.Invoke();
        countdownText.text = "GO";
        countingDown = false;
    }
}
