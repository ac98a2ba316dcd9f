/*
 * Static helpers about a legacy install, with persistent values under fixed keys. The query
 * methods return constants: an empty locale and song list, false from CheckUp, and an install date
 * at the Unix epoch.
 */
using System;
using Peldevio.Persistence;

public class LegacySettings
{
    private static bool resetLegacyStatus = false;
    private static SecurePersistentValue<int> isLegacyDevice = new SecurePersistentValue<int>("IS_LEGACY_DEVICE");
    private static SecurePersistentValue<int> legacyCheckDone = new SecurePersistentValue<int>("LEGACY_CHECK_DONE");
    private static SecurePersistentValue<string> legacySongIdsStore = new SecurePersistentValue<string>("LEGACY_SONG_IDS");

    public static string legacySongIds;

    /// <summary>
    /// Returns true when resetLegacyStatus is set. Otherwise an install date equal to the epoch
    /// counts as not legacy, and GetInstallDate returns exactly that date, so the result is false.
    /// </summary>
    public static bool IsLegacyDevice()
    {
        if (resetLegacyStatus)
        {
            return true;
        }

        if (GetInstallDate().Equals(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)))
        {
            return false;
        }

        return true;
    }

    public static string GetCurrentLocale()
    {
        return string.Empty;
    }

    public static string GetOldSongIDs()
    {
        return string.Empty;
    }
    
    public static DateTime GetInstallDate()
    {
        DateTime installDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        return installDateTime;
    }

    public static bool CheckUp()
    {
        return false;
    }
}
