/*
 * Shows a four-beat count-in at the session's tempo, flashing and playing a clip on each beat,
 * then calls the callback given to StartCountdown and hides itself.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CountdownController : PlaybackBehaviour {
    const int CountInBeats = 4;

    public Text label;
    public AudioClip clip;

    float beginTime;
    float beatsPerSecond = 2;
    int currentBeat;
    System.Action OnCountdownFinished;

    public void StartCountdown(System.Action onCountdownFinished) {
        Debug.Log("Starting countdown...");
        OnCountdownFinished = onCountdownFinished;
        beatsPerSecond = AudioSession.GetBPM() / 60;
        beginTime = Time.realtimeSinceStartup;

        label.text = "" + CountInBeats;
        currentBeat = CountInBeats;
        gameObject.SetActive(true);
		GetComponentInChildren<Animator>().SetTrigger("Flash");
		PlayClip();
    }

    public void StopCountdown() {
        gameObject.SetActive(false);
    }

    private void PlayClip() {
        if (clip != null) {
            AudioSource.PlayClipAtPoint(clip, Vector3.zero);
        }
	}

    protected override void Update() {
        base.Update();

        // Beats are counted from real time since the start, so at 120 bpm, or two beats per
        // second, 0.7 seconds gives beat 2 and 2 seconds gives beat 5, which ends the count-in.
        float beats = (Time.realtimeSinceStartup - beginTime) * beatsPerSecond;
        int beat = System.Math.Max(0, Mathf.FloorToInt(beats)) + 1;

        if (beat <= CountInBeats) {
            label.text = string.Format("{0}", beat);
            // currentBeat holds the last beat flashed, so each beat flashes and plays the clip
            // once.
            if (beat != currentBeat) {
				GetComponentInChildren<Animator>().SetTrigger("Flash");
				currentBeat = beat;
				PlayClip();
            }
        } else {
            if (OnCountdownFinished != null) {
                OnCountdownFinished();
            }
            gameObject.SetActive(false);
        }
    }
}
