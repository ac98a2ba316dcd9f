/*
 * Gives derived stores shared helpers for writing or clearing values in a backend bucket, which
 * defaults to the premium data bucket from app settings. It also converts between dates, Unix
 * timestamp strings and loosely typed numeric objects.
 */
using Peldevio.Persistence;
using System;
using System.Diagnostics;
using UnityEngine;

public abstract class PersistentStoreManager
{
    private static string DefaultBucket = AppSettings.Instance().kiiPremiumDataBucket;

    /// <summary>
    /// Because of Conditional, calls to this method are removed at compile time unless
    /// ENABLE_BACKEND_STORAGE is defined where they are made.
    /// </summary>
    [Conditional("ENABLE_BACKEND_STORAGE")]
    protected static void StoreValue<T>(SecurePersistentValue<T> value, string bucket = null) where T : IComparable
    {
        BackendStoreManager.Update(value.Key, value.Value, bucket ?? DefaultBucket);
    }

    [Conditional("ENABLE_BACKEND_STORAGE")]
    protected static void Clear(string bucket = null)
    {
        BackendStoreManager.Clear(bucket ?? DefaultBucket, null, null);
    }

    /// <summary>
    /// Accepts a boxed float, double or int; any other type yields 0.
    /// </summary>
    protected static float ObjectToFloat(object obj)
    {
        if (obj.GetType() == typeof(float))
            return (float)obj;
        if (obj.GetType() == typeof(double))
            return (float)(double)obj;
        if (obj.GetType() == typeof(int))
            return (int)obj;
        return 0f;
    }

    protected static DateTime TimestampToDate(string timestamp)
    {
        double result = 0;
        // Unparsable text leaves result at 0, which is still converted.
        double.TryParse(timestamp, out result);

        return TimeUtils.UnixTimeStampToDateTime(result);
    }

    protected static string DateToTimestamp(DateTime date)
    {
        return TimeUtils.DateTimeToUnixTimeStamp(date).ToString();
    }

    protected static DateTime LegacyStringToDate(string dateString)
    {
        if (dateString == null || dateString == string.Empty)
        {
            UnityEngine.Debug.LogWarning("Date string is empty");
        }

        DateTime dateTime = new DateTime();

        // A failed parse leaves DateTime.MinValue, after only a warning for empty input.
        DateTime.TryParse(dateString, out dateTime);

        return dateTime;
    }
}
