/*
 * Static helpers for tracking the install date in PlayerPrefs, for Unix timestamps in seconds and
 * for converting UTF-8 text to and from Base64. MaybeSetInstallDate must have run before
 * GetDaySinceInstallAsInt for the day count to be meaningful.
 */
using System;
using System.Text;
using UnityEngine;

public class FCUtils : MonoBehaviour
{
    /// <summary>
    /// Sets the 'INSTALL_DATE' PlayerPref to the current date & time if it has not been set yet.
    /// </summary>
    public static void MaybeSetInstallDate()
    {
        // The date is stored with DateTime.ToString in the current culture and is read back by
        // TryParse in GetDaySinceInstallAsInt.
        if (PlayerPrefs.GetString("INSTALL_DATE") == string.Empty)
        {
            PlayerPrefs.SetString("INSTALL_DATE", DateTime.Now.ToString());
        }
    }

    /// <summary>
    /// Calculate how many full days have passed since the player installed the game.
    /// </summary>
    public static int GetDaySinceInstallAsInt()
    {
        DateTime installDate;
        DateTime.TryParse(PlayerPrefs.GetString("INSTALL_DATE"), out installDate);

        var daysSinceInstall = DateTime.Now - installDate;

        // Days truncates the span to whole days, so 2 days 23 hours gives 2. If parsing fails,
        // installDate keeps DateTime's default value.
        return daysSinceInstall.Days;
    }

    /// <summary>
    /// Same as GetDaySinceInstallAsInt but converts to string.
    /// </summary>
    public static string GetDaySinceInstall()
    {
        return GetDaySinceInstallAsInt().ToString();
    }

    public static double GetCurrentUnixTimestampInSeconds()
    {
        // Seconds since midnight on 1 January 1970, with the fractional part kept.
        return DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
    }

    public static double GetUnixTimestampInSeconds(DateTime date)
    {
        return date.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
    }

    public static string DecodeB64String(string b64)
    {
        byte[] b64Bytes = Convert.FromBase64String(b64);
        return System.Text.Encoding.UTF8.GetString(b64Bytes);
    }

    public static string EncodeB64String(string text)
    {
        byte[] textBytes = Encoding.UTF8.GetBytes(text);
        return Convert.ToBase64String(textBytes);
    }
}
