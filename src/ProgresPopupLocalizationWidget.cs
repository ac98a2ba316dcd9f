/*
 * Shows the shared progress popup with a localized message for each stage of loading the song
 * lists. Each public method passes an I2 term name together with English text for that term, so
 * each stage's message is kept in one place.
 */
using UnityEngine;

public class ProgresPopupLocalizationWidget : MonoBehaviour
{
    public ProgressPopup popup;

    public void InitializeSonglist()
    {
        popup.ShowPopup(LocalizationFromScriptUtil.TryGetLocalizationForTerm("ProgressPopup_InitializeList", "Initializing song list..."));
    }

    public void UpdateSongLists()
    {
        popup.ShowPopup(LocalizationFromScriptUtil.TryGetLocalizationForTerm("ProgressPopup_UpdateList", "Updating song list..."));
    }

    public void UpdateDownloadedSongs()
    {
        popup.ShowPopup(LocalizationFromScriptUtil.TryGetLocalizationForTerm("ProgressPopup_UpdateLocal", "Updating downloaded songs..."));
    }
}
