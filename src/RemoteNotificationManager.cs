/*
 * Reads push notification permission from OneSignal's permission subscription state and holds a
 * static permission-change event. One property reports whether the prompt was shown; the other is
 * true only for Authorized status.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Handles Remote Notification interaction
/// </summary>
public class RemoteNotificationManager : MonoBehaviour {
    [System.Serializable]
    public class OnNotificationPermissionAsked : UnityEngine.Events.UnityEvent { }
    public OnNotificationPermissionAsked notificationPermissionGranted;

    /// <summary>
    /// Static and created once, so its listeners are shared by all instances and outlive any one
    /// component.
    /// </summary>
    private static UnityEventWithBool onPushNotificationPermissionChanged = new UnityEventWithBool();
    public static UnityEventWithBool OnPushNotificationPermissionChanged {
        get { return onPushNotificationPermissionChanged; }
    }

    public static bool HasRequestedPushNotificationPermission {
        get {
            return OneSignal.GetPermissionSubscriptionState().permissionStatus.hasPrompted;
        }
    }

    public static bool HasPushNotificationPermission {
        get {
            return OneSignal.GetPermissionSubscriptionState().permissionStatus.status == OSNotificationPermission.Authorized;
        }
    }

    public void AskNotificationPermission() {
    }

}
