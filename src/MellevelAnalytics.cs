/*
 * The app's analytics front: Mixpanel-style events and purchases go to the remoting analytics
 * service when it runs, Flurry-style events to the Flurry SDK; without a service they are logged.
 * Flurry parameters given as "key:value" strings become a dictionary.
 */
using System.Collections.Generic;
using Peldevio.Remoting;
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
        if (RemotingManager.Analytics != null)
        {
            RemotingManager.Analytics.Track(eventName, parameters ?? new Dictionary<string, object>());
        }
        else
        {
            Debug.Log("Analytics event: " + eventName + "\n");
        }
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
        MixpanelLogEvent("purchase", new Dictionary<string, object>
        {
            { "purchase_id", purchaseId }, { "store_id", storeId }, { "receipt", receipt },
            { "proceeds", proceeds }, { "restore", isRestore }, { "trial", isTrial }
        });
    }
}
