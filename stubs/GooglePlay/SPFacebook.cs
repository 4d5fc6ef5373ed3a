// Stand-in for Stan's SPFacebook and SPFacebookAnalytics: Init completes at once; each call prints the event it would send.
using System;
using UnityEngine;

public class SPFacebook : SA_Singleton<SPFacebook>
{
	public Action OnInitCompleteAction = delegate { };

	public void Init()
	{
		Debug.Log("[Facebook] init");
		OnInitCompleteAction();
	}
}

public class SPFacebookAnalytics
{
	public static void ActivateApp()
	{
		Debug.Log("[Facebook] activate app");
	}
}
