// Stand-in for the Flurry analytics SDK (namespace Analytics): each call prints the event it would send.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Analytics
{
	public class Flurry
	{
		private static Flurry instance;

		public static Flurry Instance
		{
			get
			{
				if (instance == null)
					instance = new Flurry();
				return instance;
			}
		}

		/// <summary>
		/// The iOS key is ignored and only the Android key is printed. No session is opened with
		/// Flurry, unlike the SDK.
		/// </summary>
		public void StartSession(string iOSApiKey, string androidApiKey)
		{
			Console.WriteLine("[Flurry] StartSession " + androidApiKey);
		}

		public void LogEvent(string eventName)
		{
			Console.WriteLine("[Flurry] LogEvent " + eventName);
		}

		public void LogEvent(string eventName, Dictionary<string, string> parameters)
		{
			string text = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
			Console.WriteLine("[Flurry] LogEvent " + eventName + " {" + text + "}");
		}

		public void BeginLogEvent(string eventName)
		{
			Console.WriteLine("[Flurry] BeginLogEvent " + eventName);
		}

		public void EndLogEvent(string eventName)
		{
			Console.WriteLine("[Flurry] EndLogEvent " + eventName);
		}
	}

	public static class FlurryAndroid
	{
		public static void SetLogEnabled(bool enabled)
		{
			Console.WriteLine("[Flurry] SetLogEnabled " + enabled);
		}

		public static void SetVersionName(string versionName)
		{
			Console.WriteLine("[Flurry] SetVersionName " + versionName);
		}
	}
}
