/*
 * Sends Flurry events whenever the GameObject is enabled, chosen by the inspector-set eventToFire.
 * For a song start it logs the song, then a partner-code variant that adds the issuer when one
 * exists, and then a day-usage event once per usage day. A persistent secure counter and an
 * AES-stored counter remember the last reported day for the two event families separately.
 */
using System.Collections.Generic;
using UnityEngine;
using Peldevio.Persistence;

public class FireEventOnEnable : MonoBehaviour
{
    /// <summary>
    /// Holds the last usage day already reported for the GUITARDATA day event; it persists between
    /// sessions, so reopening the app on the same day does not log it again.
    /// </summary>
    private static SecurePersistentValue<int> previousUsageDay = new SecurePersistentValue<int>("PREVIOUS_USAGE_DAY");

    public enum Event
    {
        OPENED_VIP_PURCHASE_WINDOW,
        STARTED_TO_PLAY_SONG
    };

    public Event eventToFire;

    private void OnEnable()
    {
        switch (eventToFire)
        {
            case Event.OPENED_VIP_PURCHASE_WINDOW:
                MellevelAnalytics.Instance().FlurryLogEvent("OPENED_VIP_PURCHASE_WINDOW");
                break;
            case Event.STARTED_TO_PLAY_SONG:
                // With no current song nothing is logged, so enabling the object before a song is
                // chosen sends nothing.
                if (CurrentSong.song != null)
                {
                    MellevelAnalytics.Instance().FlurryLogEvent("STARTED_TO_PLAY_SONG",
                     new System.Collections.Generic.Dictionary<string, string>() {
                     { "artist", CurrentSong.song.artist },
                     { "song", CurrentSong.song.title }
                     });

                    string guitarCodeIssuer = GuitarCodeManager.GuitarCodeIssuer;
                    // An empty issuer selects the event variant without the guitarcode_issuer key.
                    if (guitarCodeIssuer.Length == 0)
                    {
                        MellevelAnalytics.Instance().FlurryLogEvent("GUITARDATA_SONG_STARTED",
                         new Dictionary<string, string>() {
                         { "artist", CurrentSong.song.artist }, { "song", CurrentSong.song.title }, { "guitarcode", AccessManager.GuitarDataCode }
                         });
                    }
                    else
                    {
                        MellevelAnalytics.Instance().FlurryLogEvent("GUITARDATA_SONG_STARTED",
                         new Dictionary<string, string>() {
                         { "artist", CurrentSong.song.artist }, { "song", CurrentSong.song.title }, { "guitarcode", AccessManager.GuitarDataCode }, { "guitarcode_issuer", GuitarCodeManager.GuitarCodeIssuer }
                         });
                    }

                    // Usage days count from 1 on the install day: 0 full days since install gives
                    // day 1, and 2.5 days gives day 3.
                    int usageDay = FCUtils.GetDaySinceInstallAsInt() + 1;
                    // Only the first song start on a new usage day passes this check and records
                    // that day.
                    if (usageDay != previousUsageDay.Value)
                    {
                        previousUsageDay.Value = usageDay;

                        if (guitarCodeIssuer.Length > 0)
                        {
                            MellevelAnalytics.Instance().FlurryLogEvent("GUITARDATA_APP_USED_ON_DAY",
                             new Dictionary<string, string>() {
                             { "on day", usageDay.ToString() }, { "guitarcode", AccessManager.GuitarDataCode }, { "guitarcode_issuer", guitarCodeIssuer }
                             });
                        }
                        else
                        {
                            MellevelAnalytics.Instance().FlurryLogEvent("GUITARDATA_APP_USED_ON_DAY",
                             new Dictionary<string, string>() { { "on day", usageDay.ToString() }, { "guitarcode", AccessManager.GuitarDataCode } });
                        }

                    }

                    if (GuitarCodeManager.IsGuitarCodeUser)
                    {
                        string guitarCodeCode = GuitarCodeManager.GuitarCodeCode;
                        // GUITARCODE_SONG_STARTED is logged in both the string-array form, with
                        // key:value entries, and the dictionary form.
                        MellevelAnalytics.Instance().FlurryLogEvent("GUITARCODE_SONG_STARTED", new string[] { ("artist:" + CurrentSong.song.artist), ("song:" + CurrentSong.song.title), ("guitarcode:" + guitarCodeCode) });
                        MellevelAnalytics.Instance().FlurryLogEvent("GUITARCODE_SONG_STARTED",
                         new Dictionary<string, string>() { { "artist", CurrentSong.song.artist }, { "song", CurrentSong.song.title }, { "guitarcode", guitarCodeCode } });

                        // Partner-code users keep their own last reported day under a separate
                        // AES-stored key, so this check does not depend on previousUsageDay.
                        if (usageDay != AESPlayerPrefs.GetInt("veltato_previous_usage_day"))
                        {
                            AESPlayerPrefs.SetInt("veltato_previous_usage_day", usageDay);
                            MellevelAnalytics.Instance().FlurryLogEvent("GUITARCODE_APP_USED_ON_DAY", new string[] { ("on day:" + usageDay.ToString()), ("guitarcode:" + guitarCodeCode) });
                            MellevelAnalytics.Instance().FlurryLogEvent("GUITARCODE_APP_USED_ON_DAY", new Dictionary<string, string>() { { "on day", usageDay.ToString() }, { "guitarcode", guitarCodeCode } });
                        }
                    }
                }
                break;
        }
    }
}
