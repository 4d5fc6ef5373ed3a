using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The daily challenge (its board, timer, lock and scores) and the daily highscore screen, played
// through the game as the host runs it.
public class ChallengeTests
{
	static DateTime PstNow { get { return Helpers.ConvertDateTimeFromUTCToPST(DateTime.UtcNow); } }

	static string BoardId(DateTime day)
	{
		return "YOUR_" + day.DayOfWeek.ToString().ToUpperInvariant() + "_LEADERBOARD_ID";
	}

	// A new player: sign in, keep the offered tribe, skip the tutorial, close its result: the menu.
	static GameProcess NewPlayerAtMenu(string player, string name, string data)
	{
		var game = new GameProcess("--player", player, "--name", name, "--data", data);
		game.Run("wait 8", "press SetTribe.ActionChooseTeam", "wait 3", "back", "wait 3",
			"press TutorialResultScreenManager.ActionCloseScreen", "wait 3");
		return game;
	}

	// A score on the server, as another player's device submitted it; a friend is a player of this data folder.
	static void SeedScore(string data, string board, string player, string name, long score, DateTime utc, bool friend = true)
	{
		Directory.CreateDirectory(Path.Combine(data, "players"));
		if (friend)
			File.WriteAllText(Path.Combine(data, "players", player + ".json"), "{\"id\":\"" + player + "\",\"name\":\"" + name + "\"}");
		string folder = Path.Combine(data, "leaderboards", board);
		Directory.CreateDirectory(folder);
		long time = new DateTimeOffset(utc).ToUnixTimeMilliseconds();
		File.WriteAllText(Path.Combine(folder, player + ".json"),
			"{\"playerId\":\"" + player + "\",\"name\":\"" + name + "\",\"scores\":[{\"score\":" + score + ",\"time\":" + time + "}]}");
	}

	static int Timer(string show)
	{
		return int.Parse(Regex.Match(show, "ChallengeTimerText: \"(\\d+) s\"").Groups[1].Value);
	}

	[Fact]
	public void DailyChallengeCountsUpEndsAtSixScoresAndLocksTheButton()
	{
		string data = GameProcess.NewDataFolder();
		var game = NewPlayerAtMenu("p1", "Alice", data);
		Assert.DoesNotContain("ChallengeButton/notAvailable/timerText", game.Run("show"));

		string board = game.Run("press ChallengeButton.ActionPlayChallenge", "wait 2.5", "show");

		// A miss adds 10 s at once.
		var miss = Regex.Match(board, "side Left weight \\d+ at (\\d+) (\\d+)");
		string afterMiss = game.Run("tap " + miss.Groups[1].Value + " " + miss.Groups[2].Value, "show");
		Assert.Equal(Timer(board) + 10, Timer(afterMiss));
		game.Run("wait 2.5");

		// A light match (5 to 9 at the bottom, then at most 2 below the top) is left to the 5 s
		// choice countdown, which puts it on the left totem; the others go to the trash.
		string output = "";
		for (int round = 0; round < 150; round++)
		{
			string show = game.Run("show");
			if (!show.Contains("screen Challenge,"))
				break;
			var match = Regex.Match(show, "side Left weight (\\d+) match at (\\d+) (\\d+)");
			if (!match.Success)
			{
				output += game.Run("wait 0.5");
				continue;
			}
			var tower = SortBoardGameTests.Tower(show, "Left");
			int weight = int.Parse(match.Groups[1].Value);
			bool place = tower.Count == 0 ? weight >= 5 && weight <= 9 : weight <= tower[^1] && weight >= tower[^1] - 2;
			string tap = "tap " + match.Groups[2].Value + " " + match.Groups[3].Value;
			output += place ? game.Run(tap, "wait 6") : game.Run(tap, "wait 0.5", "press ChallengeBordManager.ActionAddToTrash", "wait 2.5");
		}
		string result = game.Run("wait 3", "show");

		Assert.Contains("resultText: \"Game completed\"", result);
		Assert.Contains("gameTypeText: \"Daily Challenge\"", result);
		Assert.Matches("tower Left:( \\w+\\(\\d+\\)){6}\\r?\\n", result);
		int time = int.Parse(Regex.Match(result, "scoreText: \"(\\d+) s\"").Groups[1].Value);
		var submitted = Regex.Match(output, "p1 submitted score (\\d+) to " + BoardId(PstNow));
		Assert.True(submitted.Success, output);
		long score = long.Parse(submitted.Groups[1].Value);
		Assert.Equal(time, Helpers.GetChallengeTimeOfHighscore(score));
		Assert.Equal(SortBoardGameTests.Tower(result, "Left"), Helpers.GetTotemInformationOfHighscore(score / 100));
		Assert.Matches("p1 submitted score 6 to YOUR_(MAYA|NATIVE)_LEADERBOARD_ID", output);
		Assert.Matches("\"TeamHighscore\\.(Maya|Native)\\.p1\":6", File.ReadAllText(Path.Combine(data, "devices", "p1", "playerprefs.json")));

		// Back on the menu the button is locked and counts down to the next challenge, also after a restart.
		Assert.Matches("ChallengeButton/notAvailable/timerText: \"\\d\\d:\\d\\d:\\d\\d\"", game.Run("press ResultScreenManager.ActionCloseScreen", "wait 2", "show"));
		game.Run("quit");
		var again = new GameProcess("--player", "p1", "--name", "Alice", "--data", data);
		Assert.Contains("ChallengeButton/notAvailable/timerText", again.Run("wait 8", "show"));
	}

	[Fact]
	public void EveryPlayerGetsTheSameBoardThatDay()
	{
		string data = GameProcess.NewDataFolder();
		string first = NewPlayerAtMenu("p1", "Alice", data).Run("press ChallengeButton.ActionPlayChallenge", "wait 2.5", "show");
		string second = NewPlayerAtMenu("p2", "Bob", data).Run("press ChallengeButton.ActionPlayChallenge", "wait 2.5", "show");

		string Animals(string show) => string.Join("\n", Regex.Matches(show, "\\w+_Rig\\(Clone\\) side .*"));
		Assert.NotEmpty(Animals(first));
		Assert.Equal(Animals(first), Animals(second));
	}

	// Tower codes from the bottom: a frozen spider (20), then 15 15 14 11 8; team Maya, level 0.
	const long Tower = 8111415152010L;

	[Fact]
	public void DailyHighscoreShowsTodaysPlayersTabsAndDays()
	{
		string data = GameProcess.NewDataFolder();
		DateTime pst = PstNow;
		SeedScore(data, BoardId(pst), "p2", "Bob Stone", 30 * 100000000000000L + Tower, DateTime.UtcNow);
		SeedScore(data, BoardId(pst.AddDays(-1)), "p2", "Bob Stone", 40 * 100000000000000L + Tower, DateTime.UtcNow);
		SeedScore(data, BoardId(pst), "p9", "Zed", 50 * 100000000000000L + Tower, DateTime.UtcNow, friend: false);
		var game = NewPlayerAtMenu("p1", "Alice", data);

		// Friends (the players in the data folder): Bob's row, the invite row, today's countdown;
		// no tower and no row tower before today's challenge is played.
		string today = game.Run("press GooglePlayMultiplayerManager.ShowDailyHighscore", "wait 8", "show",
			"press DailyHighscoreFiledsHolder.ActionShowTotemOfSelectedItem", "wait 8", "show");
		Assert.Contains("screen MenuDailyHighscore", today);
		Assert.Contains("Rank: \"1.\"", today);
		Assert.Contains("Score: \"30 s\"", today);
		Assert.Contains("PlayerName: \"Bob\"", today);
		Assert.DoesNotContain("Zed", today);
		Assert.Contains("typeText: \"Not enough players\"", today);
		Assert.Matches("dayText: \"Today\\\\nActive: \\d\\d:\\d\\d:\\d\\d\"", today);
		Assert.Contains("tower Right:\n", today.Replace("\r", ""));

		Assert.Contains("PlayerName: \"Zed\"", game.Run("press HighscoreManager.ActionShowGlobalHighscore", "wait 8", "show"));

		// A past day shows its weekday and the leader's tower, the frozen spider at the bottom.
		string yesterday = game.Run("press HighscoreManager.ActionShowLocalHighscore", "wait 3",
			"press HighscoreManager.OnPrevDayButtonClickHandler", "wait 8", "show");
		Assert.Contains("dayText: \"" + pst.AddDays(-1).DayOfWeek + "\"", yesterday);
		Assert.Contains("Score: \"40 s\"", yesterday);
		Assert.Contains("tower Right: Spider_Rig(0) Hippo_Rig(15) Hippo_Rig(15) Giraffe_Rig(14) Bear_Rig(11) Wolf_Rig(8)", yesterday);

		// Next and back again before the first reply: only the last reply, yesterday's new score, is shown.
		SeedScore(data, BoardId(pst.AddDays(-1)), "p3", "Carol", 35 * 100000000000000L + Tower, DateTime.UtcNow);
		Assert.Contains("Score: \"35 s\"", game.Run("press HighscoreManager.OnNextDayButtonClickHandler",
			"press HighscoreManager.OnPrevDayButtonClickHandler", "wait 8", "show"));
		Assert.Contains("Score: \"30 s\"", game.Run("press HighscoreManager.OnNextDayButtonClickHandler", "wait 8", "show"));

		Assert.Contains("screen Menu,", game.Run("back", "wait 2", "show"));
	}

	[Fact]
	public void YesterdaysWinnerInTheNewsfeedOpensYesterdaysBoard()
	{
		DateTime pst = PstNow;
		string data = GameProcess.NewDataFolder();
		SeedScore(data, BoardId(pst.AddDays(-1)), "p2", "Bob", 40 * 100000000000000L + Tower, DateTime.UtcNow);
		SeedScore(data, BoardId(pst.AddDays(-1)), "p3", "Carol", 50 * 100000000000000L + Tower, DateTime.UtcNow);
		var game = NewPlayerAtMenu("p1", "Alice", data);

		Assert.Contains("challengerText: \"Bob won yesterday's daily challenge!\"", game.Run("press GUIManager.OpenNewsfeed", "wait 3", "show"));

		string board = game.Run("press HighscoreNotificationItemData.HighscoreNotificationClickedAction", "wait 8", "show");
		Assert.Contains("screen MenuDailyHighscore", board);
		Assert.Contains("dayText: \"" + pst.AddDays(-1).DayOfWeek + "\"", board);
		Assert.Contains("PlayerName: \"Bob\"", board);
		Assert.DoesNotContain("ScreenNewsfeed", board);
	}
}
