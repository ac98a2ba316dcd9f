/** Handles showing/hiding a dialog, and reminders
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CloseDialog : MonoBehaviour
{
    public bool m_startClosed = false;
    public List<GameObject> m_objectsToDeactivate;

    [Tooltip("Unique dialog name, if we don't want to open it again.")]
    public string m_name;
    [Tooltip("Eventname to send if dialog is shown.")]
    public string m_mixpanelName;
    [Tooltip("If enabled, will reset & ignore saved show data (always initial) and mixpanel events.")]
    public bool m_debugIgnoreSavedData = false;

    bool _openedViaLocalNotification = false;
    /// <summary>
    /// Key suffix for the saved state: 0 shows again, 1 never reopens (CloseWithReminder(false),
    /// PreventOpening), and -1 reopens next time. ShowIfNotShown opens on any value up to 0.
    /// </summary>
    const string DIALOG_CLOSED = "_dialog_closed";

    void Awake()
    {
        if (!m_debugIgnoreSavedData && DialogNameValid())
        {
             PlayerPrefs.GetInt(m_name + DIALOG_CLOSED, 0);
        }
        else if(m_debugIgnoreSavedData)
        {
            // With the debug flag, the saved state is reset to 0 on every load.
            PlayerPrefs.SetInt(m_name + DIALOG_CLOSED, 0);
        }
    }
    /// <summary>
    /// Set by Show and ShowIfNotShown, so a dialog opened before Start runs is not hidden again by
    /// Start.
    /// </summary>
    bool explicitlyOpened = false;
    void Start()
    {
        if (m_startClosed && !explicitlyOpened  )
        {
            ShowDialogElements(false);
        }
    }

    public void OnEnable()
    {
        int savedValue = PlayerPrefs.GetInt(m_name + DIALOG_CLOSED, 0);
        // Logs a first-time event only for dialogs that start visible and were never closed.
        if (!m_debugIgnoreSavedData && savedValue == 0 && !m_startClosed && MixpanelNameValid())
        {
            MellevelAnalytics.Instance().MixpanelLogEvent(m_mixpanelName, new Dictionary<string, object>() {
                { "time from start", Time.realtimeSinceStartup},
                { "reopened", "false" },
                { "first time", "true" },
            });
        }
    }

    // for notification cancelled
    public void PreventOpening()
    {
        // Unlike CloseWithReminder, this writes 1 even when the debug flag is on or the name is
        // blank.
        ShowDialogElements(false);
        PlayerPrefs.SetInt(m_name + DIALOG_CLOSED, 1);
    }

    bool MixpanelNameValid()
    {
        return m_mixpanelName != null &&
            m_mixpanelName.Trim() != string.Empty;
    }

    bool DialogNameValid()
    {
        return m_name != null &&
            m_name.Trim() != string.Empty;
    }

    /// <summary>
    /// Activates or deactivates each listed object; only a show with a valid event name is logged.
    /// </summary>
    public void ShowDialogElements(bool show)
    {
        for (int i = 0; i < m_objectsToDeactivate.Count; i++)
        {
            m_objectsToDeactivate[i].SetActive(show);
        }

        if (show && MixpanelNameValid())
        {
            string saveToString = "false";

            if (DialogNameValid())
            {
                // Any nonzero value, including -1, reports reopened as true.
                saveToString = PlayerPrefs.GetInt(m_name + DIALOG_CLOSED, 0) != 0 ? "true" : "false";
            }

            MellevelAnalytics.Instance().MixpanelLogEvent(m_mixpanelName, new Dictionary<string, object>() {
                { "time from start", Time.realtimeSinceStartup},
                { "reopened", saveToString },
                { "returned via notification", (_openedViaLocalNotification) ? "true" : "false" }
            });
        }
    }

    public void ShowIfNotShown()
    {
        int isReleased = 0;
        if (!m_debugIgnoreSavedData && DialogNameValid())
        {
            isReleased = PlayerPrefs.GetInt(m_name + DIALOG_CLOSED, 0);
        }

        // With the debug flag or a blank name the saved state is not read, so a start-closed
        // dialog always opens here.
        if (isReleased <= 0)
        {
            if (m_startClosed)
            {
                ShowDialogElements(true);
                explicitlyOpened = true;
            }
        }
    }

    public void Show()
    {
        ShowDialogElements(true);
        explicitlyOpened = true;
    }

    public void CloseWithReminder(bool openAgainNextTime = false)
    {
        ShowDialogElements(false);

        if (!m_debugIgnoreSavedData && DialogNameValid())
        {
            // Example: CloseWithReminder(true) stores -1, so the next ShowIfNotShown opens the
            // dialog again; CloseWithReminder() stores 1 and it stays closed.
            int isReleased = (openAgainNextTime) ? -1 : 1;
            PlayerPrefs.SetInt(m_name + DIALOG_CLOSED, isReleased);
        }
    }
}
