using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Sort-board games as the host runs them: against the AI, two players on one device, the bot game
// after a quick match finds nobody, power-ups, the result screen and league points.
public class SortBoardGameTests
{
	// A new player chooses the tribe, the back key cancels the match-game tutorial and closes its result.
	static GameProcess NewPlayerAtMenu()
	{
		var game = new GameProcess("--player", "p1", "--name", "Alice", "--data", GameProcess.NewDataFolder());
		string show = game.Run("wait 8", "press SetTribe.ActionChooseTeam", "wait 5", "back", "wait 3", "back", "wait 3", "show");
		Assert.Equal("Menu", Screen(show));
		return game;
	}

	static string Screen(string show)
	{
		return Regex.Match(show, @"^screen (\w+)", RegexOptions.Multiline).Groups[1].Value;
	}

	// The board's animals: name, side, weight, match, screen point.
	static List<(string name, string side, int weight, bool match, string point)> Animals(string show)
	{
		return Regex.Matches(show, @"^  (\w+)_Rig\(Clone\) side (\w+) weight (\d+)( match)? at (\d+ \d+)", RegexOptions.Multiline)
			.Select(m => (m.Groups[1].Value, m.Groups[2].Value, int.Parse(m.Groups[3].Value), m.Groups[4].Success, m.Groups[5].Value)).ToList();
	}

	internal static List<int> Tower(string show, string side)
	{
		string line = Regex.Match(show, "^tower " + side + ":(.*)$", RegexOptions.Multiline).Groups[1].Value;
		return Regex.Matches(line, @"\((\d+)\)").Select(m => int.Parse(m.Groups[1].Value)).ToList();
	}

	// Waits until a round has put its animals on the board and they have grown (or the screen is another one).
	static string NextRound(GameProcess game, string screen)
	{
		string show = game.Run("show");
		for (int i = 0; i < 100 && Screen(show) == screen && Animals(show).Count < 10; i++)
		{
			show = game.Run("wait 0.3", "show");
		}
		return Animals(show).Count < 10 ? show : game.Run("wait 0.5", "show");
	}

	// On the tower if it keeps a tower of six reachable (or starts a lost tower again), else trash.
	static bool Keep(List<int> tower, int weight)
	{
		int count = tower.Count;
		int top = count > 0 ? tower[count - 1] : 99;
		return (weight < top && weight >= 3 * (5 - count) - 1)
			|| (count > 0 && top < 3 * (6 - count) - 1 && weight >= 14 && weight > tower[0]);
	}

	// That side taps its match; after the chooser shows, the button. Returns the tapped match.
	static (string name, string side, int weight, bool match, string point) TakeRound(GameProcess game, string show, string side, string button)
	{
		var match = Animals(show).First(a => a.side == side && a.match);
		game.Run("tap " + match.point, "wait 1.6");
		if (button != null)
		{
			game.Run("press " + button, "wait 0.6");
		}
		return match;
	}

	// The sides take turns winning the rounds until a tower of six ends the game; returns the screen after it.
	static string PlayToEnd(GameProcess game, string screen, params string[] sides)
	{
		string board = screen == "Challenge" ? "ChallengeBordManager" : "SortBordManager";
		for (int round = 0; round < 200; round++)
		{
			string show = NextRound(game, screen);
			if (Screen(show) != screen)
			{
				break;
			}
			string side = sides[round % sides.Length];
			var match = Animals(show).FirstOrDefault(a => a.side == side && a.match);
			if (match.name == null)
			{
				continue;
			}
			bool keep = Keep(Tower(show, side), match.weight);
			string button = board == "ChallengeBordManager" ? (keep ? "ActionAddToLeftTotem" : "ActionAddToTrash") : "ActionAddTo" + side + (keep ? "Totem" : "Trash");
			TakeRound(game, show, side, board + "." + button);
		}
		return game.Run("wait 8", "show");
	}

	[Fact]
	public void HardAIGameTapsAfterTwoSecondsAutoPlacesAndAWinShowsTheScore()
	{
		var game = NewPlayerAtMenu();
		string room = game.Run("press GUIManager.ActionStartAIMultiplayerHard", "wait 2", "show");
		Assert.Contains("OtherPlayerName/name: \"TotemMask\"", room);
		Assert.Contains("OtherPlayerLevel/level: \"6\"", room);
		game.Run("wait 2.5");

		// The hard AI taps its match 2 s into the round: the other animals go.
		Assert.Equal(16, Animals(NextRound(game, "SinglePlayerGame")).Count);
		Assert.Equal(16, Animals(game.Run("wait 1", "show")).Count);
		Assert.True(Animals(game.Run("wait 1.3", "show")).Count <= 2);

		// The player taps and does not choose: after 5 s the animal goes on the player's tower.
		string show = NextRound(game, "SinglePlayerGame");
		var tapped = TakeRound(game, show, "Left", null);
		show = game.Run("wait 6.5", "show");
		Assert.Equal(tapped.weight, Tower(show, "Left").Last());

		show = PlayToEnd(game, "SinglePlayerGame", "Left");
		Assert.Equal(6, Tower(show, "Left").Count);
		Assert.Contains("scoreText: \"1 - 0\"", show);
		Assert.Contains("gameTypeText: \"Match Tower\"", show);
		Assert.Contains("level 0, points 0", show);

		Assert.Equal("Menu", Screen(game.Run("press ResultScreenManager.ActionCloseScreen", "wait 2", "show")));
	}

	// A wrong tap hands the round to the AI, which judges its own match: a heavy one goes on its
	// tower, however light the player's wrong animal was.
	[Fact]
	public void AfterAWrongTapTheAIPlacesItsOwnMatchByItsWeight()
	{
		var game = NewPlayerAtMenu();
		game.Run("press GUIManager.ActionStartAIMultiplayerHard", "wait 4.5");
		for (int round = 0; round < 30; round++)
		{
			string show = NextRound(game, "SinglePlayerGame");
			var light = Animals(show).FirstOrDefault(a => a.side == "Left" && !a.match && a.weight < 5);
			var aiMatch = Animals(show).First(a => a.side == "Right" && a.match);
			if (light.name != null && aiMatch.weight >= 5)
			{
				game.Run("tap " + light.point);
				Assert.Equal(aiMatch.weight, Tower(game.Run("wait 7", "show"), "Right").FirstOrDefault());
				return;
			}
			TakeRound(game, show, "Left", "SortBordManager.ActionAddToLeftTrash");
		}
		Assert.Fail("no round with a light wrong animal");
	}

	[Fact]
	public void LocalGameNamesTheRightPlayerAfterTheOtherTribeAndCountsTheWin()
	{
		var game = NewPlayerAtMenu();
		string show = game.Run("press GUIManager.ActionStartLocalMultiplayer", "wait 1", "show");
		string team = Regex.Match(show, @", team (\w+),").Groups[1].Value;
		string other = team == "Maya" ? "Native" : "Maya";
		Assert.Contains("other player " + other + " (0, " + other + ", level -1)", show);

		show = PlayToEnd(game, "LocalMultiplayer", "Left", "Right");
		bool leftWon = Tower(show, "Left").Count == 6;
		Assert.Equal(6, Tower(show, leftWon ? "Left" : "Right").Count);
		Assert.Contains(leftWon ? "resultText: \"You win!\"" : "resultText: \"You lose!\"", show);
		Assert.Contains(leftWon ? "scoreText: \"1 - 0\"" : "scoreText: \"0 - 1\"", show);

		// A cancelled AI game after it shows no result text, not this game's.
		show = game.Run("press ResultScreenManager.ActionCloseScreen", "wait 2", "press GUIManager.ActionStartAIMultiplayerHard", "wait 5", "back", "wait 6", "show");
		Assert.Equal("Result", Screen(show));
		Assert.DoesNotContain("resultText", show);
	}

	[Fact]
	public void QuickMatchWithoutOpponentPlaysABotAndAWinRanksUp()
	{
		var game = NewPlayerAtMenu();
		string show = game.Run("press GUIManager.OpenQuickMatch", "wait 10", "show");
		Assert.Contains("OtherPlayerName/name: \"Searching...\"", show);
		show = game.Run("wait 21", "show");
		Assert.Contains("resultText: \"? - ?\"", show);
		Assert.DoesNotContain("\"Searching...\"", show);
		Assert.Equal("BotGame", Screen(game.Run("wait 3.5", "show")));

		show = PlayToEnd(game, "BotGame", "Left");
		Assert.Contains("scoreText: \"1 - 0\"", show);
		Assert.Contains("level 1, points 0", show);
		Assert.Contains("CurrentLevelText: \"" + Regex.Match(show, @", team (\w+),").Groups[1].Value + " Apprentice\"", show);
		Assert.Contains("CurrentPointsInThisRoundText: \"0 / 10\"", show);
		Assert.Contains("[GooglePlay] p1 unlocked achievement", show);

		show = game.Run("press ResultScreenManager.ActionNextOpponent", "wait 2", "show");
		Assert.Equal("WaitingScreen", Screen(show));
		Assert.Contains("OtherPlayerName/name: \"Searching...\"", show);
	}

	// Five trashes fill the left bar; the power-up drawn is random, so the left player uses one
	// after another until one shows on the board or towers, and each must act on its own side only.
	[Fact]
	public void FullPowerBarUsesAPowerUpOnTheOwnSide()
	{
		var game = NewPlayerAtMenu();
		game.Run("press GUIManager.ActionStartLocalMultiplayer");
		TakeRound(game, NextRound(game, "LocalMultiplayer"), "Right", "SortBordManager.ActionAddToRightTotem");
		string seen = null;
		for (int use = 0; use < 8 && seen == null; use++)
		{
			for (int trash = 0; trash < 5; trash++)
			{
				TakeRound(game, NextRound(game, "LocalMultiplayer"), "Left", "SortBordManager.ActionAddToLeftTrash");
			}
			string before = NextRound(game, "LocalMultiplayer");
			string soon = game.Run("wait 1.5", "press TotemPower.ActionUsePowerUpLeft", "wait 0.7", "show");
			string later = game.Run("wait 3", "show");
			Assert.Equal(8, Animals(soon).Count(a => a.side == "Right"));
			int leftSoon = Animals(soon).Count(a => a.side == "Left");
			int leftLater = Animals(later).Count(a => a.side == "Left");
			if (Tower(soon, "Left").SequenceEqual(Tower(before, "Right")) && Tower(soon, "Right").SequenceEqual(Tower(before, "Left")) && Tower(before, "Left").Count != Tower(before, "Right").Count)
			{
				seen = "ChangeTower";
			}
			else if (leftSoon == 1)
			{
				seen = "Transform";
			}
			else if (leftSoon > 1 && leftSoon < 8 && leftLater == 1)
			{
				seen = "Plopp";
			}
			else
			{
				// Freeze or Time: nothing to see on the board until the next placement.
				Assert.Equal(8, leftLater);
				Assert.Equal(Tower(before, "Left"), Tower(later, "Left"));
			}
			if (seen != null)
			{
				Assert.Contains(Animals(later), a => a.side == "Left" && a.match);
			}
			// The round goes to the right player's trash, so the towers stay as they are.
			TakeRound(game, later, "Right", "SortBordManager.ActionAddToRightTrash");
		}
		Assert.NotNull(seen);
	}

	[Fact]
	public void DailyChallengeResultOpensTheDailyHighscore()
	{
		var game = NewPlayerAtMenu();
		game.Run("press ChallengeButton.ActionPlayChallenge");
		string show = PlayToEnd(game, "Challenge", "Left");
		Assert.Contains("resultText: \"Game completed\"", show);
		string time = Regex.Match(show, "scoreText: \"(\\d+ s)\"").Groups[1].Value;
		Assert.NotEmpty(time);

		show = game.Run("press ResultScreenManager.ActionOpenDailyHighscore", "wait 3", "show");
		Assert.Equal("MenuDailyHighscore", Screen(show));
		Assert.Contains("DailyHighscoreItem(Clone)/Score: \"" + time + "\"", show);
	}

	[Fact]
	public void MultiplayerResultDialogShowsBothNames()
	{
		var game = NewPlayerAtMenu();
		string show = game.Run("press MultiplayerResultManager.OpenMultiplayerResultManager Alice Bob Arthur \"\"", "wait 1", "show");
		Assert.Contains("DialogMultiplayerResultManager/Participant1Name: \"Alice\"", show);
		Assert.Contains("DialogMultiplayerResultManager/Participant2Name: \"Bob\"", show);
	}
}
