using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The turn-based challenge between two players (two games on one data folder, stepped in turn),
// the match history, the newsfeed and the menu's notification badge.
public class TurnBasedTests
{
	// A new player: sign in, keep the offered tribe, skip the tutorial, close its result: the menu.
	static GameProcess AtMenu(string data, string player, string name)
	{
		var game = new GameProcess("--player", player, "--name", name, "--data", data);
		game.Run("wait 8", "press SetTribe.ActionChooseTeam", "wait 3", "back", "wait 3",
			"press TutorialResultScreenManager.ActionCloseScreen", "wait 3");
		return game;
	}

	static string Line(string show, string start)
	{
		int at = show.LastIndexOf(start);
		return at < 0 ? "" : show.Substring(at).Split('\n')[0].TrimEnd();
	}

	// Plays the challenge board to its end: each round taps the left match, then builds a tower of
	// six from heavy to light (an animal heavier than the top would smash it) or trashes the animal.
	static string Play(GameProcess game, int rounds = 150)
	{
		string output = "";
		for (int i = 0; i < rounds; i++)
		{
			string show = game.Run("show");
			output += show;
			if (show.Contains("screen Result,"))
				break;
			var match = Regex.Match(show, "side Left weight (\\d+) match at (\\d+) (\\d+)");
			if (!match.Success)
			{
				output += game.Run("wait 1");
				continue;
			}
			var tower = Regex.Matches(Line(show, "tower Left:"), "\\((\\d+)\\)");
			int weight = int.Parse(match.Groups[1].Value);
			int top = tower.Count == 0 ? 99 : int.Parse(tower[tower.Count - 1].Groups[1].Value);
			int least = 2 * (5 - tower.Count);
			bool place = (weight <= top && weight >= least) || (top < least && weight >= least + 2);
			output += game.Run("tap " + match.Groups[2].Value + " " + match.Groups[3].Value, "wait 0.5",
				"press ChallengeBordManager." + (place ? "ActionAddToLeftTotem" : "ActionAddToTrash"), "wait 2.5");
		}
		return output + game.Run("wait 3", "show");
	}

	// The answering player puts the first match on the tower, then waits: the challenger's replayed
	// tower is complete first, so the answer loses at 600 s.
	static string AnswerSlowly(GameProcess game, string challengerTime, params string[] start)
	{
		string board = game.Run(start) + game.Run("wait 8", "show");
		var match = Regex.Match(board, "side Left weight (\\d+) match at (\\d+) (\\d+)");
		return board + game.Run("tap " + match.Groups[2].Value + " " + match.Groups[3].Value, "wait 0.5",
			"press ChallengeBordManager.ActionAddToLeftTotem", "wait " + (int.Parse(challengerTime) + 5), "show");
	}

	static string Time(string output, string side)
	{
		return Regex.Match(output.Substring(output.LastIndexOf("screen Result,")), side + "TimeText: \"([\\d.]+) s\"").Groups[1].Value;
	}

	[Fact]
	public void ChallengerPlaysTheTimedRunAndHandsTheMatchToTheOpponent()
	{
		string data = GameProcess.NewDataFolder();
		var alice = AtMenu(data, "p1", "Alice");
		var bob = AtMenu(data, "p2", "Bob");

		string run = alice.Run("press GooglePlayMultiplayerManager.CreateChallengePlayerGame", "wait 8") + Play(alice);

		Assert.Contains("screen NetworkChallengeChallenger", run);
		Assert.Matches("p1 took a turn in match match-\\w+ \\(\\d+ bytes\\), next: p_p2", run);
		string result = run.Substring(run.LastIndexOf("screen Result,"));
		Assert.Contains("resultText: \"Waiting for Bob...\"", result);
		Assert.Contains("scoreText: \"? - ?\"", result);
		Assert.Contains("gameTypeText: \"Time Tower\"", result);
		Assert.Equal(6, Regex.Matches(Line(result, "tower Left:"), "_Rig").Count);

		string invited = bob.Run("wait 2", "show");
		Assert.Contains("textDescription: \"challenged you to a match!\"", invited);
		Assert.Contains("textPlayerName: \"Alice\"", invited);
	}

	// The answer given up with the back key before its first tap: a lost match, with no reaction time.
	[Fact]
	public void AnswerGivenUpBeforeTheFirstTapShowsTheLostResult()
	{
		string data = GameProcess.NewDataFolder();
		var alice = AtMenu(data, "p1", "Alice");
		var bob = AtMenu(data, "p2", "Bob");
		alice.Run("press GooglePlayMultiplayerManager.CreateChallengeQuickPlayerGame", "wait 8");
		Play(alice);

		string result = bob.Run("press GooglePlayMultiplayerManager.CreateChallengeQuickPlayerGame", "wait 8", "back", "wait 6", "show");
		Assert.Contains("screen Result,", result);
		Assert.Contains("resultText: \"You lose!\"", result);
		Assert.Contains("LeftReactionTimeText: \"-\"", result);
		Assert.Contains("p2 finished match", result);
	}

	[Fact]
	public void OpponentAnswersOnTheSameBoardAndBothRecordTheResult()
	{
		string data = GameProcess.NewDataFolder();
		var alice = AtMenu(data, "p1", "Alice");
		var bob = AtMenu(data, "p2", "Bob");

		// Quick challenge: the match waits for any opponent, whose quick challenge joins it. Alice's
		// device writes decimals with a comma.
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		string run = alice.Run("press GooglePlayMultiplayerManager.CreateChallengeQuickPlayerGame", "wait 8") + Play(alice);
		CultureInfo.CurrentCulture = culture;
		Assert.Contains("next: an auto-matched opponent", run);
		string aliceTime = Time(run, "Left");

		string answer = AnswerSlowly(bob, aliceTime, "press GooglePlayMultiplayerManager.CreateChallengeQuickPlayerGame");

		// The same first board, and Alice's tower replayed on the right until it is complete first.
		string firstBoard = Regex.Match(run, "board ChallengeBordManager:\n(  .*\n)+").Value;
		Assert.Contains("screen NetworkChallengeChallenged", answer);
		Assert.Contains(firstBoard, answer);
		string result = answer.Substring(answer.LastIndexOf("screen Result,"));
		Assert.Contains("resultText: \"You lose!\"", result);
		Assert.Contains("scoreText: \"0 - 1\"", result);
		Assert.Contains("LeftTimeText: \"600 s\"", result);
		Assert.Contains("RightTimeText: \"" + aliceTime + " s\"", result);
		Assert.Contains("RightReactionTimeText: \"" + Time(run, "LeftReaction") + " s\"", result);
		Assert.Equal(Line(run, "tower Left:").Substring("tower Left:".Length), Line(result, "tower Right:").Substring("tower Right:".Length));
		Assert.Contains("p2 finished match", answer);

		// Alice hears of the finished match: a result notification on the menu's badge.
		string menu = alice.Run("wait 2", "press ResultScreenManager.ActionCloseScreen", "wait 2", "show");
		Assert.Contains("MATCH_STATUS_COMPLETE", menu);
		Assert.Contains("imageCounterBg/notificationCounterText: \"1\"", menu);
	}

	[Fact]
	public void HistoryFiltersByModeShowsInvitesAndOpensAnUnseenResultWithBothTowers()
	{
		string data = GameProcess.NewDataFolder();
		var alice = AtMenu(data, "p1", "Alice");
		var bob = AtMenu(data, "p2", "Bob");
		string run = alice.Run("press GooglePlayMultiplayerManager.CreateChallengePlayerGame", "wait 8") + Play(alice);

		// Bob's history: the invites badge, the invites tab (which hides the badge).
		string history = bob.Run("wait 2", "press DialogManager.ActionCloseMatchDialog", "wait 1", "press GUIManager.OpenScreenMultiplayer", "wait 1", "show");
		Assert.Contains("Badge/TextBadge: \"1\"", history);
		string invites = bob.Run("press HistoryManager.ActionShowInvites", "wait 1", "show");
		Assert.Contains("InviteItem(Clone)/challengerText: \"Alice challenged you!\"", invites);
		Assert.DoesNotContain("TextBadge", invites);

		string answer = AnswerSlowly(bob, Time(run, "Left"), "press InviteItemData.InvitationClickedAction", "wait 1", "press DialogManager.ActionAcceptMatch");
		string bobTower = Line(answer, "tower Left:").Substring("tower Left:".Length);
		Assert.NotEqual("", bobTower);

		// Alice's history: an unseen Time Tower row, shown under the Challenge filter only.
		string rows = alice.Run("wait 2", "press ResultScreenManager.ActionCloseScreen", "wait 2", "press GUIManager.OpenScreenMultiplayer", "wait 1", "show");
		Assert.Contains("ResultItem(Clone)/scoreText: \"? - ?\"", rows);
		Assert.Contains("ResultItem(Clone)/gameTypeText: \"See result\"", rows);
		Assert.Contains("eventDescriptionText: \"Bob played Time Tower against you", rows);
		Assert.DoesNotContain("ResultItem", alice.Run("press HistoryManager.SetFilter Battle", "wait 1", "show"));
		Assert.Contains("ResultItem", alice.Run("press HistoryManager.SetFilter Challenge", "wait 1", "show"));

		string seen = alice.Run("press HistoryItem.ActionOnClick", "wait 60", "show");
		Assert.Contains("resultText: \"You win!\"", seen);
		Assert.Contains("scoreText: \"1 - 0\"", seen);
		Assert.Equal(Line(run, "tower Left:"), Line(seen, "tower Left:"));
		Assert.Equal(bobTower, Line(seen, "tower Right:").Substring("tower Right:".Length));

		string known = alice.Run("press ResultScreenManager.ActionCloseScreen", "wait 2", "press GUIManager.OpenScreenMultiplayer", "wait 1", "show");
		Assert.Contains("ResultItem(Clone)/scoreText: \"1 - 0\"", known);
		Assert.Contains("eventDescriptionText: \"You beat Bob", known);
	}

	// Two challenges that Bob loses. The newer result, seen from the newsfeed, gives its point (a rank
	// up); the older one's notice still marks it new in the history, and seen again from there it
	// gives none. Next opponent during its tower replay leaves the towers of the new search empty.
	[Fact]
	public void AResultSeenAgainGivesNoPointAndNextOpponentStopsItsReplay()
	{
		string data = GameProcess.NewDataFolder();
		var alice = AtMenu(data, "p1", "Alice");
		var bob = AtMenu(data, "p2", "Bob");
		for (int i = 0; i < 2; i++)
		{
			string run = alice.Run("press GooglePlayMultiplayerManager.CreateChallengeQuickPlayerGame", "wait 8") + Play(alice);
			AnswerSlowly(bob, Time(run, "Left"), "press GooglePlayMultiplayerManager.CreateChallengeQuickPlayerGame");
			bob.Run("press ResultScreenManager.ActionCloseScreen", "wait 2");
			alice.Run("wait 2", "press ResultScreenManager.ActionCloseScreen", "wait 2");
		}

		string seen = alice.Run("press GUIManager.OpenNewsfeed", "wait 2", "press ResultNotificationItemData.ResultNotificationClickedAction", "wait 5.5", "show");
		string next = alice.Run("press ResultScreenManager.ActionNextOpponent", "wait 2.5", "show");
		Assert.Contains("level 1, points 0", seen);
		Assert.Contains("screen WaitingScreen", next);
		Assert.Contains("tower Left:\n", next.Replace("\r", ""));
		Assert.Contains("tower Right:\n", next.Replace("\r", ""));

		string again = alice.Run("back", "wait 2", "press GUIManager.OpenScreenMultiplayer", "wait 1", "press HistoryItem.ActionOnClick", "wait 6", "show");
		Assert.Contains("resultText: \"You win!\"", again);
		Assert.Contains("level 1, points 0", again);

		// Alice answers Bob's slow challenge and wins: that result, new in the history by the old
		// notice, gives no second point either.
		alice.Run("press ResultScreenManager.ActionCloseScreen", "wait 2");
		AnswerSlowly(bob, "615", "press GooglePlayMultiplayerManager.CreateChallengePlayerGame");
		alice.Run("wait 2", "press DialogManager.ActionAcceptMatch", "wait 8");
		Assert.Contains("level 1, points 1", Play(alice));
		string answered = alice.Run("press ResultScreenManager.ActionCloseScreen", "wait 2", "press GUIManager.OpenScreenMultiplayer", "wait 1", "press HistoryItem.ActionOnClick", "wait 6", "show");
		Assert.Contains("resultText: \"You win!\"", answered);
		Assert.Contains("level 1, points 1", answered);
	}

	[Fact]
	public void NewsfeedListsInvitesResultsAndYesterdaysWinnerAndTheBadgeCountsThem()
	{
		// Yesterday's daily-challenge board on the server: Alice first, Bob second.
		string data = GameProcess.NewDataFolder();
		DateTime pst = Helpers.ConvertDateTimeFromUTCToPST(DateTime.UtcNow).AddDays(-1);
		string board = Path.Combine(data, "leaderboards", "YOUR_" + pst.DayOfWeek.ToString().ToUpperInvariant() + "_LEADERBOARD_ID");
		Directory.CreateDirectory(board);
		long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		Directory.CreateDirectory(Path.Combine(data, "players"));
		foreach (var (player, name, time) in new[] { ("p1", "Alice", 40L), ("p2", "Bob", 50L) })
		{
			File.WriteAllText(Path.Combine(data, "players", player + ".json"), "{\"id\":\"" + player + "\",\"name\":\"" + name + "\"}");
			File.WriteAllText(Path.Combine(board, player + ".json"), "{\"playerId\":\"" + player + "\",\"name\":\"" + name
				+ "\",\"scores\":[{\"score\":" + (time * 100000000000000L + 21) + ",\"time\":" + now + "}]}");
		}

		var alice = AtMenu(data, "p1", "Alice");
		var bob = AtMenu(data, "p2", "Bob");
		string run = alice.Run("press GooglePlayMultiplayerManager.CreateChallengePlayerGame", "wait 8") + Play(alice);

		// Bob: an invite and yesterday's winner.
		Assert.Contains("notificationCounterText: \"2\"", bob.Run("wait 2", "press DialogManager.ActionCloseMatchDialog", "wait 1", "show"));
		string feed = bob.Run("press GUIManager.OpenNewsfeed", "wait 2", "show");
		Assert.Contains("InviteItem(Clone)/challengerText: \"Alice challenged you!\"", feed);
		Assert.Contains("challengerText: \"Alice won yesterday's daily challenge!\"", feed);
		bob.Run("press HighscoreNotificationItemData.HighscoreNotificationClickedAction", "wait 3");
		Assert.Contains("notificationCounterText: \"1\"", bob.Run("press GUIManager.OpenMainMenu", "wait 2", "show"));

		AnswerSlowly(bob, Time(run, "Left"), "press GooglePlayMultiplayerManager.ShowInbox");

		// Alice: the result and yesterday's (her own) win; the result is seen from the newsfeed.
		Assert.Contains("notificationCounterText: \"2\"", alice.Run("wait 2", "press ResultScreenManager.ActionCloseScreen", "wait 2", "show"));
		feed = alice.Run("press GUIManager.OpenNewsfeed", "wait 2", "show");
		Assert.Contains("descriptionText: \"Bob played Time Tower against you", feed);
		Assert.Contains("challengerText: \"You won yesterday's daily challenge!\"", feed);
		Assert.Contains("resultText: \"You win!\"", alice.Run("press ResultNotificationItemData.ResultNotificationClickedAction", "wait 10", "show"));
		string menu = alice.Run("press ResultScreenManager.ActionCloseScreen", "wait 2", "show");
		Assert.Contains("notificationCounterText: \"1\"", menu);
	}
}
