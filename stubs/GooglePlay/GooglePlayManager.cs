// Stand-in for Stan's GooglePlayManager: device account, players, leaderboards and achievements, answered from the files in the data folder.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePlayManager : GooglePlayService<GooglePlayManager>
{
	public static Action<GooglePlayResult> ActionFriendsListLoaded = delegate { };
	public static Action<GooglePlayResult> ActionScoreRequestReceived = delegate { };
	public static Action<List<string>> ActionAvailableDeviceAccountsLoaded = delegate { };
	public static Action<string> ActionAppInstalled = delegate { };

	private Dictionary<string, GPLeaderBoard> leaderBoards = new Dictionary<string, GPLeaderBoard>();
	private Dictionary<string, GooglePlayerTemplate> players = new Dictionary<string, GooglePlayerTemplate>();
	private List<string> _friendsList = new List<string>();

	public GooglePlayerTemplate player { get; internal set; }

	public List<string> friendsList { get { return _friendsList; } }

	/// <summary>
	/// Google Play lists the Google accounts on the device. This stub gives at most one, the
	/// configured player id, and reports a disconnect when there is none.
	/// </summary>
	public void RetrieveDeviceGoogleAccounts()
	{
		Later(() =>
		{
			List<string> accounts = new List<string>();
			if (!string.IsNullOrEmpty(GooglePlayServer.PlayerId))
				accounts.Add(GooglePlayServer.PlayerId);
			GooglePlayStore.Log("device accounts: " + (accounts.Count == 0 ? "none" : string.Join(", ", accounts)));
			ActionAvailableDeviceAccountsLoaded(accounts);
			// No account on the device: no one can sign in, so the connection reports that.
			if (accounts.Count == 0)
				GooglePlayConnection.ActionPlayerDisconnected();
		});
	}

	/// <summary>
	/// Every player file in the data folder other than the signed-in player's counts as a friend.
	/// Google Play returns only the player's own connections.
	/// </summary>
	public void loadConnectedPlayers()
	{
		Later(() =>
		{
			if (!GooglePlayStore.SignedIn)
			{
				ActionFriendsListLoaded(new GooglePlayResult(GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED, "not signed in"));
				return;
			}
			LoadFriends();
			GooglePlayStore.Log("friends of " + GooglePlayStore.Me + ": " + (_friendsList.Count == 0 ? "none" : string.Join(", ", _friendsList)));
			ActionFriendsListLoaded(new GooglePlayResult(GP_GamesStatusCodes.STATUS_OK));
		});
	}

	private void LoadFriends()
	{
		_friendsList = new List<string>();
		foreach (PlayerRecord record in GooglePlayStore.Players())
		{
			players[record.id] = new GooglePlayerTemplate(record.id, record.name);
			if (record.id != GooglePlayStore.Me)
				_friendsList.Add(record.id);
		}
	}

	public GooglePlayerTemplate GetPlayerById(string playerId)
	{
		if (playerId == null)
			return null;
		GooglePlayerTemplate template;
		if (players.TryGetValue(playerId, out template))
			return template;
		PlayerRecord record = GooglePlayStore.Player(playerId);
		if (record == null)
			return null;
		template = new GooglePlayerTemplate(record.id, record.name);
		players[playerId] = template;
		return template;
	}

	public GPLeaderBoard GetLeaderBoard(string leaderboardId)
	{
		GPLeaderBoard board;
		return leaderboardId != null && leaderBoards.TryGetValue(leaderboardId, out board) ? board : null;
	}

	public void LoadTopScores(string leaderboardId, GPBoardTimeSpan span, GPCollectionType collection, int maxResults)
	{
		Later(() =>
		{
			if (!GooglePlayStore.SignedIn)
			{
				ActionScoreRequestReceived(new GooglePlayResult(GP_GamesStatusCodes.STATUS_CLIENT_RECONNECT_REQUIRED, "not signed in"));
				return;
			}
			LoadFriends();
			List<ScoreRecord> records = GooglePlayStore.ReadAll<ScoreRecord>(GooglePlayStore.Dir("leaderboards", leaderboardId));
			foreach (ScoreRecord record in records)
				if (!players.ContainsKey(record.playerId))
					players[record.playerId] = new GooglePlayerTemplate(record.playerId, record.name ?? record.playerId);
			GPLeaderBoard board = new GPLeaderBoard(leaderboardId, records, new List<string>(_friendsList), GooglePlayStore.Me, maxResults);
			leaderBoards[leaderboardId] = board;
			GPScore mine = board.GetCurrentPlayerScore(span, collection);
			GooglePlayStore.Log("top scores of " + leaderboardId + " (" + span + ", " + collection + "): " + board.GetScoresList(span, collection).Count + " of max " + maxResults + (mine == null ? ", none of " + GooglePlayStore.Me : ", " + GooglePlayStore.Me + " rank " + mine.rank));
			ActionScoreRequestReceived(new GooglePlayResult(GP_GamesStatusCodes.STATUS_OK));
		});
	}

	public void SubmitScoreById(string leaderboardId, long score)
	{
		if (!GooglePlayStore.SignedIn)
		{
			GooglePlayStore.Log("score " + score + " for " + leaderboardId + " not sent: not signed in");
			return;
		}
		string path = GooglePlayStore.File(GooglePlayStore.Dir("leaderboards", leaderboardId), GooglePlayStore.Me);
		ScoreRecord record = GooglePlayStore.Read<ScoreRecord>(path) ?? new ScoreRecord { playerId = GooglePlayStore.Me };
		record.name = GooglePlayStore.MyName;
		record.scores.Add(new ScoreEntry { score = score, time = GooglePlayStore.Now });
		// Keeps what the time spans can still ask for: this week's scores and the best of all time.
		ScoreEntry best = GPLeaderBoard.Best(record, GPBoardTimeSpan.ALL_TIME);
		long weekStart = GPLeaderBoard.SpanStart(GPBoardTimeSpan.WEEK);
		record.scores.RemoveAll(e => e != best && e.time < weekStart);
		GooglePlayStore.Write(path, record);
		GooglePlayStore.Log(GooglePlayStore.Me + " submitted score " + score + " to " + leaderboardId + " (best " + best.score + ")");
	}

	public void UnlockAchievementById(string achievementId)
	{
		if (!GooglePlayStore.SignedIn)
		{
			GooglePlayStore.Log("achievement " + achievementId + " not unlocked: not signed in");
			return;
		}
		string path = GooglePlayStore.File(GooglePlayStore.Dir("achievements"), GooglePlayStore.Me);
		List<string> unlocked = GooglePlayStore.Read<List<string>>(path) ?? new List<string>();
		if (unlocked.Contains(achievementId))
		{
			GooglePlayStore.Log(GooglePlayStore.Me + " already has achievement " + achievementId);
			return;
		}
		unlocked.Add(achievementId);
		GooglePlayStore.Write(path, unlocked);
		GooglePlayStore.Log(GooglePlayStore.Me + " unlocked achievement " + achievementId);
	}
}
