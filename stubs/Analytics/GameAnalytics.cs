// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): each call prints the event it would send.
using System;
using System.Collections.Generic;

namespace GameAnalyticsSDK.Setup
{
	public class Settings
	{
		// One build string per platform, as the SDK's settings asset holds them (index 1 = Android).
		public List<string> Build = new List<string> { "0.1", "0.1" };
	}
}

namespace GameAnalyticsSDK
{
	public class GameAnalytics
	{
		private static GameAnalyticsSDK.Setup.Settings settings = new GameAnalyticsSDK.Setup.Settings();

		public static GameAnalyticsSDK.Setup.Settings SettingsGA
		{
			get { return settings; }
		}

		public static void NewDesignEvent(string eventName)
		{
			Console.WriteLine("[GameAnalytics] NewDesignEvent " + eventName);
		}
	}
}
