// Stand-in settings for the Google Play Games server (Stan's Android Native): who signs in, where the shared server files live, the invite link the app was opened with.
public static class GooglePlayServer
{
	public static string PlayerId;
	public static string PlayerName;
	public static string DataFolder;
	public static string InviteLink;
}
