using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages legend item images depending on if we are on the gamepad or keyboard.
/// </summary>
public class LegendItem : MonoBehaviour {
    // The action that this legend will represent
    public InputManager.InputAction action;

    // The image that will be displayed for the legend
    public Image legendImage;

    /// <summary>
    /// Adds a listener for detecting controller changes.
    /// Sets image for the controller.
    /// </summary>
    void Start() {
        InputManager.ControllerChanged += SetImageForController;
        SetImageForController();
    }

    /// <summary>
    /// Sets the image for the controller we are currently using.
    /// </summary>
    void SetImageForController() {
        legendImage.sprite = InputManager.GetSpriteForAction(action);
    }

    /// <summary>
    /// Removes the listener for detecting controller changes.
    /// </summary>
    void OnDestroy() {
        InputManager.ControllerChanged -= SetImageForController;
    }
}
