/*
 * Holds the player's progress and turns it into UTF-8 JSON text and back through JSONObject. Every
 * path starts from Reset: the constructor and DeserializeJSON both call it first, so the lists and
 * dictionaries are never null and fields missing from stored data keep their defaults. ParseJSON
 * only adds to the collections, so it relies on that reset to avoid duplicate entries. The
 * UpdateWinLossProgress overloads feed both the per-opponent history and MatchResults, and GetJSON
 * writes both back out. IsMatchResultSeen and the notification code read MatchResults to tell
 * which matches are already recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The player's progress, kept in GameState.CurrentSaveGame and stored as one cloud snapshot in
/// JSON. Longs and DateTimes are written as strings so no precision is lost. IsLoaded is a runtime
/// flag and is not stored.
/// </summary>
public class SaveGame
{
	/// <summary>
	/// Stored as its int value under "currentTeam" and cast back on load.
	/// </summary>
	public GameState.Team CurrentTeam;
	public int CurrentLevel;
	public int CurrentPointsInThisRound;
	public bool IsTribeChoosen;
	public bool IsTutorialPlayed;
	public bool PlayedFirstGameMode;
	public int HighlightButtonIndex;
	public bool ChallengeDone;
	/// <summary>
	/// Stored as its Ticks in a string; the default DateTime.MinValue is 0 ticks.
	/// </summary>
	public DateTime TimeNextChallengeAppears;
	public bool HighscoreNotificationWasShown;
	public DateTime TimeForLastHighscoreNotification;
	/// <summary>
	/// Match ids, each stored as an object with one "matchId" field.
	/// </summary>
	public List<string> ChallengeResultNotifications;
	public List<MatchResult> MatchResults;
	/// <summary>
	/// Keyed by the opponent's PlayerId; First is the local player's wins, Second the opponent's.
	/// </summary>
	public Dictionary<string, Tuple<int, int>> WinLoseBattleAgainstPlayerIdHistory;
	/// <summary>
	/// Same layout as the battle history: First is the local player's wins, Second the opponent's.
	/// </summary>
	public Dictionary<string, Tuple<int, int>> WinLoseChallengeAgainstPlayerIdHistory;

	/// <summary>
	/// Set only by the constructor and DeserializeJSON. GetJSON never writes it, so a restored save
	/// counts as loaded because DeserializeJSON sets it, not because of any stored value.
	/// </summary>
	private bool isLoaded;

	/// <summary>
	/// init is true for a new player's save, false for the placeholder and for a save that is
	/// read with DeserializeJSON next.
	/// </summary>
	public SaveGame(bool init)
	{
		// Reset runs before isLoaded and the team are set, so the random team below is not cleared
		// again.
		Reset();
		isLoaded = init;
		if (init)
		{
			// A new save gets a tribe at once, as a loaded one without a team does in
			// GoogleSavedGames.LoadValues, so the first UpdateGameState can save it.
			CurrentTeam = (GameState.Team)new System.Random().Next(1, 3);
		}
	}

	public bool IsLoaded
	{
		get
		{
			return isLoaded;
		}
	}

	// TBM Version
	public void UpdateWinLossProgress(GameState.GameType currentGameType, GameState.WinLose myResult, MultiplayerInitPackage otherPlayer, string matchId, long timestamp, MultiplayerTBMFinalPackage multiplayerTBMFinalPackage, bool init)
	{
		// An invite (init true) still adds a MatchResult here, because UpdateWinLossHistory
		// returns true for it. A game type that is neither Battle nor Challenge records nothing at
		// all.
		if (!UpdateWinLossHistory(currentGameType, myResult, otherPlayer, matchId, init))
			return;

		// The package may be null. GetJSON then omits it, and after a reload ParseJSON rebuilds
		// this entry as a plain MatchResult.
		MatchResults.Add(new MatchTBMResult(currentGameType, otherPlayer, matchId, myResult, timestamp, multiplayerTBMFinalPackage));
	}

	public void UpdateWinLossProgress(GameState.GameType currentGameType, GameState.WinLose myResult, MultiplayerInitPackage otherPlayer, string matchId, long timestamp, bool init)
	{
		if (!UpdateWinLossHistory(currentGameType, myResult, otherPlayer, matchId, init))
			return;

		MatchResults.Add(new MatchResult(currentGameType, otherPlayer, matchId, myResult, timestamp));
	}

	/// <summary>
	/// True once MatchResults holds this match, whether or not its result was opened.
	/// </summary>
	public bool IsMatchResultSeen(string matchId)
	{
		// Linear scan with exact string comparison of the ids; an empty list gives false.
		foreach (MatchResult matchResult in MatchResults)
		{
			if (matchResult.MatchId == matchId)
				return true;
		}
		return false;
	}

	public JSONObject GetJSON()
	{
		JSONObject data = new JSONObject();
		data.AddField("currentTeam", (int)CurrentTeam);
		data.AddField("currentLevel", CurrentLevel);
		data.AddField("currentPointsInThisRound", CurrentPointsInThisRound);
		data.AddField("isTribeChoosen", IsTribeChoosen);
		data.AddField("isTutorialPlayed", IsTutorialPlayed);
		data.AddField("playedFirstGameMode", PlayedFirstGameMode);
		data.AddField("highlightButtonIndex", HighlightButtonIndex);
		data.AddField("challengeDone", ChallengeDone);
		// A string of the tick count keeps the full 64-bit value, e.g. "636000000000000000", which
		// a JSON number might not hold exactly.
		data.AddField("timeNextChallengeAppears", TimeNextChallengeAppears.Ticks.ToString(CultureInfo.InvariantCulture));
		data.AddField("highscoreNotificationWasShown", HighscoreNotificationWasShown);
		data.AddField("timeForLastHighscoreNotification", TimeForLastHighscoreNotification.Ticks.ToString(CultureInfo.InvariantCulture));

		JSONObject notificationArray = new JSONObject(JSONObject.Type.ARRAY);
		foreach (string matchId in ChallengeResultNotifications)
		{
			JSONObject notificationData = new JSONObject();
			notificationData.AddField("matchId", matchId);
			notificationArray.Add(notificationData);
		}
		data.AddField("challengeResultNotifications", notificationArray);

		JSONObject matchResultArray = new JSONObject(JSONObject.Type.ARRAY);
		foreach (MatchResult matchResult in MatchResults)
		{
			JSONObject matchData = new JSONObject();
			matchData.AddField("matchType", (int)matchResult.MatchType);
			matchData.AddField("matchId", matchResult.MatchId);
			matchData.AddField("result", (int)matchResult.Result);
			matchData.AddField("timestamp", matchResult.Timestamp.ToString(CultureInfo.InvariantCulture));
			matchData.AddField("isResultSeen", matchResult.IsResultSeen);
			// OtherPlayer must be non-null for every result; ParseJSON ensures this by always
			// creating one.
			matchData.AddField("otherPlayer", matchResult.OtherPlayer.GetJSON());
			if (matchResult is MatchTBMResult && ((MatchTBMResult)matchResult).TBMFinalPackage != null)
			{
				matchData.AddField("tbmFinalPackage", ((MatchTBMResult)matchResult).TBMFinalPackage.GetJSON());
			}
			matchResultArray.Add(matchData);
		}
		data.AddField("matchResults", matchResultArray);

		data.AddField("winLoseBattleAgainstPlayerIdHistory", GetHistoryJSON(WinLoseBattleAgainstPlayerIdHistory));
		data.AddField("winLoseChallengeAgainstPlayerIdHistory", GetHistoryJSON(WinLoseChallengeAgainstPlayerIdHistory));
		return data;
	}

	/// <summary>
	/// Fields missing from the JSON keep the defaults of Reset; a missing team stays None.
	/// </summary>
	public void ParseJSON(JSONObject jsonData)
	{
		// ParseJSON adds to the lists and overwrites history keys without clearing them first, so
		// it needs a freshly reset save, as DeserializeJSON provides.
		int currentTeamTmp = 0;
		jsonData.GetField(ref currentTeamTmp, "currentTeam");
		CurrentTeam = (GameState.Team)currentTeamTmp;
		jsonData.GetField(ref CurrentLevel, "currentLevel");
		jsonData.GetField(ref CurrentPointsInThisRound, "currentPointsInThisRound");
		IsTribeChoosen = GetBool(jsonData, "isTribeChoosen");
		IsTutorialPlayed = GetBool(jsonData, "isTutorialPlayed");
		PlayedFirstGameMode = GetBool(jsonData, "playedFirstGameMode");
		jsonData.GetField(ref HighlightButtonIndex, "highlightButtonIndex");
		ChallengeDone = GetBool(jsonData, "challengeDone");
		TimeNextChallengeAppears = GetDateTime(jsonData, "timeNextChallengeAppears");
		HighscoreNotificationWasShown = GetBool(jsonData, "highscoreNotificationWasShown");
		TimeForLastHighscoreNotification = GetDateTime(jsonData, "timeForLastHighscoreNotification");

		JSONObject notificationArray = jsonData.GetField("challengeResultNotifications");
		if (notificationArray != null && notificationArray.IsArray)
		{
			foreach (JSONObject notificationData in notificationArray.list)
			{
				string matchId = string.Empty;
				notificationData.GetField(ref matchId, "matchId");
				ChallengeResultNotifications.Add(matchId);
			}
		}

		JSONObject matchResultArray = jsonData.GetField("matchResults");
		if (matchResultArray != null && matchResultArray.IsArray)
		{
			foreach (JSONObject matchData in matchResultArray.list)
			{
				int matchType = 0;
				string matchId = string.Empty;
				int result = 0;
				// With the default "0", a result without a timestamp loads with timestamp 0.
				string timestamp = "0";
				matchData.GetField(ref matchType, "matchType");
				matchData.GetField(ref matchId, "matchId");
				matchData.GetField(ref result, "result");
				matchData.GetField(ref timestamp, "timestamp");

				// A result without stored "otherPlayer" data still gets an empty package, so
				// OtherPlayer is never null after loading.
				MultiplayerInitPackage otherPlayer = new MultiplayerInitPackage();
				JSONObject otherPlayerObj = matchData.GetField("otherPlayer");
				if (otherPlayerObj != null)
				{
					otherPlayer.ParseJSON(otherPlayerObj);
				}

				MatchResult matchResult;
				JSONObject tbmFinalPackageObj = matchData.GetField("tbmFinalPackage");
				// The presence of "tbmFinalPackage" alone decides whether a MatchTBMResult or a
				// plain MatchResult is rebuilt.
				if (tbmFinalPackageObj != null)
				{
					MultiplayerTBMFinalPackage tbmFinalPackage = new MultiplayerTBMFinalPackage();
					tbmFinalPackage.ParseJSON(tbmFinalPackageObj);
					matchResult = new MatchTBMResult((GameState.GameType)matchType, otherPlayer, matchId, (GameState.WinLose)result, long.Parse(timestamp, CultureInfo.InvariantCulture), tbmFinalPackage);
				}
				else
				{
					matchResult = new MatchResult((GameState.GameType)matchType, otherPlayer, matchId, (GameState.WinLose)result, long.Parse(timestamp, CultureInfo.InvariantCulture));
				}
				matchResult.IsResultSeen = GetBool(matchData, "isResultSeen");
				MatchResults.Add(matchResult);
			}
		}

		ParseHistoryJSON(jsonData.GetField("winLoseBattleAgainstPlayerIdHistory"), WinLoseBattleAgainstPlayerIdHistory);
		ParseHistoryJSON(jsonData.GetField("winLoseChallengeAgainstPlayerIdHistory"), WinLoseChallengeAgainstPlayerIdHistory);
	}

	public byte[] SerializeJSON()
	{
		return Encoding.UTF8.GetBytes(GetJSON().ToString());
	}

	/// <summary>
	/// Replaces the contents with the stored ones and marks the save as loaded.
	/// </summary>
	public SaveGame DeserializeJSON(byte[] data)
	{
		Reset();

		JSONObject jsonData = new JSONObject(Encoding.UTF8.GetString(data), -2, false, false);
		ParseJSON(jsonData);
		// Set only after parsing succeeds. If parsing throws, for example on a timestamp that
		// long.Parse rejects, the save stays reset and not loaded.
		isLoaded = true;
		return this;
	}

	public override string ToString()
	{
		// Gives the exact text that SerializeJSON would store.
		return Encoding.UTF8.GetString(SerializeJSON());
	}

	/// <summary>
	/// Counts the result against the opponent; an invite (init) only adds its 0 - 0 entry.
	/// </summary>
	private bool UpdateWinLossHistory(GameState.GameType currentGameType, GameState.WinLose myResult, MultiplayerInitPackage otherPlayer, string matchId, bool init)
	{
		Dictionary<string, Tuple<int, int>> history;
		if (currentGameType == GameState.GameType.Battle)
			history = WinLoseBattleAgainstPlayerIdHistory;
		else if (currentGameType == GameState.GameType.Challenge)
			history = WinLoseChallengeAgainstPlayerIdHistory;
		else
			return false;

		// The first match against an opponent creates a 0 - 0 entry. Later invites leave the
		// existing counts alone.
		if (!history.ContainsKey(otherPlayer.PlayerId))
			history[otherPlayer.PlayerId] = new Tuple<int, int>(0, 0);

		if (init)
			return true;

		// For example, two wins and a loss against one player give First 2 and Second 1. Any other
		// result changes neither count but still returns true, so the match is listed.
		if (myResult == GameState.WinLose.Win)
			history[otherPlayer.PlayerId].First++;
		if (myResult == GameState.WinLose.Loss)
			history[otherPlayer.PlayerId].Second++;
		return true;
	}

	private JSONObject GetHistoryJSON(Dictionary<string, Tuple<int, int>> history)
	{
		// Written as an array of {playerId, first, second} objects rather than as a JSON object
		// keyed by player id.
		JSONObject historyArray = new JSONObject(JSONObject.Type.ARRAY);
		foreach (KeyValuePair<string, Tuple<int, int>> entry in history)
		{
			JSONObject entryData = new JSONObject();
			entryData.AddField("playerId", entry.Key);
			entryData.AddField("first", entry.Value.First);
			entryData.AddField("second", entry.Value.Second);
			historyArray.Add(entryData);
		}
		return historyArray;
	}

	private void ParseHistoryJSON(JSONObject historyArray, Dictionary<string, Tuple<int, int>> history)
	{
		if (historyArray == null || !historyArray.IsArray)
			return;

		foreach (JSONObject entryData in historyArray.list)
		{
			string playerId = string.Empty;
			int first = 0;
			int second = 0;
			entryData.GetField(ref playerId, "playerId");
			entryData.GetField(ref first, "first");
			entryData.GetField(ref second, "second");
			// Plain assignment, so when the same playerId appears twice in stored data the last
			// entry wins.
			history[playerId] = new Tuple<int, int>(first, second);
		}
	}

	private static bool GetBool(JSONObject jsonData, string name)
	{
		JSONObject field = jsonData.GetField(name);
		// A missing field reads as false, matching Reset's defaults.
		return field != null && field.b;
	}

	private static DateTime GetDateTime(JSONObject jsonData, string name)
	{
		string ticks = "0";
		jsonData.GetField(ref ticks, name);
		// A missing field gives 0 ticks, the same as Reset's DateTime.MinValue. Only ticks are
		// stored, so a loaded DateTime always has Kind Unspecified.
		return new DateTime(long.Parse(ticks, CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// New collections are created rather than cleared, so a reference to an old list held
	/// elsewhere keeps its old contents.
	/// </summary>
	private void Reset()
	{
		CurrentTeam = GameState.Team.None;
		CurrentLevel = 0;
		CurrentPointsInThisRound = 0;
		IsTribeChoosen = false;
		IsTutorialPlayed = false;
		PlayedFirstGameMode = false;
		HighlightButtonIndex = 0;
		ChallengeDone = false;
		TimeNextChallengeAppears = DateTime.MinValue;
		HighscoreNotificationWasShown = false;
		TimeForLastHighscoreNotification = DateTime.MinValue;
		ChallengeResultNotifications = new List<string>();
		MatchResults = new List<MatchResult>();
		WinLoseBattleAgainstPlayerIdHistory = new Dictionary<string, Tuple<int, int>>();
		WinLoseChallengeAgainstPlayerIdHistory = new Dictionary<string, Tuple<int, int>>();
	}
}
