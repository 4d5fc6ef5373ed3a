// Stand-in for Stan's GooglePlayConnection: signs in the host's player (GooglePlayServer.PlayerId) when there is internet, and registers them in the data folder.
using System;
using UnityEngine;

public class GooglePlayConnection : GooglePlayService<GooglePlayConnection>
{
	private static GPConnectionState _state = GPConnectionState.STATE_DISCONNECTED;

	public static Action ActionPlayerConnected = delegate { };
	public static Action ActionPlayerDisconnected = delegate { };
	public static Action<GPConnectionState> ActionConnectionStateChanged = delegate { };
	public static Action<GooglePlayConnectionResult> ActionConnectionResultReceived = delegate { };

	public static GPConnectionState state { get { return _state; } }

	public void connect()
	{
		if (_state == GPConnectionState.STATE_CONNECTED || _state == GPConnectionState.STATE_CONNECTING)
			return;
		SetState(GPConnectionState.STATE_CONNECTING);
		Later(FinishConnect);
	}

	public void connectSimple()
	{
		connect();
	}

	public void disconnect()
	{
		if (_state == GPConnectionState.STATE_DISCONNECTED)
			return;
		GooglePlayStore.Log("signed out " + GooglePlayServer.PlayerId);
		SetState(GPConnectionState.STATE_DISCONNECTED);
	}

	private void FinishConnect()
	{
		if (_state != GPConnectionState.STATE_CONNECTING)
			return;
		string id = GooglePlayServer.PlayerId;
		// Sign-in here succeeds for any non-empty player id whenever the host is not marked
		// offline. No Google account or consent is checked, unlike Google Play services.
		if (string.IsNullOrEmpty(id) || Application.internetReachability == NetworkReachability.NotReachable)
		{
			GooglePlayStore.Log("sign-in failed: " + (string.IsNullOrEmpty(id) ? "no account on the device" : "no internet"));
			ActionConnectionResultReceived(new GooglePlayConnectionResult(false));
			SetState(GPConnectionState.STATE_DISCONNECTED);
			return;
		}
		GooglePlayStore.Write(GooglePlayStore.File(GooglePlayStore.Dir("players"), id), new PlayerRecord { id = id, name = GooglePlayStore.MyName });
		GooglePlayManager.instance.player = new GooglePlayerTemplate(id, GooglePlayStore.MyName);
		GooglePlayStore.Log("signed in " + id + " (" + GooglePlayStore.MyName + ")");
		ActionConnectionResultReceived(new GooglePlayConnectionResult(true));
		SetState(GPConnectionState.STATE_CONNECTED);
	}

	private static void SetState(GPConnectionState newState)
	{
		_state = newState;
		ActionConnectionStateChanged(newState);
		if (newState == GPConnectionState.STATE_CONNECTED)
			ActionPlayerConnected();
		if (newState == GPConnectionState.STATE_DISCONNECTED)
			ActionPlayerDisconnected();
	}
}
