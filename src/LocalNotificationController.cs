/*
 * Schedules one local reminder each time the app is paused, and clears reminders when the app
 * returns. On start and on resume it asks the Android notification manager for the id of the
 * notification that launched the app. The handler attached in OnEnable then logs an analytics
 * event, hides shown notifications and cancels scheduled ones. On pause, SetLocalNotifications
 * picks a localized message and a delay in minutes from the friends list and daily challenge
 * state, then passes the delay to the manager in seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LocalNotificationController : MonoBehaviour
{

    /// <summary>
    /// Assigned in Awake; an instance that wakes later replaces an earlier one.
    /// </summary>
    public static LocalNotificationController Instance;

    void Awake()
    {
        LocalNotificationController.Instance = this;
    }

    void Start()
    {
        // Unity runs OnEnable before Start, so OnNotificationIdLoaded is already attached when
        // this first load is requested.
        SA_Singleton<AndroidNotificationManager>.instance.LocadAppLaunchNotificationId();
    }

    void OnEnable()
    {
        SA_Singleton<AndroidNotificationManager>.instance.OnNotificationIdLoaded += OnNotificationIdLoaded;
    }

    void OnDisable()
    {
        SA_Singleton<AndroidNotificationManager>.instance.OnNotificationIdLoaded -= OnNotificationIdLoaded;
    }

    private void OnNotificationIdLoaded(int notificationId)
    {
        // An id of -1 is not logged; any other id is logged as an open from a local notification.
        if (notificationId != -1) {
            AnalyticsController.Instance.LogEvent("OpenWithLocalNotification");
        }
        SA_Singleton<AndroidNotificationManager>.instance.HideAllNotifications();
        SA_Singleton<AndroidNotificationManager>.instance.CancelAllLocalNotifications();
        // After the blanket cancel, each pending notification the manager returns is also
        // cancelled by its own id.
        List<LocalNotificationTemplate> notifications = SA_Singleton<AndroidNotificationManager>.instance.LoadPendingNotifications(false);
        foreach (LocalNotificationTemplate notification in notifications) {
            SA_Singleton<AndroidNotificationManager>.instance.CancelLocalNotification(notification.id, true);
        }
    }


    /// <summary>
    /// Static switch read only on pause; when false no reminder is scheduled, but resuming still
    /// clears existing ones.
    /// </summary>
    public static bool EnableNotification = true;

    void OnApplicationPause(bool pause)
    {
        // Pause schedules a reminder; resume (pause false) requests the launch id again, so
        // OnNotificationIdLoaded can clear what was scheduled.
        if (pause) {
            if (EnableNotification) {
                SetLocalNotifications();
            }
        } else {
            SA_Singleton<AndroidNotificationManager>.instance.LocadAppLaunchNotificationId();
        }

    }

    public void SetLocalNotifications()
    {
        int minutesUntilNotification = 0;
        string title = I2.Loc.ScriptLocalization.Get("Notification.Title");
        string message = string.Empty;

        // The highscore message is used only when Google Play reports friends and today's
        // challenge is done; the delay then runs to just past the next daily challenge boundary.
        if (SA_Singleton<GooglePlayManager>.instance != null && SA_Singleton<GooglePlayManager>.instance.friendsList.Count > 0 && GameState.Instance.CurrentSaveGame.ChallengeDone) {
            // Daily challenge done, check back tomorrow
            minutesUntilNotification = GetMinutesToNextDailyChallenge();
            message = I2.Loc.ScriptLocalization.Get("Notification.Message.Highscore");
        } else {
            if (SA_Singleton<GooglePlayManager>.instance.friendsList.Count > 0) {
                // Random.Range with int bounds excludes the upper bound, so type is 1 or 2, each
                // message with equal chance; both cases aim at 18:30.
                int type = UnityEngine.Random.Range(1, 3);
                switch (type) {
                case 1:  // Show friends battles
                    minutesUntilNotification = GetMinutesToTimeOfDay(18, 30, 1);
                    message = I2.Loc.ScriptLocalization.Get("Notification.Message.PlayWithFriends");
                    break;
                case 2:  // Check for daily challenge
                    minutesUntilNotification = GetMinutesToTimeOfDay(18, 30, 1);
                    message = I2.Loc.ScriptLocalization.Get("Notification.Message.PlayDailyChallenge");
                    break;
                }
            } else {
                int type = UnityEngine.Random.Range(1, 3);
                switch (type) {
                case 1:  // Invite friends
                    minutesUntilNotification = GetMinutesToTimeOfDay(18, 30, 1);
                    message = I2.Loc.ScriptLocalization.Get("Notification.Message.FriendsInvite");
                    break;
                case 2:  // Play offline mode
                    minutesUntilNotification = GetMinutesToTimeOfDay(18, 30, 1);
                    message = I2.Loc.ScriptLocalization.Get("Notification.Message.PlayTowerMatch");
                    break;
                }
            }
        }

        // The delay in minutes becomes seconds by adding it to now and subtracting now again, e.g.
        // 90 minutes gives roughly 5400 seconds after truncation.
        DateTime notificationDate = DateTime.Now.AddMinutes(minutesUntilNotification);
        TimeSpan differenceTimeSpan = notificationDate.Subtract(DateTime.Now);
        int differenceInSeconds = (int)differenceTimeSpan.TotalSeconds;

        SA_Singleton<AndroidNotificationManager>.instance.ScheduleLocalNotification(title, message, differenceInSeconds);
    }

    /// <summary>
    /// Returns minutes from now until hours:minutes local time. A target still more than 20 minutes
    /// ahead today gets day - 1 extra days, so day 1 means today. A target that has passed or is
    /// close gets day extra days.
    /// </summary>
    private int GetMinutesToTimeOfDay(int hours, int minutes, int day = 1)
    {
        TimeSpan notificationTimeOfDay = new TimeSpan(hours, minutes, 0);
        TimeSpan currentTimeOfDay = DateTime.Now.TimeOfDay;
        TimeSpan difference = notificationTimeOfDay - currentTimeOfDay;

        int minutesToTimeOfDay;

        // A target later today (or now) is taken today unless it is within 20 minutes of now.
        if (notificationTimeOfDay.TotalMinutes >= currentTimeOfDay.TotalMinutes) {
            // The outer test already puts the target at or after now, so only the upper bound
            // decides. At 18:15 for 18:30, 15 is under 20, so the result is 15 + 1440 = 1455
            // minutes.
            if (notificationTimeOfDay.TotalMinutes > currentTimeOfDay.TotalMinutes - 20 && notificationTimeOfDay.TotalMinutes < currentTimeOfDay.TotalMinutes + 20) {
                // We know there is a little time left between the daily challenge and notification and don't want an overlap
                minutesToTimeOfDay = (int)difference.TotalMinutes + day * 24 * 60;
            } else {
                // At 12:00 for 18:30 with day 1: 390 + 0 = 390 minutes.
                minutesToTimeOfDay = (int)difference.TotalMinutes + (day - 1) * 24 * 60;
            }
        } else {
            // Target time already passed: e.g. at 20:00 for 18:30, difference is -90 and day 1
            // adds 1440, giving 1350 minutes.
            minutesToTimeOfDay = (int)difference.TotalMinutes + day * 24 * 60;
        }

        return minutesToTimeOfDay;
    }

    private int GetMinutesToNextDailyChallenge()
    {
        // The midnight computed below is midnight of the time TimeController reports, not of the
        // device clock.
        DateTime now = TimeController.Instance.CurrentServerPSTTime;
        DateTime nextDailyChallengeDate = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
        nextDailyChallengeDate = nextDailyChallengeDate.Add(new TimeSpan(1, 0, 0, 0));
        TimeSpan difference = nextDailyChallengeDate.Subtract(now);

        // Two extra minutes land the reminder just after that midnight; at 22:30 the next midnight
        // is 90 minutes away, giving 92.
        int minutesUntilDailyChallenge = (int)difference.TotalMinutes + 2;

        return minutesUntilDailyChallenge;
    }

}
