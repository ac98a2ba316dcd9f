/*
 * Shows or hides a loading popup for a song or a preview. Show picks the localized title and body
 * by the preview flag, puts the song name into the body, activates the object and refreshes the
 * title's skin; Hide deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownloadPopup : MonoBehaviour {

    public Text title;
    public Text message;
    public SkinnedTextElement titleElement;

    public void Show(string song, bool isPreview = false) {
        title.text = isPreview
                ? LocalizationFromScriptUtil.TryGetLocalizationForTerm(
                        "SongLoader_Title_LoadingPreview", "PREPARING A PREVIEW")
                : LocalizationFromScriptUtil.TryGetLocalizationForTerm(
                        "SongLoader_Title_Loading", "LOADING A SONG");

        var body = isPreview
                ? LocalizationFromScriptUtil.TryGetLocalizationForTerm(
                        "SongLoader_BodyText_LoadingPreview", "Preparing a preview for")
                : LocalizationFromScriptUtil.TryGetLocalizationForTerm(
                        "SongLoader_BodyText_Loading", "Loading");

        // A localized body can place the song name anywhere through the <songName> token.
        // Otherwise the name is appended after a space, so "Loading" with "Song X" gives "Loading
        // Song X".
        if (body.Contains("<songName>")) {
            message.text = body.Replace("<songName>", song);
        } else {
            message.text = body + " " + song;
        }

        gameObject.SetActive(true);
        titleElement.OnSkinWasChanged();
    }

    public void Hide() {
        gameObject.SetActive(false);
    }
}
