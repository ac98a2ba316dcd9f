/*
 * Disables a set of buttons and shows a set of objects while the device has no connectivity,
 * reversing both when it returns. Start captures the skinned child elements of each button with
 * their original colours, applies the current connectivity state, and subscribes both toggles to
 * the static connectivity event; OnDestroy removes them. Offline, child images, texts and icons
 * get disabled styles; online, images get back their captured colours and texts and icons get
 * fixed button styles.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class NetworkManager : StateBehaviour {
  #region serialized fields

  [SerializeField]
  private Button[] InteractivityAffectableButtons;

  [SerializeField]
  private GameObject[] VisibilityAffectableObjects;

  #endregion serialized fields

  #region private methods

  /// <summary>
  /// The first three lists are parallel: index i of originalImageColors and originalImageOpacities
  /// belongs to imageElements[i], because SetElements appends to all three together.
  /// </summary>
  private List<SkinManager.SkinnedColor> originalImageColors = new List<SkinManager.SkinnedColor>();
  private List<float> originalImageOpacities = new List<float>();
  private List<SkinnedImageElement> imageElements = new List<SkinnedImageElement>();
  private List<SkinnedTextElement> textElements = new List<SkinnedTextElement>();
  private List<SkinnedColorElement> colorElements = new List<SkinnedColorElement>();

  /// <summary>
  /// SetElements must run first, since both toggles work on the lists it fills.
  /// </summary>
  private void Start() {
    SetElements();
    ToggleVisibility(Peldevio.Remoting.Utility.Connectivity.HasConnectivity);
    ToggleInteractivity(Peldevio.Remoting.Utility.Connectivity.HasConnectivity);

    Peldevio.Remoting.Utility.Connectivity.onConnectivityChanged += ToggleVisibility;
    Peldevio.Remoting.Utility.Connectivity.onConnectivityChanged += ToggleInteractivity;
  }

  /// <summary>
  /// The event is static, so the handlers are removed here to stop callbacks into a destroyed
  /// object.
  /// </summary>
  private void OnDestroy() {
    Peldevio.Remoting.Utility.Connectivity.onConnectivityChanged -= ToggleVisibility;
    Peldevio.Remoting.Utility.Connectivity.onConnectivityChanged -= ToggleInteractivity;
  }

  /// <summary>
  /// Objects are active only while there is no connectivity.
  /// </summary>
  private void ToggleVisibility(bool hasConnectivity) {
    int VisibilityAffectableObjectsLength = VisibilityAffectableObjects.Length;
    if (hasConnectivity) {
      for (int i = 0; i < VisibilityAffectableObjectsLength; i++) {
        VisibilityAffectableObjects[i].SetActive(false);
      }
    }
    else {
      for (int i = 0; i < VisibilityAffectableObjectsLength; i++) {
        VisibilityAffectableObjects[i].SetActive(true);
      }
    }
  }

  /// <summary>
  /// Only direct children of each button are scanned. Buttons start non-interactable; the
  /// ToggleInteractivity call in Start then sets the real state.
  /// </summary>
  private void SetElements() {
    int arrayLength = InteractivityAffectableButtons.Length;
    for (int i = 0; i < arrayLength; i++) {
      Button button = InteractivityAffectableButtons[i].GetComponent<Button>();
      if (button != null) {
        button.interactable = false;

        foreach (Transform child in button.transform) {
          SkinnedImageElement imageElement = child.GetComponent<SkinnedImageElement>();
          if (imageElement != null) {
            imageElements.Add(imageElement);
            originalImageColors.Add(imageElement.color);
            originalImageOpacities.Add(imageElement.GetComponent<Image>().color.a);
          }

          SkinnedTextElement textElement = child.GetComponent<SkinnedTextElement>();
          if (textElement != null) {
            textElements.Add(textElement);
          }

          SkinnedColorElement colorElement = child.GetComponent<SkinnedColorElement>();
          if (colorElement != null) {
            colorElements.Add(colorElement);
          }
        }
      }
    }
  }

  /// <summary>
  /// The online branch restores the captured image colours but uses fixed style names for texts and
  /// icons, not captured ones.
  /// </summary>
  private void ToggleInteractivity(bool hasConnectivity) {
    int arrayLength = InteractivityAffectableButtons.Length;
    int imageElementsLength = imageElements.Count;

    if (hasConnectivity) {
      for (int i = 0; i < imageElementsLength; i++) {
        imageElements[i].color = originalImageColors[i];
        imageElements[i].OnSkinWasChanged();
      }

      foreach (SkinnedTextElement textElement in textElements) {
        textElement.elementName = "button";
        textElement.OnSkinWasChanged();
      }

      foreach (SkinnedColorElement colorElement in colorElements) {
        colorElement.color = SkinManager.SkinnedColor.ButtonIcon;
        colorElement.OnSkinWasChanged();
      }

      for (int i = 0; i < arrayLength; i++) {
        InteractivityAffectableButtons[i].interactable = true;
      }
    }
    else {
      for (int i = 0; i < imageElementsLength; i++) {
        imageElements[i].color = SkinManager.SkinnedColor.ButtonDisabled;
        imageElements[i].OnSkinWasChanged();

        // After re-skinning, the alpha captured in SetElements is written back, so a disabled
        // image keeps its original opacity.
        Image originalImage = imageElements[i].GetComponent<Image>();
        if (originalImage != null) {
          Color color = originalImage.color;
          color.a = originalImageOpacities[i];
          originalImage.color = color;
        }
      }

      foreach (SkinnedTextElement textElement in textElements) {
        textElement.elementName = "button_disabled_text";
        textElement.OnSkinWasChanged();
      }

      foreach (SkinnedColorElement colorElement in colorElements) {
        colorElement.color = SkinManager.SkinnedColor.ButtonDisabled;
        colorElement.OnSkinWasChanged();
      }

      for (int i = 0; i < arrayLength; i++) {
        InteractivityAffectableButtons[i].interactable = false;
      }
    }
  }

  #endregion private methods
}
