// Stand-in for the project's additions to Stan's AN_GMSRTMProxy: the app-invite share prints its link; isAppInstalled hands over the invite link the host was started with (GooglePlayServer.InviteLink).
using UnityEngine;

public class AN_GMSRTMProxy
{
	private static bool linkHandedOver;

	public static void shareApplicationGoogleInvite(string title, string description, string data)
	{
		GooglePlayStore.Log("share invite \"" + title + "\" \"" + description + "\": http://invite.example?data=" + data);
	}

	public static void isAppInstalled()
	{
		// The app is opened from a link once per run.
		if (string.IsNullOrEmpty(GooglePlayServer.InviteLink) || linkHandedOver)
			return;
		linkHandedOver = true;
		string link = GooglePlayServer.InviteLink;
		GooglePlayStore.Log("opened from invite link " + link);
		GooglePlayManager.instance.Later(() => GooglePlayManager.ActionAppInstalled(link));
	}
}
