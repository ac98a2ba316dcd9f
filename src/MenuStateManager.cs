using UnityEngine;

public static class MenuStateManager {
    public delegate void StateChangedAction(string changeType);

    public static StateChangedAction OnStateChanged;

    // The state of the current menu
    private static string _currentMenuState = "Initial";

    public static string CurrentMenuState {
        get {
            return _currentMenuState;
        }
    }

    /// <summary>
    /// Changes the menu state to the specified state and invokes the callback
    /// that the menu state has changed.
    /// </summary>
    public static string ChangeState {
        set {
            if (value != null && _currentMenuState != value) {
                _currentMenuState = value;
                OnStateChanged("MenuStateTo" + value);
            }
        } 
        get {
            return _currentMenuState;
        }
    }
}
