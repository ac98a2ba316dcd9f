/*
 * Holds inspector settings for exiting from the remote, D-pad reporting and touch input, with
 * setters for the exit and touch flags.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AppleTVRemoteManager : MonoBehaviour
{

    public string ExitScreen;

    public bool allowExitToHome;
    public bool reportAbsoluteDPadValues;
    public bool touchesEnabled;
    [Range(0.0f, 1.0f)]
    public float touchSensitivity;
    public float minimumDelta;

    public Text m_textField;

    void Start()
    {
    }

    public void ToggleAllowExit(bool allow)
    {
        allowExitToHome = allow;
    }

    public void AllowExitConditionally()
    {
        // Exit is allowed only on the screen named ExitScreen with no step-back items enabled;
        // this method never sets the flag back to false.
        if (MenuManager.SCurrentMenu() == ExitScreen && !MenuManager.SStepBackItemsEnabled())
        {
            ToggleAllowExit(true);
        }
    }

    public void ToggleTouchRecognition(bool allow)
    {
        touchesEnabled = allow;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
