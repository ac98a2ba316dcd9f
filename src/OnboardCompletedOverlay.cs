/*
 * The overlay shown when the onboarding song ends. On the frame after it appears it plays the
 * completion sound, or the skip sound when the onboarding was skipped.
 */
using UnityEngine;

public class OnboardCompletedOverlay : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip completedSound;
    public AudioClip skipSound;

    [HideInInspector]
    public bool playSkipSound;

    private bool soundPending;

    private void OnEnable()
    {
        soundPending = true;
    }

    private void Update()
    {
        if (soundPending)
        {
            soundPending = false;
            AudioClip clip = playSkipSound ? skipSound : completedSound;
            if (audioSource != null && clip != null)
            {
                audioSource.PlayOneShot(clip);
            }
            playSkipSound = false;
        }
    }
}
