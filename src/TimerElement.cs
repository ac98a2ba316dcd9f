/*
 * Counts down timerLengthInSeconds after StartTimer while draining timerFill from 1 toward 0. It
 * fires onTimerComplete at the end, or onTimerCancelled through CancelTimer. All counting happens
 * in Update, so time only advances while the component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TimerElement : MonoBehaviour
{
    public float timerLengthInSeconds = 1.0f;

    public UnityEvent onTimerComplete;
    public UnityEvent onTimerStarted;
    public UnityEvent onTimerCancelled;

    public Image timerFill;

    private float _remainingTime;
    public float RemainingTime { get { return _remainingTime; } }

    bool counting = false;

    void Start()
    {
        timerFill.fillAmount = 1;
    }


    /// <summary>
    /// Calling it while running restarts the count without firing onTimerCancelled.
    /// </summary>
    public void StartTimer()
    {
        timerFill.fillAmount = 1;
        onTimerStarted.Invoke();
        counting = true;
        _remainingTime = timerLengthInSeconds;
    }

    void Update()
    {
        // Completion fires on the frame after the remaining time first goes negative. With a 0.05
        // second length and 0.02 second frames, the remaining time goes 0.03, 0.01, -0.01, and
        // completion fires on the fourth frame.
        if (counting && _remainingTime >= 0)
        {
            _remainingTime -= Time.deltaTime;
            timerFill.fillAmount = _remainingTime / timerLengthInSeconds;
        }
        else if (counting)
        {
            counting = false;
            _remainingTime = timerLengthInSeconds;
            onTimerComplete.Invoke();
            timerFill.fillAmount = 1;
        }
    }

    public void CancelTimer()
    {
        if (counting)
        {
            counting = false;
            timerFill.fillAmount = 1;
            // Unlike completion, which sets RemainingTime back to the full length, cancelling
            // leaves it at zero.
            _remainingTime = 0;
            onTimerCancelled.Invoke();
        }

    }
}
