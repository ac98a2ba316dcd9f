/*
 * Plays the splash sequence. The team logo fades out, then the headphones prompt fades in and
 * later fades out. After a final pause, one of two UnityEvents reports whether onboarding should
 * be skipped. Tweens change only the alpha fields, and UpdateGraphics copies those into the
 * graphics on every tween update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

namespace Peldevio {
  public class DummySplashView: View {
    public UnityEvent SeenTheVideo;
    public UnityEvent NotSeenTheVideo;
    public MaskableGraphic logoWithTeam;
    public MaskableGraphic headphonesIcon;
    public MaskableGraphic headphonesText;
    /// <summary>The alpha logo team.</summary>
    public float teamLogoAlpha;
    /// <summary>The alpha headphones prompt.</summary>
    public float headphonesPromptAlpha;
    /// <summary>The time to fade.</summary>
    public float timeToFade;
    /// <summary>The time to hold black.</summary>
    public float timeToHoldBlack;
    /// <summary>The time to hold headphones prompt.</summary>
    public float timeToHoldHeadphonesPrompt;
    public Tweener AnimAB;
    public Tweener AnimBC;
    public Tweener AnimCD;
    /// <summary>
    /// Updates the tweened objects with the current animation values.
    /// </summary>
    public void UpdateGraphics () {
      Color imageColor = logoWithTeam.color;
      imageColor.a = teamLogoAlpha;
      logoWithTeam.color = imageColor;
      // Icon and text share headphonesPromptAlpha, so they fade together.
      imageColor = headphonesIcon.color;
      imageColor.a = headphonesPromptAlpha;
      headphonesIcon.color = imageColor;
      imageColor = headphonesText.color;
      imageColor.a = headphonesPromptAlpha;
      headphonesText.color = imageColor;
    }
    /// <summary>
    /// Memory-limited devices count as having seen the video, so they always raise SeenTheVideo.
    /// </summary>
    public void CheckForOboarding () {
      if (PlayerPrefs.HasKey("SeenTheVideo") || DevicePolicy.ShouldLimitMemory) {
        SeenTheVideo.Invoke();
      } else {
        NotSeenTheVideo.Invoke();
      }
    }
    /// <summary>
    /// All three tweens are built here; AnimAB is played directly, and the OnComplete callbacks
    /// play AnimBC and then AnimCD in turn.
    /// </summary>
    public void DoTransitionToBlack () {
      AnimAB = DOTween.To(() => teamLogoAlpha, (x) => this.teamLogoAlpha = x, 0, timeToFade)
        .OnUpdate(() => UpdateGraphics())
        .OnComplete(() => ABComplete());

      AnimBC = DOTween.To(() => headphonesPromptAlpha, (x) => this.headphonesPromptAlpha = x, 1, timeToFade)
        .SetDelay(timeToHoldBlack)
        .OnUpdate(() => UpdateGraphics())
        .OnComplete(() => BCComplete());

      AnimCD = DOTween.To(() => headphonesPromptAlpha, (x) => this.headphonesPromptAlpha = x, 0, timeToFade)
        .SetDelay(timeToHoldHeadphonesPrompt)
        .OnUpdate(() => UpdateGraphics())
        .OnComplete(() => Trigger());

      AnimAB.Play();
    }
    public void ABComplete () {
      AnimBC.Play();
    }
    public void BCComplete () {
      AnimCD.Play();
    }
    public void Trigger () {
      // StartCoroutine by name needs the string to match WaitForNextTransition exactly.
      StartCoroutine("WaitForNextTransition");
    }
    public IEnumerator WaitForNextTransition () {
      // Holds for timeToHoldBlack again before choosing the next step.
      yield return new WaitForSeconds(timeToHoldBlack);
      CheckForOboarding();
    }
  }
}
