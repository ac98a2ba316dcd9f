using UnityEngine;

/// <summary>
/// A SongEndPopup is a StateBehaviour that enables/disables objects on
/// popup based on if it is in preview or full version.
/// </summary>
public class SongEndPopup : StateBehaviour
{
    /// <summary>
    /// enableInPreview is an array of game objects that will be active on
    /// the enter of this state when the song is preview.
    /// </summary>
    public GameObject[] enableInPreview;

    /// <summary>
    /// enableInFull is an array of game objects that will be active on
    /// the enter of this state when the song is a full song.
    /// </summary>
    public GameObject[] enableInFull;

    /// <summary>
    /// Raises the enter event.
    /// </summary>
    public override void Enter()
    {
        foreach (GameObject gameObject in enableInPreview)
        {
            gameObject.SetActive(CurrentSong.isPreview);
        }

        foreach (GameObject gameObject in enableInFull)
        {
            gameObject.SetActive(!CurrentSong.isPreview);
        }
    }
}
