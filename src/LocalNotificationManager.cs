using System;
using UnityEngine;

/// <summary>
/// Handles settings and preferences related to in-game local notifications.
/// Specific platform behaviour is handled by specific implementations.
/// </summary>
public class LocalNotificationManager : MonoBehaviour
{
    /// <summary>
    /// The types of notification available to set up within the app.
    /// </summary>
    private enum NotificationType
    {
        DROP_OUT,
        FIRST_TIME,
        STREAK
    }

    /// <summary>
    /// Key we store in the notification objects.
    /// </summary>
    private static string typeKey = "type";

    public string[] day1Notifications;

    public string[] day2Notifications;

    public string[] day3Notifications;

    public string[] day4Notifications;

    public string[] day7Notifications;

    public string[] day10Notifications;

    public string[] day14Notifications;

    public string[] day21Notifications;

    public string[] firstTimeDay1Notifications;

    public string[] firstTimeDay2Notifications;

    public string[] firstTimeDay6Notifications;

    public string[] firstTimeDay7Notifications;

    public string[] streakDay5Notifications;

    public string[] streakDay6Notifications;

    public string[] streakDay7Notifications;

    public string[] streakDay8Notifications;

    public string[] streakDay9Notifications;

    public string[] streakDay12Notifications;

    private string _dialogName;
    private string _reminderNotification;

    /// <summary>
    /// Whether we should or not set up the first time notifications.
    /// </summary>
    private static bool shouldSetUpFirstTimeNotifications = false;
    private static LocalNotificationManager _instance;

    private int tryTimes = 5;

    private void Start()
    {
        if (_instance == null) {
            _instance = this;
        }
        _dialogName = string.Empty;
        _reminderNotification = string.Empty;
    }

    private void OnEnable()
    {

    }

    /// <summary>
    /// Informs that after clearing pending notifications, we need to add the
    /// first time notifications.
    /// </summary>
    public static void ShouldSetUpFirstTimeNotifications()
    {
        shouldSetUpFirstTimeNotifications = true;
    }

    /// <summary>
    /// Set up the streak notification given the day. The streak notification is different
    /// than any other notification.
    /// </summary>
    public static void SetUpStreakNotificationForDay(int day) {

    }

    public static void SetUpTutorialReminder(string message, string windowName)
    {
        _instance._dialogName = windowName;
        _instance._reminderNotification = message;
    }

    public void SetUpLocalNotifications()
    {
    }

    /// <summary>
    /// Cancels a notification given a dialog name.
    /// </summary>
    public static bool CancelNotificationForDialog(string dialogName)
    {
        return false;
    }

    /// <summary>
    /// Sets up the notification itself given the type and time at which we should
    /// fire it off.
    /// </summary>
    private static void ScheduleNotification(DateTime time, string[] notificationMessages, NotificationType type) {

    }

    private void SetUpLocalNotificationsInner()
    {
        --tryTimes;
        if (tryTimes < 1)
        {
            CancelInvoke("SetUpLocalNotificationsInner");
        }
    }

    /// <summary>
    /// Set up notifications at 7 pm.
    /// </summary>
    private void SetUpNotifications() {
        if (shouldSetUpFirstTimeNotifications
        && PlayerPrefs.GetInt("first_time_notifications_set", 0) == 0
        && AccessManager.IsOnFreeTrial && ABTestUtils.Instance.CurrentTestGroup != ABTestUtils.TestGroup.B)
        {
            shouldSetUpFirstTimeNotifications = false;
            PlayerPrefs.SetInt("first_time_notifications_set", 1);
            DateTime firstTimeAt7PM = DateTime.Now.Date.AddHours(19f);
            ScheduleNotification(firstTimeAt7PM.AddDays(1), _instance.firstTimeDay1Notifications, NotificationType.FIRST_TIME);
            ScheduleNotification(firstTimeAt7PM.AddDays(2), _instance.firstTimeDay2Notifications, NotificationType.FIRST_TIME);
            ScheduleNotification(firstTimeAt7PM.AddDays(6), _instance.firstTimeDay6Notifications, NotificationType.FIRST_TIME);
            ScheduleNotification(firstTimeAt7PM.AddDays(7), _instance.firstTimeDay7Notifications, NotificationType.FIRST_TIME);
        }
        else if (ABTestUtils.Instance.CurrentTestGroup == ABTestUtils.TestGroup.B
        && shouldSetUpFirstTimeNotifications 
        && PlayerPrefs.GetInt("first_time_notifications_set", 0) == 0)
        {
            PlayerPrefs.SetInt("first_time_notifications_set", 1);
        }

        // Set up drop out notifications:
        DateTime tomorrowAt4PM = DateTime.Now.AddDays(1).Date.AddHours(19f);
        if (_dialogName == string.Empty && _reminderNotification == string.Empty)
        {
            ScheduleNotification(tomorrowAt4PM, _instance.day1Notifications, NotificationType.DROP_OUT);
        }

        // Drop out day 3:
        tomorrowAt4PM = tomorrowAt4PM.AddDays(2);
        ScheduleNotification(tomorrowAt4PM, _instance.day3Notifications, NotificationType.DROP_OUT);

        // Drop out day 7:
        tomorrowAt4PM = tomorrowAt4PM.AddDays(4);
        ScheduleNotification(tomorrowAt4PM, _instance.day7Notifications, NotificationType.DROP_OUT);

        // Drop out day 10:
        tomorrowAt4PM = tomorrowAt4PM.AddDays(3);
        ScheduleNotification(tomorrowAt4PM, _instance.day10Notifications, NotificationType.DROP_OUT);

        // Drop out day 14:
        tomorrowAt4PM = tomorrowAt4PM.AddDays(4);
        ScheduleNotification(tomorrowAt4PM, _instance.day14Notifications, NotificationType.DROP_OUT);

        // Drop out day 21:
        tomorrowAt4PM = tomorrowAt4PM.AddDays(7);
        ScheduleNotification(tomorrowAt4PM, _instance.day21Notifications, NotificationType.DROP_OUT);
    }

}
