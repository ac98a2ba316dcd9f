/*
 * Holds the premium state as static secure persistent values: the end of premium access, the
 * free trial, the guitar-code trial, subscription and the trial song plays. UpdatePremiumStatus
 * sets PlayerProfile.isPremium from the end date and ends the trials whose time has run out.
 * Data and Update exchange the values with the backend store like GuitarCodeManager.
 */
using System;
using System.Collections.Generic;
using Peldevio.Persistence;
using UnityEngine;
using Utility;

public class AccessManager : PersistentStoreManager
{
    public static Action<bool> onIsOnFreeTrialChanged;
    public static Action<int> onTrialSongPlaysUpdated;

    private const string GuitarDataCodeKey = "GUITARDATA_CODE";
    private const string LegacyPremiumStartKey = "premium_start";
    private const string LegacyPremiumDaysKey = "premium_days";

    private static SecurePersistentValue<string> premiumEnd = new SecurePersistentValue<string>("premium_end");
    private static SecurePersistentValue<bool> isOnFreeTrial = new SecurePersistentValue<bool>("is_on_free_trial");
    private static SecurePersistentValue<bool> hasUsedFreeTrial = new SecurePersistentValue<bool>("has_used_free_trial");
    private static SecurePersistentValue<bool> hasUsedGuitarCodeTrial = new SecurePersistentValue<bool>("has_used_guitar_code_trial");
    private static SecurePersistentValue<bool> isSubscription = new SecurePersistentValue<bool>("is_subscription");
    private static SecurePersistentValue<int> trialSongPlays = new SecurePersistentValue<int>("trial_song_plays");

    //Legacy conversion code for the old persistent format to the new
    public static void ConvertPersistentStore()
    {
        Log.Message("Checking for old premium data...");
        var legacyStart = new SecurePersistentValue<string>(LegacyPremiumStartKey);
        var legacyDays = new SecurePersistentValue<float>(LegacyPremiumDaysKey);

        if (premiumEnd.Value == string.Empty && legacyStart.Value != string.Empty && legacyDays.Value > 0f)
        {
            PremiumEnd = LegacyStringToDate(legacyStart.Value).AddDays(legacyDays.Value);

            legacyStart.Value = string.Empty;
            legacyDays.Value = 0.0f;
        }
    }

    public static string GuitarDataCode
    {
        get { return GuitarDataLogger.GetGuitarDataCode(); }
        set { AESPlayerPrefs.SetString(GuitarDataCodeKey, value); }
    }

    public static DateTime PremiumEnd
    {
        get { return TimestampToDate(premiumEnd.Value); }
        set
        {
            premiumEnd.Value = DateToTimestamp(value);
            StoreValue(premiumEnd);
        }
    }

    public static float DaysToExpiration
    {
        get { return Math.Max(0f, (float)(PremiumEnd - DateTime.Now).TotalDays); }
    }

    public static bool IsOnFreeTrial
    {
        get { return isOnFreeTrial.Value; }
        set
        {
            if (value != isOnFreeTrial.Value)
            {
                isOnFreeTrial.Value = value;
                StoreValue(isOnFreeTrial);
                if (onIsOnFreeTrialChanged != null) onIsOnFreeTrialChanged(value);
            }
        }
    }

    public static bool HasUsedFreeTrial
    {
        get { return hasUsedFreeTrial.Value; }
        set
        {
            hasUsedFreeTrial.Value = value;
            StoreValue(hasUsedFreeTrial);
        }
    }

    public static bool HasUsedGuitarCodeTrial
    {
        get { return hasUsedGuitarCodeTrial.Value; }
        set
        {
            hasUsedGuitarCodeTrial.Value = value;
            StoreValue(hasUsedGuitarCodeTrial);
        }
    }

    public static bool IsSubscription
    {
        get { return isSubscription.Value; }
        set
        {
            isSubscription.Value = value;
            StoreValue(isSubscription);
        }
    }

    public static int TrialSongPlays
    {
        get { return trialSongPlays.Value; }
        set
        {
            trialSongPlays.Value = value;
            if (onTrialSongPlaysUpdated != null) onTrialSongPlaysUpdated(value);
        }
    }

    // Premium that came from a redeemed guitar code rather than a purchase or the free trial.
    public static bool IsOnGuitarCodeTrial
    {
        get { return PlayerProfile.isPremium && GuitarCodeManager.IsGuitarCodeUser && !IsSubscription && !IsOnFreeTrial && !HasUsedGuitarCodeTrial; }
    }

    public static bool IsSolnetorModeActive
    {
        get { return PlayerProfile.isPremium && GuitarCodeManager.GuitarCodeIssuer == "Solnetor"; }
    }

    public static void EnablePremium(float days, bool isSubscription = false)
    {
        PremiumEnd = DateTime.Now.AddDays(days);
        IsSubscription = isSubscription;
        UpdatePremiumStatus();
        // A subscription ends the free trial; premium stays on, so its listeners are told of the change of access.
        if (isSubscription && IsOnFreeTrial)
        {
            IsOnFreeTrial = false;
            if (PlayerProfile.onPremiumStatusChanged != null) PlayerProfile.onPremiumStatusChanged(PlayerProfile.isPremium);
        }
    }

    public static void UpdatePremiumStatus()
    {
        bool premium = PremiumEnd > DateTime.Now;
        if (!premium)
        {
            if (GuitarCodeManager.IsGuitarCodeUser && !IsOnFreeTrial && !IsSubscription) HasUsedGuitarCodeTrial = true;
            IsOnFreeTrial = false;
            IsSubscription = false;
        }
        PlayerProfile.isPremium = premium;
    }

    public static void ClearPremium()
    {
        PremiumEnd = DateTime.Now.AddDays(-1);
        UpdatePremiumStatus();
    }

    public static void ClearTrial()
    {
        IsOnFreeTrial = false;
        HasUsedFreeTrial = false;
        HasUsedGuitarCodeTrial = false;
        UpdatePremiumStatus();
    }

    public static Dictionary<string, object> Data
    {
        get
        {
            return new Dictionary<string, object>
            {
                { premiumEnd.Key, premiumEnd.Value },
                { isOnFreeTrial.Key, isOnFreeTrial.Value },
                { hasUsedFreeTrial.Key, hasUsedFreeTrial.Value },
                { hasUsedGuitarCodeTrial.Key, hasUsedGuitarCodeTrial.Value },
                { isSubscription.Key, isSubscription.Value }
            };
        }
        set
        {
            if (value.ContainsKey(premiumEnd.Key)) premiumEnd.Value = (string)value[premiumEnd.Key];
            if (value.ContainsKey(isOnFreeTrial.Key)) IsOnFreeTrial = (bool)value[isOnFreeTrial.Key];
            if (value.ContainsKey(hasUsedFreeTrial.Key)) hasUsedFreeTrial.Value = (bool)value[hasUsedFreeTrial.Key];
            if (value.ContainsKey(hasUsedGuitarCodeTrial.Key)) hasUsedGuitarCodeTrial.Value = (bool)value[hasUsedGuitarCodeTrial.Key];
            if (value.ContainsKey(isSubscription.Key)) isSubscription.Value = (bool)value[isSubscription.Key];

            //Handle the legacy format
            if (!value.ContainsKey(premiumEnd.Key) && value.ContainsKey(LegacyPremiumStartKey) && value.ContainsKey(LegacyPremiumDaysKey))
            {
                premiumEnd.Value = DateToTimestamp(LegacyStringToDate(value[LegacyPremiumStartKey] as string).AddDays(ObjectToFloat(value[LegacyPremiumDaysKey])));
            }
        }
    }

    public static void Update(Dictionary<string, object> data)
    {
        Log.Message("AccessManager: Updating from data...");
        Data = data;
        UpdatePremiumStatus();
    }
}
