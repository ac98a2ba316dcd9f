/*
 * Keeps the branded-guitar-code period as a begin time and an end time, held in secure persistent
 * values as timestamp strings. The BrandingBegin and BrandingEnd properties convert to and from
 * DateTime, raise onBrandingChanged and pass the value to StoreValue. Data exposes both raw
 * strings by key, accepts them back, and also reads the older start-plus-days format.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Peldevio.Persistence;

using Utility;

public class BrandingManager : PersistentStoreManager
{
    /// <summary>
    /// Raised after each property set and when Data receives an end value; listeners may see it
    /// twice when both times change.
    /// </summary>
    public static Action onBrandingChanged = null;

    private static SecurePersistentValue<string> brandingBegin = new SecurePersistentValue<string>("branding_begin");
    private static SecurePersistentValue<string> brandingEnd = new SecurePersistentValue<string>("branding_end");

    private const string LegacyBrandingStartKey = "branding_start";
    private const string LegacyBrandingDaysKey = "branding_days";
    //Legacy conversion code for the old persistent format to the new
    public static void ConvertPersistentStore()
    {
        Log.Message("Checking for old branding data...");
        var legacyStart = new SecurePersistentValue<string>(LegacyBrandingStartKey);
        var legacyDays = new SecurePersistentValue<float>(LegacyBrandingDaysKey);

        //Fix branding stats
        if (brandingBegin.Value == string.Empty &&
            legacyStart.Value != string.Empty && legacyDays.Value >= 0.000001f)    //Hacky -- If I cleared my persistent data I should see if legacy codes exist
        {
            var date = LegacyStringToDate(legacyStart.Value);

            BrandingBegin = date;
            BrandingEnd = date.AddDays(legacyDays.Value);

            legacyStart.Value = string.Empty;
            legacyDays.Value = 0.0f;
        }
    }

    public static DateTime BrandingBegin
    {
        get
        {
            return TimestampToDate(brandingBegin.Value);
        }
        set
        {
            brandingBegin.Value = DateToTimestamp(value);

            if (onBrandingChanged != null) onBrandingChanged();

            StoreValue(brandingBegin);            
        }
    }

    public static DateTime BrandingEnd
    {
        get
        {
            return TimestampToDate(brandingEnd.Value);
        }
        set
        {
            brandingEnd.Value = DateToTimestamp(value);

            if (onBrandingChanged != null) onBrandingChanged();

            StoreValue(brandingEnd);            
        }
    }
    /// <summary>
    /// Starts a period from now lasting the given number of days; each of the two sets raises the
    /// change event and stores its value.
    /// </summary>
    public static void EnableBranding(float days)
    {
        BrandingBegin = System.DateTime.Now;
        BrandingEnd = System.DateTime.Now.AddDays(days);
    }

    public static bool IsOnBrandedGuitarCodePeriod
    {
        get
        {
            // True while the end lies in the future, compared against local time.
            return BrandingEnd > System.DateTime.Now;
        }
    }

	public static Dictionary<string, object> Data
    {
        get
        {
            var data = new Dictionary<string, object>();
            data.Add(brandingBegin.Key, brandingBegin.Value);
            data.Add(brandingEnd.Key, brandingEnd.Value);
            return data;
        }
        // Assigns the raw strings directly, so nothing here calls StoreValue, and the change event
        // fires only when an end value is present. The legacy keys are read only when neither new
        // key is present and both legacy keys are; they then go through the properties, which
        // store and notify.
        set
        {
            if (value.ContainsKey(brandingBegin.Key)) brandingBegin.Value = (string)value[brandingBegin.Key];
            if (value.ContainsKey(brandingEnd.Key))
            {
                brandingEnd.Value = (string)value[brandingEnd.Key];

                if (onBrandingChanged != null) onBrandingChanged();
            }

            //Handle the legacy format
            if (!value.ContainsKey(brandingBegin.Key) && !value.ContainsKey(brandingEnd.Key) &&
                value.ContainsKey(LegacyBrandingStartKey) && value.ContainsKey(LegacyBrandingDaysKey))
            {
                var date = LegacyStringToDate(value[LegacyBrandingStartKey] as string);
                var days = PersistentStoreManager.ObjectToFloat(value[LegacyBrandingDaysKey]);

                DateTime tempEnd = date.AddDays( days );
                BrandingBegin = date;
                BrandingEnd = tempEnd;

            }

        }
    }

    public static void Update(Dictionary<string, object> data)
    {
        Log.Message("BrandingManager: Updating from data...");
        Data = data;
    }

    public static void ClearBranding()
    {
        Log.Message( "Clear branding." );

        // Setting both times in the past ends the period, notifies listeners and stores the
        // values; the raw values are then blanked with no store or event.
        BrandingBegin = DateTime.Now.AddDays(-5);
        BrandingEnd = DateTime.Now.AddDays(-5);

        brandingBegin.Value = string.Empty;
        brandingEnd.Value = string.Empty;
    }
}
