// Stand-in for Stan's AndroidMessage popup: prints its title and text; there is no screen to show it on.
using UnityEngine;

public class AndroidMessage
{
	public static AndroidMessage Create(string title, string message)
	{
		Debug.Log("[Android] message: " + title + ": " + message);
		return new AndroidMessage();
	}
}
