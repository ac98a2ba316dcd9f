/*
 * Shows a tutorial dialog with a fade backdrop and logs how it was closed. SetTitle, SetBody and
 * SetTutorialID fill it in before SetVisible(true). While it is shown, screen buttons are
 * disabled, and Cancel closes it after a short input delay. Closing with the toggle on logs a skip
 * event; otherwise it logs an OK event and starts the tutorial's action through TutorialManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialNotificationPrompt : MonoBehaviour
{
    public Text m_title;
    public Text m_body;
    public Toggle m_toggle;
    public GameObject m_dialog;
    public GameObject m_fade;

    private float _inputDelay = 0;
    private string _tutorialID;

    bool visible = false;

    public void Start()
    {
        if (TutorialManager.Instance != null)
        {
            SetVisible(false);
        }
    }

    public void SetTitle(string newTitle)
    {
        m_title.text = newTitle;
    }

    public void SetBody(string newText)
    {
        m_body.text = newText;
    }

    public void SetTutorialID(string tutorialID)
    {
        _tutorialID = tutorialID;
    }

    public void SetVisible(bool visible)
    {
        // Repeated calls with the same state return here, so a held Cancel button or a second hide
        // logs the event and starts the action only once.
        if (visible == this.visible)
        {
            return;
        }
        this.visible = visible;

        if (visible)
        {
            m_toggle.isOn = false; // force a click on next tutorial
        }

        m_dialog.SetActive(visible);
        m_fade.SetActive(visible);

        CurrentScreenButtonHandler.ToggleActive(!visible);
        // Set on both show and hide; Update ignores Cancel until this 0.1 s has run down.
        _inputDelay = 0.1f;

        if(!visible)
        {
            if(m_toggle.isOn)
            { 
                MellevelAnalytics.Instance().MixpanelLogEvent("NO_promptClosedTutorialSkip",
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                                    { "time from start", Time.realtimeSinceStartup },
                                    { "tutorialID", _tutorialID }
                    }
                );
            }
            else
            {
                MellevelAnalytics.Instance().MixpanelLogEvent("NO_promptClosedOk",
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                                    { "time from start", Time.realtimeSinceStartup },
                                    { "tutorialID", _tutorialID }
                    }
                );
                StartCoroutine(TutorialManager.Instance.InvokeTutorialAction(_tutorialID));
            }
        }
    }

    public void Update()
    {
        if (_inputDelay > 0)
        {
            _inputDelay -= Time.deltaTime;
            return;
        }

        if (Input.GetButton("Cancel"))
        {
            SetVisible(false);
        }
    }    
}
