// Stand-in for Stan's AndroidNotificationManager: scheduled local notifications are records in the data folder (notifications/<player or "device">.json), printed and cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidNotificationManager : GooglePlayService<AndroidNotificationManager>
{
	public Action<int> OnNotificationIdLoaded = delegate { };

	private static string Path
	{
		get { return GooglePlayStore.File(GooglePlayStore.Dir("notifications"), string.IsNullOrEmpty(GooglePlayServer.PlayerId) ? "device" : GooglePlayServer.PlayerId); }
	}

	private static List<NotificationRecord> Load()
	{
		return GooglePlayStore.Read<List<NotificationRecord>>(Path) ?? new List<NotificationRecord>();
	}

	public void LocadAppLaunchNotificationId()
	{
		// The app is never started by tapping a notification here: -1.
		Later(() => OnNotificationIdLoaded(-1));
	}

	/// <summary>
	/// Nothing is ever posted when fireAt passes, unlike a scheduled Android notification; the
	/// record only stays in the file until it is cancelled.
	/// </summary>
	public int ScheduleLocalNotification(string title, string message, int seconds)
	{
		List<NotificationRecord> records = Load();
		int id = 1;
		foreach (NotificationRecord r in records)
			id = Math.Max(id, r.id + 1);
		NotificationRecord record = new NotificationRecord { id = id, title = title, message = message, fireAt = GooglePlayStore.Now + seconds * 1000L };
		records.Add(record);
		GooglePlayStore.Write(Path, records);
		Debug.Log("[Android] notification " + id + " scheduled in " + seconds + " s (" + DateTimeOffset.FromUnixTimeMilliseconds(record.fireAt).LocalDateTime + "): " + title + ": " + message);
		return id;
	}

	public List<LocalNotificationTemplate> LoadPendingNotifications(bool includeAll)
	{
		List<LocalNotificationTemplate> list = new List<LocalNotificationTemplate>();
		foreach (NotificationRecord r in Load())
			if (includeAll || r.fireAt > GooglePlayStore.Now)
				list.Add(new LocalNotificationTemplate(r.id));
		return list;
	}

	public void CancelLocalNotification(int id, bool clearFromPrefs)
	{
		List<NotificationRecord> records = Load();
		if (clearFromPrefs && records.RemoveAll(r => r.id == id) > 0)
			GooglePlayStore.Write(Path, records);
		Debug.Log("[Android] notification " + id + " cancelled");
	}

	public void CancelAllLocalNotifications()
	{
		List<NotificationRecord> records = Load();
		if (records.Count > 0)
			GooglePlayStore.Write(Path, new List<NotificationRecord>());
		Debug.Log("[Android] all notifications cancelled (" + records.Count + ")");
	}

	/// <summary>
	/// Only logs. No notification is ever shown here, whereas the plug-in clears the shown ones
	/// from the status bar.
	/// </summary>
	public void HideAllNotifications()
	{
		Debug.Log("[Android] shown notifications hidden");
	}
}
