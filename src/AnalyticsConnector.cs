/*
 * Posts a song-play analytics event as a form to the configured analytics URL. The event describes
 * the song, whether it was a preview, and the user's subscription and free-trial status. Instance
 * lazily creates a persistent object to host the coroutine. Each LogSongPlayEvent overload builds
 * the query string and body, and doPost sends them and logs any failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.Networking;

public sealed class AnalyticsConnector : MonoBehaviour
{
    private static AnalyticsConnector instance;
    private static GameObject go;

    static AnalyticsConnector()
    {
    }
    private AnalyticsConnector()
    {
    }

    public static AnalyticsConnector Instance
    {
        get
        {
            if (instance == null)
            {
                go = Instantiate(new GameObject());
                instance = go.AddComponent(typeof(AnalyticsConnector)) as AnalyticsConnector;
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    private sealed class LogEventType
    {
        private LogEventType()
        {
        }

        // Have to manually add more types when needed.
        public static readonly string SongPlayStarted = "SongPlayStarted";
        public static readonly string SongPlayFinished = "SongPlayFinished";
    }

    public void LogSongPlayEvent()
    {

        // The locale value is the two characters starting at index 3, so "en_US" gives "US"; a
        // locale shorter than five characters throws ArgumentOutOfRangeException. This overload
        // takes the song and its preview flag from CurrentSong.
        string requestUrl = Path.Combine(AppSettings.Instance().analyticsApiUrl, String.Format("?app={0}&clientVersion={1}&locale={2}", OnlineSongCatalog.DefaultAppId, AppSettings.version, SongCatalog.Locale.Substring(3, 2)));
        StartCoroutine(doPost(requestUrl, getSongPlayBody(CurrentSong.song, CurrentSong.isPreview)));
    }

    public void LogSongPlayEvent(Song song)
    {
        string requestUrl = Path.Combine(AppSettings.Instance().analyticsApiUrl, String.Format("?app={0}&clientVersion={1}&locale={2}", OnlineSongCatalog.DefaultAppId, AppSettings.version, SongCatalog.Locale.Substring(3, 2)));
        // Here the preview flag comes from the song's own ShouldPreview instead of CurrentSong.
        StartCoroutine(doPost(requestUrl, getSongPlayBody(song, song.ShouldPreview)));
    }

    private WWWForm getSongPlayBody(Song song, bool isPreview)
    {
        WWWForm body = new WWWForm();
        body.AddField("userUid", "xxx");
        body.AddField("userParameter_isPaying", AccessManager.IsSubscription ? "true" : "false");
        body.AddField("userParameter_isOnFreeTrial", AccessManager.IsOnFreeTrial ? "true" : "false");
        // Every body is tagged SongPlayFinished, whichever overload builds it.
        body.AddField("action", LogEventType.SongPlayFinished);
        body.AddField("activityUid", song.songIdInList);
        body.AddField("activityName", song.title);
        body.AddField("activityParameter_artist", song.artist);
        body.AddField("activityParameter_isPreview", isPreview ? "true" : "false");
        return body;
    }

    IEnumerator doPost(string url, WWWForm body)
    {
        using (UnityWebRequest www = UnityWebRequest.Post(url, body))
        {
            // Waits for the request to finish. Failures are only logged as warnings, with no retry
            // and nothing returned to the caller, and the using block disposes the request
            // afterwards.
            yield return www.Send();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogWarning("AnalyticsConnector.doPost(): Failed with error: " + www.error);
            }
        }
    }
}
