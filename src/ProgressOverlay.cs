/*
 * Progress-bar overlay built on OverlayBase. ShowProgressOverlay shows the shared overlay chrome
 * and hooks the child Slider's value changes, and ChangeProgress moves the slider. CheckProgress
 * fires the completion callback and dismisses once the value reaches 1. Dismiss removes every
 * slider listener, so a later ShowProgressOverlay starts from a clean set.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ProgressOverlay : OverlayBase {
  private Slider slider;

  private Action onProgressCompleted;

  public Slider Slider {
    get {
      // Found lazily among active descendants named "Slider"; with several matches, the last one
      // wins.
      if (!this.slider) {
        var objects = this.gameObject.GetComponentsInChildren<Transform>();
        foreach (var o in objects) {
          if (o.gameObject.name == "Slider") {
            this.slider = o.GetComponent<Slider>();
          }
        }
      }
      return this.slider;
    }
    set {
      this.slider = value;
    }
  }

  public void ShowProgressOverlay (string name, string title, string description, Color? backgroundColor, Sprite backgroundImage, string confirmButtonText,
                                           bool showCloseButton = false, Action onConfirmButtonPressed = null, Action onCloseButtonPressed = null,
                                          Action<float> onProgressChanged = null, Action onProgressCompleted = null) {

    this.Show(name, title, description, backgroundColor, backgroundImage, confirmButtonText, showCloseButton, onConfirmButtonPressed, onCloseButtonPressed);

    // Registered before onProgressChanged, so completion handling runs before the caller's
    // progress callback for the same change.
    this.Slider.onValueChanged.AddListener(delegate { this.CheckProgress(); });

    if (onProgressChanged != null) {
      this.Slider.onValueChanged.AddListener(delegate { onProgressChanged(this.Slider.value); });
    }

    // Reset so a callback from an earlier show is not reused when none is passed.
    this.onProgressCompleted = null;
    if (onProgressCompleted != null) {
      this.onProgressCompleted = onProgressCompleted;
    }
  }

  public void ChangeProgress(float value) {
    // Setting the same value again raises no onValueChanged, so CheckProgress does not re-run.
    this.Slider.value = value;
  }

  public void CheckProgress() {
    // Example: 0.5 does nothing, while 1.0 or more calls onProgressCompleted and dismisses.
    if (this.Slider.value >= 1.0f) {
      if (this.onProgressCompleted != null) {
        this.onProgressCompleted();
      }
      this.Dismiss();
    }
  }

  public override void Dismiss () {
    base.Dismiss ();
    this.Slider.onValueChanged.RemoveAllListeners();
  }
}
