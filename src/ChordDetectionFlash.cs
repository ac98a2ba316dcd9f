/*
 * Gives chord-hit feedback through one of two animator groups: Flash drives the instant animators,
 * and FlashAtPosition drives the beat animators for a song position. Whichever was called last
 * sets the mode, and only that mode's animators stay enabled.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Does a flash animation whenever detects that a chord was hit
/// </summary>
public class ChordDetectionFlash : MonoBehaviour {

    private enum FlashMethod {
        Instant,
        Beat
    }

    [SerializeField] private FlashAnimator[] flashAnimators;
    [SerializeField] private FlashBeatAnimator[] flashBeatAnimators;

    private FlashMethod method = FlashMethod.Instant;

    /// <summary>
    /// Applies the default Instant mode, which the Method setter never does because it only acts on
    /// a change.
    /// </summary>
    private void Start() 
    {
        UpdateAnimators();
    }

    public void FlashAtPosition(float position)
    {
        Method = FlashMethod.Beat;
        foreach (var fba in flashBeatAnimators)
        {
            if (fba != null)
            {
                fba.FlashAtPosition(position);
            }
        }
    }

    public void Flash() {
        Method = FlashMethod.Instant;
        foreach (var fa in flashAnimators) {
            if (fa != null) {
                fa.Flash();
            }
        }
    }

    /// <summary>
    /// Animators are re-enabled only when the mode actually changes, so repeated calls of the same
    /// kind leave them untouched.
    /// </summary>
    private FlashMethod Method {
        get { return method; }
        set {
            if (value != method) {
                method = value;
                UpdateAnimators();
            }
        }
    }

    /// <summary>
    /// Null entries in either serialized array are skipped.
    /// </summary>
    private void UpdateAnimators()
    {
        foreach (var fba in flashBeatAnimators)
        {
            if (fba != null)
            {
                fba.enabled = (Method == FlashMethod.Beat);
            }
        }
        foreach (var fa in flashAnimators)
        {
            if (fa != null)
            {
                fa.enabled = (Method == FlashMethod.Instant);
            }
        }
    }
}
