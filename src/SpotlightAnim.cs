/*
 * Each time the object is enabled, restarts defaultAnimation on layer 0 at normalizedTime, where 0
 * is the start and 1 the end.
 */
using UnityEngine;

public class SpotlightAnim : MonoBehaviour
{
    public string defaultAnimation;
    public float normalizedTime;
    private Animator animator;

    private void OnEnable()
    {
        // Start at the configured point in the animation.
        animator = GetComponent<Animator>();
        animator.Play(defaultAnimation, 0, normalizedTime);
    }
}
