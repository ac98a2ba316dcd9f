// Stand-in for the AppsFlyer SDK (legacy static API): calls are accepted; init gives the device an id.
using System;
using System.Collections.Generic;

public static class AppsFlyer
{
    static string appsFlyerId;

    public static void setAppsFlyerKey(string key) { }
    public static void setIsDebug(bool isDebug) { }
    public static void setAppID(string appId) { }
    public static void setCustomerUserID(string id) { }
    public static void init(string devKey, string callbackObject) { appsFlyerId = appsFlyerId ?? Guid.NewGuid().ToString("N"); }
    public static string getAppsFlyerId() => appsFlyerId ?? "";
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { }
}
