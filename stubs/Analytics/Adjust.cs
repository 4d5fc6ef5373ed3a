// Stand-in for the Adjust SDK (com.adjust.sdk): each call prints the event it would send.
using System;

namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		public string eventToken;

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}
	}

	public class Adjust
	{
		public static void trackEvent(AdjustEvent adjustEvent)
		{
			Console.WriteLine("[Adjust] trackEvent " + (adjustEvent == null ? "null" : adjustEvent.eventToken));
		}
	}
}
