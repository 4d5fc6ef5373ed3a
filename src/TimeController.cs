using UnityEngine;
using System;

/// <summary>
/// The clock for the daily challenge, the challenge lock and the weekday leaderboards: the current
/// time in PST, taken from the device's UTC clock. Listeners hear OnServerTimeAvailable once the
/// time is known, and again whenever the player signs in, since the yesterday's leaderboard can
/// only be loaded when connected.
/// </summary>
public class TimeController : MonoBehaviour
{
	public static TimeController Instance;

	public delegate void ServerTimeAvailableAction(bool serverTimeIsAvailable);
	public static event ServerTimeAvailableAction OnServerTimeAvailable;

	private bool serverTimeIsAvailable;

	public DateTime CurrentServerPSTTime
	{
		get
		{
			return Helpers.ConvertDateTimeFromUTCToPST(DateTime.UtcNow);
		}
	}

	public bool ServerTimeIsAvailable
	{
		get
		{
			return serverTimeIsAvailable;
		}
	}

	void Awake()
	{
		Instance = this;
	}

	void OnEnable()
	{
		GooglePlayConnection.ActionPlayerConnected += HandleActionPlayerConnected;
	}

	void OnDisable()
	{
		GooglePlayConnection.ActionPlayerConnected -= HandleActionPlayerConnected;
	}

	// Start runs after every scene object's OnEnable, so the listeners are subscribed by then.
	void Start()
	{
		serverTimeIsAvailable = true;
		if (OnServerTimeAvailable != null)
			OnServerTimeAvailable(true);
	}

	void HandleActionPlayerConnected()
	{
		if (!serverTimeIsAvailable)
			return;

		if (OnServerTimeAvailable != null)
			OnServerTimeAvailable(true);
	}
}
