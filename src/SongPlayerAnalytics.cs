/*
 * Reports song plays of the player: when the song changes, the finished one is tracked with the
 * time it played and whether the playlist chose it. Also reports the end of onboarding and song
 * plays done as learning-path activities.
 */
using System.Collections.Generic;
using UnityEngine;

public class SongPlayerAnalytics : MonoBehaviour
{
    private Song song;
    private float songStartTime;

    public bool IsPlaylistSongPlay { get; set; }

    public Song Song
    {
        set
        {
            song = value;
            songStartTime = Time.realtimeSinceStartup;
        }
    }

    public void OnPlaylistSongChanged()
    {
        if (song != null)
        {
            MellevelAnalytics.Instance().MixpanelLogEvent(AnalyticsEvents.SONG_PLAY, new Dictionary<string, object>
            {
                { "song_title", song.title },
                { "song_artist", song.artist },
                { "play_time", Time.realtimeSinceStartup - songStartTime },
                { "playlist", IsPlaylistSongPlay }
            });
        }
    }

    public static void Track(Peldevio.ISongPlayActivity activity)
    {
        MellevelAnalytics.Instance().MixpanelLogEvent(AnalyticsEvents.SONG_PLAY, new Dictionary<string, object>
        {
            { "song_id", activity.Id },
            { "song_title", activity.Song.title },
            { "song_artist", activity.Song.artist },
            { "source", "activity" }
        });
    }

    public static void ReportOnboardCompletedToAnalytics(string mode)
    {
        MellevelAnalytics.Instance().MixpanelLogEvent("Onboard - Completed", new Dictionary<string, object> { { "Mode", mode } });
        MellevelAnalytics.Instance().FlurryLogEvent("Onboard - Completed", new string[] { "mode:" + mode });
    }
}
