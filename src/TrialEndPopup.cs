/*
 * Controls the popup shown when a trial ends. It can swap in custom title, description and button
 * text, and keeps its state in PlayerPrefs under one shared key. Each button logs the same
 * analytics event, differing only in the User Action value, and then hides the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class TrialEndPopup : MonoBehaviour
{
    public static string TrialEndedPopupKey = "should_show_trial_popup";
    public static string TrialEndedPopupAnalyticsKey = "Trial End Popup Seen";

    [Header("Test group 3 custom text")]
    public Text m_titleText;
    public string m_customTitle;

    public Text m_descriptionText;
    public string m_customDescription;

    public Text m_buttonText;
    public string m_customButtonText;

    public void UpdateTestGroupTexts()
    {
        // Each label is replaced only when it is assigned and its custom string is not blank or
        // whitespace, so an empty custom field keeps the label's existing text.
        if (m_titleText != null && m_customTitle.Trim() != String.Empty)
        {
            m_titleText.text = m_customTitle;
        }

        if (m_descriptionText != null && m_customDescription.Trim() != String.Empty)
        {
            m_descriptionText.text = m_customDescription;
        }

        if (m_buttonText != null && m_customButtonText.Trim() != String.Empty)
        {
            m_buttonText.text = m_customButtonText;
        }
    }

    public bool HasSeenPopup()
    {
        // Only a stored 1 counts as seen; the default 0 and the 2 written by ClosePopup and
        // MarkTrialPopupSeen both give false.
        return PlayerPrefs.GetInt(TrialEndedPopupKey, 0) == 1;
    }

    private void ClosePopup()
    {
        // show once again everytime the player logs in
        PlayerPrefs.SetInt(TrialEndedPopupKey, 2);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Static so callers can mark the popup without an instance; it writes the same value as
    /// ClosePopup but hides nothing.
    /// </summary>
    public static void MarkTrialPopupSeen()
    {
        // show once again everytime the player logs in
        PlayerPrefs.SetInt(TrialEndedPopupKey, 2);
    }

    public void GetVipPressed()
    {
        MellevelAnalytics.Instance().MixpanelLogEvent(TrialEndedPopupAnalyticsKey,
            new Dictionary<string, object>
            {
                {"User Action", "Get Vip Pressed"}
            });
        ClosePopup();
    }

    public void ClosePressed()
    {
        MellevelAnalytics.Instance().MixpanelLogEvent(TrialEndedPopupAnalyticsKey,
            new Dictionary<string, object>
            {
                {"User Action", "Close Pressed"}
            });
        ClosePopup();
    }
}
