/*
 * Sends screen views and events to Flurry, GameAnalytics and Google Analytics, and skips every
 * send while running in the Unity editor. Awake sets the static Instance and starts the Flurry
 * session, Google Analytics tracking, an Adjust event and Facebook init. Other code reaches the
 * logger through that Instance.
 */
using System.Collections.Generic;
using Analytics;
using com.adjust.sdk;
using GameAnalyticsSDK;
using UnityEngine;

public class AnalyticsController : MonoBehaviour
{
	public static AnalyticsController Instance;

	[Header("Flurry Settings")]
	[SerializeField]
	private string _iosApiKey = string.Empty;

	[SerializeField]
	private string _androidApiKey = string.Empty;

	public void LogScreen(string screen)
	{
		if (!Application.isEditor)
		{
			Flurry.Instance.LogEvent(screen);
			GameAnalytics.NewDesignEvent(screen);
			AndroidGoogleAnalytics.instance.SendView(screen);
		}
	}

	public void LogEvent(string eventID)
	{
		if (!Application.isEditor)
		{
			Flurry.Instance.LogEvent(eventID);
			GameAnalytics.NewDesignEvent(eventID);
		}
	}

	/// <summary>
	/// Flurry gets a two-entry dictionary holding the extra pair and the current level.
	/// GameAnalytics gets the same values joined by colons, e.g. "Win:Stage:3:UserLevel:7" for
	/// CurrentLevel 7.
	/// </summary>
	public void LogEvent(string eventID, string extraDataKey, string extraDataValue, bool logWithGameAnalytics = true)
	{
		if (!Application.isEditor)
		{
			Flurry.Instance.LogEvent(eventID, new Dictionary<string, string>
			{
				{ extraDataKey, extraDataValue },
				{ "UserLevel", GameState.Instance.CurrentLevel.ToString() }
			});
			if (logWithGameAnalytics)
			{
				GameAnalytics.NewDesignEvent(eventID + ":" + extraDataKey + ":" + extraDataValue + ":UserLevel:" + GameState.Instance.CurrentLevel);
			}
		}
	}

	/// <summary>
	/// Opens a Flurry timed event, which LogEndTimedEvent closes when called with the same ID.
	/// </summary>
	public void LogTimedEvent(string eventID)
	{
		if (!Application.isEditor)
		{
			Flurry.Instance.BeginLogEvent(eventID);
		}
	}

	public void LogEndTimedEvent(string eventID)
	{
		if (!Application.isEditor)
		{
			Flurry.Instance.EndLogEvent(eventID);
		}
	}

	private void Awake()
	{
		Instance = this;
		FlurryAndroid.SetLogEnabled(false);
		FlurryAndroid.SetVersionName(Helpers.GetVersionName());
		Flurry.Instance.StartSession(_iosApiKey, _androidApiKey);
		AndroidGoogleAnalytics.instance.SetTrackerID("UA-00000000-0");
		AndroidGoogleAnalytics.instance.StartTracking();
		AdjustEvent adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN");
		com.adjust.sdk.Adjust.trackEvent(adjustEvent);
		int userBuild = 2;
		// userBuild 2 gives index 1, so the version name goes into the second Build entry.
		GameAnalytics.SettingsGA.Build[userBuild - 1] = Helpers.GetVersionName();
		SPFacebook.instance.OnInitCompleteAction += OnInit;
		SPFacebook.instance.Init();
	}

	/// <summary>
	/// Runs when Facebook init completes, through the handler added in Awake.
	/// </summary>
	private void OnInit()
	{
		SPFacebookAnalytics.ActivateApp();
	}
}
