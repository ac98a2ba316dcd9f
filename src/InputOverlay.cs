/*
 * Input-field overlay built on OverlayBase. ShowInputOverlay shows the shared overlay chrome,
 * empties the field and wires value-change listeners. CheckInputValue then keeps the confirm
 * button enabled only while the field holds text. The child InputField and StatusText components
 * are found lazily by GameObject name and cached. Update hides the placeholder while the field has
 * focus and restores the colour captured at show time. Dismiss strips every value-change listener,
 * so each ShowInputOverlay call should follow the previous Dismiss, or handlers stack.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class InputOverlay : OverlayBase {
  private InputField inputField;
  private Text statusText;

  private Color placeholderColor;

  public InputField InputField {
    get {
      // The Unity null check also re-runs the search if the cached component was destroyed. The
      // loop has no break, so when several active descendants are named "InputField" the last one
      // found wins.
      if (!this.inputField) {
        var objects = this.gameObject.GetComponentsInChildren<Transform>();
        foreach (var o in objects) {
          if (o.gameObject.name == "InputField") {
            this.inputField = o.GetComponent<InputField>();
          }
        }
      }
      return this.inputField;
    }
    set {
      this.inputField = value;
    }
  }

  public Text StatusText {
    get {
      if (!this.statusText) {
        var objects = this.gameObject.GetComponentsInChildren<Transform>();
        foreach (var o in objects) {
          if (o.gameObject.name == "StatusText") {
            this.statusText = o.GetComponent<Text>();
          }
        }
      }
      return this.statusText;
    }

    set {
      this.statusText = value;
    }
  }

  void Update() {

    // Before ShowInputOverlay has run, placeholderColor is the default Color, which is fully
    // transparent.
    if (this.InputField.isFocused) {
      this.InputField.placeholder.GetComponent<Text>().color = Color.clear;
    } else {
      this.inputField.placeholder.GetComponent<Text>().color = this.placeholderColor;
    }
  }

  public void ShowInputOverlay (string name, string title, string description, Color? backgroundColor, Sprite backgroundImage, string confirmButtonText, bool showCloseButton = true,
              Action onConfirmButtonPressed = null, Action onCloseButtonPressed = null, string inputPlaceholder = "", Action onInputValueChanged = null) {

    this.Show (name, title, description, backgroundColor, backgroundImage, confirmButtonText, showCloseButton, onConfirmButtonPressed, onCloseButtonPressed);

    // The text is cleared before the listeners below are added, so clearing it does not trigger
    // them.
    this.InputField.text = string.Empty;

    // An empty placeholder argument keeps whatever placeholder text the prefab already has.
    if (!string.IsNullOrEmpty(inputPlaceholder)) {
      this.InputField.placeholder.GetComponent<Text>().text = inputPlaceholder;
    }

    this.placeholderColor = this.InputField.placeholder.GetComponent<Text>().color;


    // Runs once up front so the confirm button starts disabled for the empty field.
    this.CheckInputValue();
    this.InputField.onValueChanged.AddListener(delegate { this.CheckInputValue(); });
    if (onInputValueChanged != null) {
      this.InputField.onValueChanged.AddListener(delegate { onInputValueChanged() ; });
    }
  }

  public void ShowError(string message) {
    this.StatusText.text = message;
    this.StatusText.gameObject.SetActive(true);
  }

  public void DismissError() {
    this.StatusText.text = string.Empty;
    this.StatusText.gameObject.SetActive(false);
  }

  //usef for the input overlays
  void CheckInputValue() {
    // Empty text also hides any shown error, so an error clears as soon as the user erases the
    // input.
    if (string.IsNullOrEmpty(this.InputField.text)) {
      if (this.StatusText.gameObject.activeSelf) {
        this.DismissError();  
      }
       
      this.ConfirmButton.interactable = false;
    } else {
      this.ConfirmButton.interactable = true;
    }
  }

  public override void Dismiss () {
    base.Dismiss ();
    // This removes every listener, including the caller's onInputValueChanged handler.
    this.InputField.onValueChanged.RemoveAllListeners();
  }
}
