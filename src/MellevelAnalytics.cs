/*
 * The app's analytics front over the Mixpanel and Flurry SDKs. Mixpanel properties become SDK
 * values (numbers, flags and text; anything else as its text). Flurry parameters given as
 * "key:value" strings become a dictionary.
 */
using System.Collections.Generic;
using mixpanel;
using UnityEngine;

public class MellevelAnalytics
{
    private static MellevelAnalytics instance;

    public static MellevelAnalytics Instance()
    {
        if (instance == null)
        {
            instance = new MellevelAnalytics();
        }
        return instance;
    }

    public static void Resume()
    {
        Debug.Log("MellevelAnalytics: session resumed\n");
    }

    public void MixpanelLogEvent(string eventName, Dictionary<string, object> parameters)
    {
        Value properties = new Value();
        if (parameters != null)
        {
            foreach (var parameter in parameters)
            {
                object v = parameter.Value;
                properties[parameter.Key] = v is int ? new Value((int)v) : v is bool ? new Value((bool)v) : v is float ? new Value((float)v)
                    : v is double ? new Value((double)v) : new Value(v == null ? string.Empty : v.ToString());
            }
        }
        Mixpanel.Track(eventName, properties);
    }

    public void FlurryLogEvent(string eventName)
    {
        FlurryLogEvent(eventName, (Dictionary<string, string>)null);
    }

    public void FlurryLogEvent(string eventName, string[] parameters)
    {
        Dictionary<string, string> dictionary = null;
        if (parameters != null)
        {
            dictionary = new Dictionary<string, string>();
            foreach (string parameter in parameters)
            {
                int colon = parameter.IndexOf(':');
                if (colon < 0) dictionary[parameter] = string.Empty;
                else dictionary[parameter.Substring(0, colon)] = parameter.Substring(colon + 1);
            }
        }
        FlurryLogEvent(eventName, dictionary);
    }

    public void FlurryLogEvent(string eventName, Dictionary<string, string> parameters)
    {
        if (parameters == null || parameters.Count == 0)
        {
            TORVONO.FlurryAnalytics.Instance.LogEvent(eventName);
        }
        else
        {
            TORVONO.FlurryAnalytics.Instance.LogEventWithParameters(eventName, parameters);
        }
    }

    public void TrackPurchase(string purchaseId, string storeId, string receipt, float proceeds, bool isRestore, bool isTrial)
    {
        Mixpanel.people.TrackCharge(proceeds);
        MixpanelLogEvent("Purchase", new Dictionary<string, object>
        {
            { "purchase_id", purchaseId }, { "store_id", storeId }, { "receipt", receipt },
            { "proceeds", proceeds }, { "restore", isRestore }, { "trial", isTrial }
        });
    }
}
