using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Singleton which handles menu inputs and the active input controller
/// </summary>
public class InputManager : MonoBehaviour {
    // Callback for screen changes
    public delegate void ScreenChangeAction();
    public static event ScreenChangeAction OnScreenChanged;

    // Input Actions
    public enum InputAction {
        Submit,
        Back,
        Edit,
        Modify,
    }

    // Input Controllers
    public enum InputController {
        None,
        Keyboard,
        GamePad,
    }

    public static InputController CurrentInputController = InputController.Keyboard;

    // Callback for pressing inputs
    public delegate void PressAction();
    public static event PressAction ActionPressed;

    // Callback for pressing the back button
    public delegate void PressBack();
    public static event PressBack BackPressed;

    // Callback for pressing the modify button
    public delegate void PressModify();
    public static event PressModify ModifyPressed;

    // Callback for pressing the edit button
    public delegate void PressEdit();
    public static event PressEdit EditPressed;

    // Callback for when input controller changes
    public delegate void InputControllerChanged();
    public static event InputControllerChanged ControllerChanged;

    public Sprite keyboardSubmitSprite;
    public Sprite keyboardBackSprite;
    public Sprite keyboardModifySprite;
    public Sprite keyboardEditSprite;

    public Sprite gamepadSubmitSprite;
    public Sprite gamepadBackSprite;
    public Sprite gamepadModifySprite;
    public Sprite gamepadEditSprite;

    private InputController tempInputController;

    // Singleton reference
    private static InputManager _instance;

    // Determines whether the manager is enabled
    private static bool _enabled = true;

    private int framesToCheck = 2;

    /// <summary>
    /// Sets singleton instance.
    /// </summary>
    void Awake() {
        _instance = this;
    }

    public void ClearButtons() {
        ActionPressed = null;
        BackPressed = null;
        ModifyPressed = null;
        EditPressed = null;
    }

    public static bool SetEnabled {
        get { return _enabled; }
        set { _enabled = value; }
    }

    /// <summary>
    /// Handles all inputs. Singleton should have Script Execution Order set to higher priority
    /// to ensure event subscribing and inputs override existing scripts.
    /// </summary>
    void Update() {
        if (!_enabled) {
            return;
        }

        if (Input.GetButtonDown("Submit")) {
            if (ActionPressed != null) {
                ActionPressed();
            }
        }

        if (Input.GetButtonDown("Cancel")) {
            if (BackPressed != null) {
                BackPressed();
            }
        }

        if (Input.GetButtonDown("Fire3")) {
            if (ModifyPressed != null) {
                ModifyPressed();
            }
        }

        if (Input.GetButtonDown("Jump")) {
            if (EditPressed != null) {
                EditPressed();
            }
        }

        if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0 || 
            Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2)) {
            Cursor.visible = true;
        } else if (Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.JoystickButton1) ||
                   Input.GetKeyDown(KeyCode.JoystickButton2) || Input.GetKeyDown(KeyCode.JoystickButton3) ||
                   Input.GetKeyDown(KeyCode.JoystickButton4) || Input.GetKeyDown(KeyCode.JoystickButton5) ||
                   Input.GetKeyDown(KeyCode.JoystickButton6) || Input.GetKeyDown(KeyCode.JoystickButton14) ||
                   Input.GetKeyDown(KeyCode.JoystickButton15)) {
            tempInputController = InputController.GamePad;
            Cursor.visible = false;
            framesToCheck = 2;
        } else if (Input.anyKeyDown) {
            tempInputController = InputController.Keyboard;
            Cursor.visible = false;
            framesToCheck = 2;
        }

        // check if mouse is still hovered over an item to avoid keeping highlight with keyboard/controller
        if (tempInputController != CurrentInputController) {
            if (ControllerChanged != null) {
                CurrentInputController = tempInputController;
                ControllerChanged();
            } 
        }
        if (framesToCheck > 0) {
            if (Input.anyKey) {
                // extend frames to check when unknown key is being pressed
                // we don't want to check so quickly
                // allow for some time while the mouse is being moved
                // as there are different time events depending on
                // the pressed key, we may quickly cancel a command if an unknown
                // key is being spammed without this hack
                framesToCheck++;
            }
            ClearMouseHover();
            framesToCheck--;
        }
    }

    public static void ClearMouseHover() {
        if (Cursor.visible) {
            return;
        }

        PointerEventData pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);
        if (results.Count > 0) {
            for (int i = 0; i < results.Count; i++) {
                GameObject go = results[i].gameObject;
                if (go.GetComponent<Button>()) {
                    go.GetComponent<Button>().OnPointerExit(pointerData);
                }
            }
        }
    }

    public static Sprite GetSpriteForAction(InputAction action) {
        switch (action) {
            case InputAction.Back:
                if (CurrentInputController == InputController.GamePad) {
                    return _instance.gamepadBackSprite;
                }
                return _instance.keyboardBackSprite;
            case InputAction.Edit:
                if (CurrentInputController == InputController.GamePad) {
                    return _instance.gamepadEditSprite;
                }
                return _instance.keyboardEditSprite;
            case InputAction.Modify:
                if (CurrentInputController == InputController.GamePad) {
                    return _instance.gamepadModifySprite;
                }
                return _instance.keyboardModifySprite;
            case InputAction.Submit:
                if (CurrentInputController == InputController.GamePad) {
                    return _instance.gamepadSubmitSprite;
                }
                return _instance.keyboardSubmitSprite;
            default:
                return null;
        }
    }
}
