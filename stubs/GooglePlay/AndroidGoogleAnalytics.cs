// Stand-in for Stan's AndroidGoogleAnalytics: each call prints the hit it would send.
using UnityEngine;

public class AndroidGoogleAnalytics : SA_Singleton<AndroidGoogleAnalytics>
{
	private string trackerId;

	public void SetTrackerID(string trackingID)
	{
		trackerId = trackingID;
		Debug.Log("[GoogleAnalytics] tracker " + trackingID);
	}

	public void StartTracking()
	{
		Debug.Log("[GoogleAnalytics] start tracking " + trackerId);
	}

	public void SendView(string appScreen)
	{
		Debug.Log("[GoogleAnalytics] view " + appScreen);
	}
}
