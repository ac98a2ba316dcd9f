/*
 * Drives a ring-shaped experience bar made of a fill image, an optional glow copy and an optional
 * particle emitter that is rotated to follow the fill's edge. SetExperienceFill snaps all three to
 * the ratio of current to required experience. AnimateExperienceFill snaps to the start ratio,
 * then runs a coroutine that eases to the end ratio with looping sound and particles. Both methods
 * map the ratio through the same two Lerps, so fill and rotation stay in step.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ExperienceBar : MonoBehaviour
{
    public delegate void OnExperienceFillComplete();

    public Image experienceBarFill;
    public Image experienceBarFillGlow;
    public RectTransform fillParticlesTransform;
    public ParticleSystem fillParticles;
    public AudioSource audioSource;
    public AudioClip experienceBarSound;

    /// <summary>
    /// Trimmed off both ends of the fill range, so an empty bar shows 0.115 and a full one shows
    /// 0.885 rather than 0 and 1.
    /// </summary>
    public float normalizedAngleTweakFromEnds = 0.115f;
    /// <summary>
    /// Z rotation of the particle emitter at full experience; zero experience maps to 0 degrees.
    /// </summary>
    public float particleRotationEnd = -235f;

    public float baseDuration = 0.6f;

    public void SetExperienceFill(double currentExp, double requiredExp)
    {
        // Mathf.Lerp clamps the ratio to 0..1, so experience above the requirement draws a full
        // bar. Example: 500 of 1000 gives a ratio of 0.5, a fill of 0.5 and a rotation of -117.5
        // degrees.
        var expNormalized = (float) (currentExp / requiredExp);
        var normalizedAngle = Mathf.Lerp(normalizedAngleTweakFromEnds, 1f - normalizedAngleTweakFromEnds, expNormalized);

        if (fillParticlesTransform != null)
        {
            var angle = Mathf.Lerp(0f, particleRotationEnd, expNormalized);
            fillParticlesTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }

        experienceBarFill.fillAmount = normalizedAngle;
        if (experienceBarFillGlow != null)
        {
            experienceBarFillGlow.fillAmount = normalizedAngle;
        }
    }

    public void AnimateExperienceFill(double currentExp, double newExp, double requiredExp, OnExperienceFillComplete onComplete)
    {
        SetExperienceFill(currentExp, requiredExp);
        var expNormalized = (float) (currentExp / requiredExp);
        var normalizedAngle = Mathf.Lerp(normalizedAngleTweakFromEnds, 1f - normalizedAngleTweakFromEnds, expNormalized);

        var angle = Mathf.Lerp(0f, particleRotationEnd, expNormalized);
        if (fillParticlesTransform != null)
        {
            fillParticlesTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }

        var newExpNormalized = (float) (newExp / requiredExp);
        var endingAngle = Mathf.Lerp(normalizedAngleTweakFromEnds, 1f - normalizedAngleTweakFromEnds, newExpNormalized);
        var endRotation = Mathf.Lerp(0f, particleRotationEnd, newExpNormalized);

        StartCoroutine(FillExperienceBar(normalizedAngle, endingAngle, angle, endRotation, onComplete));
    }

    private IEnumerator FillExperienceBar(float startFill, float endFill, float startRotation, float endRotation, OnExperienceFillComplete onComplete)
    {
        if (audioSource != null)
        {
            audioSource.clip = experienceBarSound;
            audioSource.loop = true;
            audioSource.Play();
        }

        if (fillParticles != null)
        {
            fillParticles.Play();
        }

        // Bigger gains animate longer: a full sweep from 0.115 to 0.885 takes 0.6 + 0.77 × 1.75 ≈
        // 1.95 s. A shrinking fill shortens it, and a drop of more than baseDuration / 1.75 gives
        // a duration that isn't positive, so the loop never runs.
        var duration = baseDuration + (endFill - startFill) * 1.75f;
        var rotDiff = endRotation - startRotation;
        var diff = endFill - startFill;
        var elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;

            // The sine of a quarter turn eases out, moving fast at first and slowing near the end.
            experienceBarFill.fillAmount = startFill + diff * Mathf.Sin(Mathf.PI * 0.5f * (elapsed / duration));

            if (experienceBarFillGlow != null)
            {
                experienceBarFillGlow.fillAmount = experienceBarFill.fillAmount;
            }

            if (fillParticlesTransform != null)
            {
                fillParticlesTransform.localRotation = Quaternion.Euler(0f, 0f, startRotation + rotDiff * Mathf.Sin(Mathf.PI * 0.5f * (elapsed / duration)));
            }
            
            yield return null;
        }
        
        if (fillParticles != null)
        {
            fillParticles.Stop();
        }

        // The last frame can push elapsed past duration, so the exact end value is written here.
        experienceBarFill.fillAmount = endFill;
        if (experienceBarFillGlow != null)
        {
            experienceBarFillGlow.fillAmount = endFill;
        }

        // The callback runs before the looping sound stops.
        onComplete();
        
        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }
}
