/*
 * Forwards InputManager's back, action, modify and edit events to UnityEvents set in the
 * inspector, but only while the shared _isActive flag is set.
 */
using UnityEngine;
using UnityEngine.Events;

public class CurrentScreenButtonHandler : MonoBehaviour
{
    private InputManager _inputManager;
    /// <summary>
    /// Static, so one ToggleActive call gates every handler at once.
    /// </summary>
    private static bool _isActive = false;

    public UnityEvent E_Action;
    public UnityEvent E_Back;
    public UnityEvent E_Modify;
    public UnityEvent E_Edit;

    void Start()
    {
        _inputManager = FindObjectOfType<InputManager>();
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps disabled screens from reacting and
    /// avoids duplicate handlers on re-enable.
    /// </summary>
    void OnEnable()
    {
        InputManager.BackPressed += Back;
        InputManager.ActionPressed += Action;
        InputManager.ModifyPressed += Modify;
        InputManager.EditPressed += Edit;
    }

    void OnDisable()
    {
        InputManager.BackPressed -= Back;
        InputManager.ActionPressed -= Action;
        InputManager.ModifyPressed -= Modify;
        InputManager.EditPressed -= Edit;
    }

    public static void ToggleActive(bool active)
    {
        _isActive = active;
    }

    private void Action() {
        if (!_isActive) {
            return;
        }
        E_Action.Invoke();
    }
    private void Back()
    {
        if (!_isActive)
        {
            return;
        }
        E_Back.Invoke();
    }
    private void Modify()
    {
        if (!_isActive)
        {
            return;
        }
        E_Modify.Invoke();
    }
    private void Edit()
    {
        if (!_isActive)
        {
            return;
        }
        E_Edit.Invoke();
    }
}
