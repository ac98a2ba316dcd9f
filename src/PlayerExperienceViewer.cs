/*
 * Shows a full-screen overlay after experience is rewarded, fading a canvas group in or out and
 * toggling a background blur. The blur stays off on devices where DevicePolicy limits processing.
 * The overlay appears only when the self-assessment setting is on, and Dismiss fades it back out.
 * Each fade raises the finished event, then leaves the object active after a fade-in and inactive
 * after a fade-out.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayerExperienceViewer : MonoBehaviour
{

    public OnExperienceViewerFinished onExperienceViewerFinished;
    public OnExperienceViewerStarted onExperienceViewerStarted;
    public RectTransform selfAssessment;

    public CanvasGroup mainCanvasGroup;
    public Blur bgBlur;

    [Serializable]
    public class OnExperienceViewerFinished : UnityEvent {}
    [Serializable]
    public class OnExperienceViewerStarted: UnityEvent {}
    
    public float fadeDuration = 0.5f;
    private bool onScreen;

    private void Start()
    {
        if (DevicePolicy.ShouldLimitProcessing)
        {
            bgBlur.gameObject.SetActive(false);
        }

        if (!AppSettings.Instance().useSelfAssessment)
        {
            selfAssessment.gameObject.SetActive(false);
        }
    }

    public void OnExperienceWasRewarded(PlayerLevelManager.LevelAdvancement levelAdvancement)
    {
        if (AppSettings.Instance().useSelfAssessment)
        {
            // Moves the self-assessment panel back to horizontal 0, keeping its height, before
            // each showing.
            selfAssessment.anchoredPosition = new Vector2(0, selfAssessment.anchoredPosition.y);
            gameObject.SetActive(true);
            StartCoroutine(Fade(true));
        }
    }

    public void Dismiss()
    {
        Debug.Log("Dismissed!");
        StartCoroutine(Fade(false));
    }

    private System.Collections.IEnumerator Fade(bool fadeIn)
    {
        if (!DevicePolicy.ShouldLimitProcessing)
        {
            bgBlur.Toggle(fadeIn);
        }

        var elapsed = 0f;
        if (fadeIn)
        {
            onExperienceViewerStarted.Invoke();
        }

        // When onScreen is set, a fade-in skips the animation and jumps straight to full alpha.
        if (fadeIn && onScreen)
        {
            elapsed = fadeDuration;
        }
        
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;

            if (fadeIn)
            {
                mainCanvasGroup.alpha = (elapsed / fadeDuration);
            }
            else
            {
                mainCanvasGroup.alpha = 1f - (elapsed / fadeDuration);
            }
            
            yield return null;
        }

        onScreen = fadeIn;
        mainCanvasGroup.alpha = fadeIn ? 1f : 0f;
        
        // Raised after either direction; deactivating after a fade-out also ends any coroutine
        // still running on this object.
        onExperienceViewerFinished.Invoke();
        gameObject.SetActive(fadeIn);
    }

    /// <summary>
    /// Fades one image's alpha over its own duration. Returns at once if the image is already
    /// within 0.01 of the target alpha; otherwise it restarts from the opposite end, so the fade
    /// always covers the full range.
    /// </summary>
    private System.Collections.IEnumerator FadeImage(Image image, bool fadeIn, float fadeDuration)
    {
        var elapsed = 0f;
        var c = image.color;

        if (fadeIn && c.a > 0.99f)
        {
            yield break;
        }

        if (!fadeIn && c.a < 0.01f)
        {
            yield break;
        }
        
        if (fadeIn)
        {
            c.a = 0f;
        }
        else
        {
            c.a = 1f;
        }

        image.color = c;
        
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;

            if (fadeIn)
            {
                c.a = (elapsed / fadeDuration);
            }
            else
            {
                c.a = 1f - (elapsed / fadeDuration);
            }

            image.color = c;
            
            yield return null;
        }
        
        if (fadeIn)
        {
            c.a = 1f;
        }
        else
        {
            c.a = 0f;
        }
        image.color = c;
    }
}
