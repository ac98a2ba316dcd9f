/*
 * Sets the chord level, then loads one fixed catalog song and makes it the current song.
 * onInitialized is invoked only if loading does not fail. Because the catalog reports back through
 * callbacks, LoadSong waits on a flag that those callbacks clear and checks a failure flag
 * afterward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ElnelixController : MonoBehaviour
{
    [SerializeField]
    private SongCatalog catalog;

    public UnityEvent onInitialized;

    private void Start()
    {
        GuitarDiaryManager.Instance().SetCurrentChordLevel(ChordLevel.Hard, true);
        var songFull = catalog.GetSongById("122");
        StartCoroutine(LoadSong(songFull));
    }

    private IEnumerator LoadSong(Song song)
    {
        yield return new WaitForSeconds(0.25f);
        var isLoading = true;
        var loadFailed = false;
        catalog.RequestSong(song,
            playbackSong =>
            {
                CurrentSong.song = playbackSong;
                CurrentSong.isPreview = catalog.ShouldPreview(playbackSong);

                try
                {
                    // Creating the audio song is skipped when there is no audio session instance.
                    // An exception here is logged and marks the load as failed, so onInitialized
                    // is not invoked.
                    if (FourChordsAudioSession.Instance)
                    {
                        FourChordsAudioSession.Instance.createSong(CurrentSong.song, false);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    loadFailed = true;
                }
                finally
                {
                    // Clearing the flag in finally makes the wait below end even when createSong
                    // throws.
                    isLoading = false;
                }
            },
            () =>
            {
                // The second callback ends the wait without setting loadFailed, so onInitialized
                // still fires after it.
                isLoading = false;
            },
            null);

        // WaitWhile checks the flag each frame and resumes once either callback has run.
        yield return new WaitWhile(() => isLoading);
        if (loadFailed)
        {
            yield break;
        }
        onInitialized.Invoke();
    }
}
