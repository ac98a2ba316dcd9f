// Stand-in for the OneSignal SDK: no notifications arrive and permission is never asked here.
using System.Collections.Generic;

public enum OSNotificationPermission { NotDetermined, Denied, Authorized }

public class OSNotificationOpenedResult { }

public class OSPermissionState
{
    public bool hasPrompted { get; internal set; }
    public OSNotificationPermission status { get; internal set; }
}

public class OSPermissionSubscriptionState
{
    public OSPermissionState permissionStatus { get; } = new OSPermissionState();
}

public static class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    static readonly OSPermissionSubscriptionState state = new OSPermissionSubscriptionState();

    public class Builder
    {
        internal Builder() { }
        public Builder Settings(Dictionary<string, bool> settings) => this;
        public Builder HandleNotificationOpened(NotificationOpened handler) => this;
        public void EndInit() { }
    }

    public static Builder StartInit(string appId, string googleProjectNumber = null) => new Builder();

    public static OSPermissionSubscriptionState GetPermissionSubscriptionState() => state;
}
