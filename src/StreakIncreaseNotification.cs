using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Notification that is displayed when the streak increases and the song completes
/// </summary>
public class StreakIncreaseNotification : MonoBehaviour
{
    /// <summary>
    /// The text of the song name target
    /// </summary>
    public Text songNameText;

    /// <summary>
    /// The image that should be displayed when the streak increases
    /// </summary>
    public Image streakIncreaseImage;

    /// <summary>
    /// The glow behind the streak increase image
    /// </summary>
    public Image streakGlow;

    /// <summary>
    /// The text that should be displayed when the streak increases
    /// </summary>
    public Text streakIncreaseText;

    /// <summary>
    /// The duration that the fade in/ fade out should last for
    /// </summary>
    public float fadeDuration = 0.25f;

    /// <summary>
    /// The duration of time that the notification should be displayed for
    /// </summary>
    public float notificationDuration = 2F;

    /// <summary>
    /// The initial delay to wait until displaying the notification after we receive the request to display it
    /// </summary>
    public float initialDelay = 1f;

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public void ShowStreakIncreaseNotification(int streak)
    {
        Invoke("ShowStreakIncreaseNotificationImpl", initialDelay);
    }

    private void ShowStreakIncreaseNotificationImpl()
    {
        StartCoroutine(FadeOut(songNameText));
        StartCoroutine(FadeIn(streakIncreaseText, fadeDuration / 2));
        StartCoroutine(FadeIn(streakIncreaseImage, fadeDuration / 2));
        StartCoroutine(FadeIn(streakGlow, fadeDuration * 2));
        StartCoroutine(FadeOut(streakGlow, notificationDuration / 2));

        Invoke("HideStreakIncreaseNotification", notificationDuration);
    }

    private void HideStreakIncreaseNotification()
    {
        //stop the streak glow change pulse animation
        StopAllCoroutines();

        //reset the texts/images
        StartCoroutine(FadeIn(songNameText, fadeDuration / 2));
        StartCoroutine(FadeOut(streakIncreaseText));
        StartCoroutine(FadeOut(streakIncreaseImage));
    }

    private IEnumerator FadeIn(MaskableGraphic graphic, float waitTimeBeforeFading = 0)
    {
        yield return new WaitForSeconds((waitTimeBeforeFading));
        graphic.gameObject.SetActive(true);

        var c = graphic.color;
        c.a = 0;
        graphic.color = c;

        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            c.a = elapsed / fadeDuration;
            graphic.color = c;
            yield return null;
        }

        c.a = 1;
        graphic.color = c;
    }

    private IEnumerator FadeOut(MaskableGraphic graphic, float waitTimeBeforeFading = 0)
    {
        yield return new WaitForSeconds((waitTimeBeforeFading));

        var c = graphic.color;
        c.a = 1;
        graphic.color = c;

        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            c.a = 1 - (elapsed / fadeDuration);
            graphic.color = c;
            yield return null;
        }

        c.a = 0;
        graphic.color = c;
        graphic.gameObject.SetActive(false);
    }

}
