/*
 * Picks one of seven daily Google Play leaderboards by weekday. Once server time is known, it
 * loads the top two friends' weekly scores from yesterday's board and keeps the rank one score.
 * The score listener is added when the request is made and removed on the first response, after
 * which GameState is told to update. Awake sets Instance, which is used as a singleton.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardController : MonoBehaviour
{
	public static LeaderboardController Instance = null;

	/// <summary>
	/// Values match System.DayOfWeek numbering, so a DayOfWeek casts straight to a key.
	/// </summary>
	public enum LeaderboardDay
	{
		Sunday = 0,
		Monday = 1,
		Tuesday = 2,
		Wednesday = 3,
		Thursday = 4,
		Friday = 5,
		Saturday = 6
	}

	public enum LeaderboardTimeSpan
	{
		Today,
		Yesterday
	}

	public string NativeLeaderboardId = "YOUR_NATIVE_LEADERBOARD_ID";
	public string MayaLeaderboardId = "YOUR_MAYA_LEADERBOARD_ID";
	private Dictionary<LeaderboardDay, string> DailyLeaderboards = new Dictionary<LeaderboardDay, string>();

	private GPScore firstRankYesterdayScore;

	private LeaderboardTimeSpan leaderboardTimeSpan;
	public LeaderboardTimeSpan CurrentLeaderboardTimeSpan
	{
		get
		{
			return this.leaderboardTimeSpan;
		}

		set
		{
			if(this.leaderboardTimeSpan == value)
			{
				return;
			}

			this.leaderboardTimeSpan = value;
		}
	}

	/// <summary>
	/// Negative values fall back to Sunday; values above 6 have no key, and the dictionary indexer
	/// throws KeyNotFoundException.
	/// </summary>
	public string GetLeaderboardIdByDay(DayOfWeek dayOfWeek)
	{
		if((int)dayOfWeek < 0)
		{
			dayOfWeek = DayOfWeek.Sunday;

		}

		DebugController.Log(" ### dayOfWeek: " + dayOfWeek);

		return DailyLeaderboards[(LeaderboardDay)dayOfWeek];
	}

	public GPScore GetFirstRankYesterdayScore()
	{
		return this.firstRankYesterdayScore;
	}

	void OnEnable()
	{
		TimeController.OnServerTimeAvailable += this.LoadLeaderboardYesterdayTopScore;
	}

	void OnDisable()
	{
		// Deregister Listeners
		GooglePlayManager.ActionScoreRequestReceived -= this.ActionScoreRequestReceived;
		TimeController.OnServerTimeAvailable -= this.LoadLeaderboardYesterdayTopScore;
	}

	private void Awake()
	{
		Instance = this;
		DailyLeaderboards.Add(LeaderboardDay.Sunday, "YOUR_SUNDAY_LEADERBOARD_ID");
		DailyLeaderboards.Add(LeaderboardDay.Monday, "YOUR_MONDAY_LEADERBOARD_ID");
		DailyLeaderboards.Add(LeaderboardDay.Tuesday, "YOUR_TUESDAY_LEADERBOARD_ID");
		DailyLeaderboards.Add(LeaderboardDay.Wednesday, "YOUR_WEDNESDAY_LEADERBOARD_ID");
		DailyLeaderboards.Add(LeaderboardDay.Thursday, "YOUR_THURSDAY_LEADERBOARD_ID");
		DailyLeaderboards.Add(LeaderboardDay.Friday, "YOUR_FRIDAY_LEADERBOARD_ID");
		DailyLeaderboards.Add(LeaderboardDay.Saturday, "YOUR_SATURDAY_LEADERBOARD_ID");

	}

	void LoadLeaderboardYesterdayTopScore( bool serverTimeIsAvailable )
	{
		if (serverTimeIsAvailable == false)
		{
			return;
		}

		// Register the Listener
		GooglePlayManager.ActionScoreRequestReceived += this.ActionScoreRequestReceived;

		// Load the scores
		DateTime currentTime = TimeController.Instance.CurrentServerPSTTime;
		// (day + 6) % 7 gives the previous weekday: Sunday 0 becomes 6, Saturday, and Wednesday 3
		// becomes 2, Tuesday.
		string currentLeaderboardId = Instance.GetLeaderboardIdByDay((DayOfWeek)(((int)currentTime.DayOfWeek + 6) % 7));

		// Asks for two friends' scores in the weekly span; the reply arrives through
		// ActionScoreRequestReceived.
		GooglePlayManager.instance.LoadTopScores(currentLeaderboardId, GPBoardTimeSpan.WEEK, GPCollectionType.FRIENDS, 2);
	}

	/// <summary>
	/// The result argument is not read. The board is looked up by the id of yesterday's board,
	/// recomputed from the current server time.
	/// </summary>
	private void ActionScoreRequestReceived(GooglePlayResult result)
	{
		DebugController.Log("### ActionScoreRequestReceived in LeaderboardController");

		// Deregister Listeners
		GooglePlayManager.ActionScoreRequestReceived -= this.ActionScoreRequestReceived;

		DateTime currentTime = TimeController.Instance.CurrentServerPSTTime;
		string currentLeaderboardId = GetLeaderboardIdByDay((DayOfWeek)(((int)currentTime.DayOfWeek + 6) % 7));

		// Get leaderboard and scores
		GPLeaderBoard board = GooglePlayManager.instance.GetLeaderBoard(currentLeaderboardId);
		if (board == null)
		{
			return;
		}

		// The rank one score is stored only when a rank two score exists, so with fewer than two
		// friends on the board the previous value, null at start, is kept.
		GPScore remoteScore = board.GetScore(2, GPBoardTimeSpan.WEEK, GPCollectionType.FRIENDS);
		if (remoteScore != null)
		{
			this.firstRankYesterdayScore = board.GetScore(1, GPBoardTimeSpan.WEEK, GPCollectionType.FRIENDS);
		}

		GameState.Instance.UpdateGameState();
	}
}
