/*
 * Takes a new player through the first start: the tribe choice, the match-game and weight-game
 * tutorials, the tutorial result screen and the coached first game. It checks the screen text, the
 * board layout and the saved game. xUnit builds a new instance for each test, so each test has its
 * own data folder and game. StartMatchGame reaches the match-game board, Animals parses board
 * lines from a show dump, TapAnimal taps one and runs further commands, and Save reads the stored
 * save back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

// A new player's first start: the tribe choice, the match-game and weight-game tutorials, the
// tutorial result screen and the coached first game against the AI mask.
public class TutorialTests
{
	readonly string data = GameProcess.NewDataFolder();
	readonly GameProcess game;

	public TutorialTests()
	{
		game = new GameProcess("--player", "p1", "--name", "Alice", "--data", data);
	}

	[Fact]
	public void FirstStartSavesTheChangedTribeAndStartsTheMatchGame()
	{
		string before = game.Run("wait 8", "show");
		Assert.Contains("signed in p1 (Alice)", before);
		Assert.Contains("p1 has 0 saved game(s)", before);
		Assert.Contains("screen ChooseTribe", before);
		Assert.Contains("\"Welcome! Choose your tribe.\"", before);
		// The team before the change is read, so the test holds whichever tribe the start picks.
		string first = Regex.Match(before, @"team (\w+),").Groups[1].Value;

		string after = game.Run("press SetTribe.ActionChangeTeam", "wait 1.5", "press SetTribe.ActionChooseTeam", "wait 2", "show");

		// Changing the team toggles between the two tribes.
		string other = first == "Maya" ? "Native" : "Maya";
		Assert.Contains("screen MatchGame, totem OffScreen, teams " + other + "/" + other, after);
		Assert.Contains("team " + other + ", level 0, points 0, tribe chosen True", after);
		Assert.Contains("player Alice (p1, " + other + ", level 0)", after);
		Assert.Contains("\"This is the playground: find the matching animals.\"", after);
		JsonElement save = Save();
		Assert.True(save.GetProperty("isTribeChoosen").GetBoolean());
		// The save stores Maya as 1 and Native as 2.
		Assert.Equal(other == "Maya" ? 1 : 2, save.GetProperty("currentTeam").GetInt32());
	}

	[Fact]
	public void MatchGameGivesHintsAndEndsAfterFivePairs()
	{
		StartMatchGame();
		var board = Animals(game.Run("show"));
		Assert.Equal(4, board.Count);

		// Tapping a right-side animal only brings up the hint.
		string wrongSide = TapAnimal(board.First(a => a.Side == "Right"), "wait 0.5", "show");
		Assert.Contains("\"That animal belongs to the other side!\"", wrongSide);

		// A left animal that isn't the match counts no pair and leaves four animals on the board.
		string mismatch = TapAnimal(board.First(a => a.Side == "Left" && !a.Match), "wait 2.5", "show");
		Assert.DoesNotContain("ChallengeCounter", mismatch);
		Assert.Equal(4, Animals(mismatch).Count);

		// The board grows with each pair found: 4, 6, 8, 12, 16 animals.
		var sizes = new List<int>();
		for (int pair = 1; pair <= 5; pair++)
		{
			board = Animals(game.Run("show"));
			sizes.Add(board.Count);
			string hit = TapAnimal(board.First(a => a.Side == "Left" && a.Match), "wait 0.5", "show");
			Assert.Contains("ChallengeCounter: \"Pairs " + pair + "/5\"", hit);
			// The wait lets the board grow before the next show reads its size.
			game.Run("wait 3");
		}
		Assert.Equal(new[] { 4, 6, 8, 12, 16 }, sizes);

		string result = game.Run("wait 1", "show");
		Assert.Contains("screen TutorialResult", result);
		Assert.Contains("resultText: \"Great! You found all the pairs.\"", result);
	}

	[Fact]
	public void TutorialResultButtonsLeadToTheMatchGameOrTheMenu()
	{
		StartMatchGame();
		// Back during the match game skips to the result screen, which still shows the success
		// text.
		string skipped = game.Run("back", "wait 1", "show");
		Assert.Contains("screen TutorialResult", skipped);
		Assert.Contains("\"Great! You found all the pairs.\"", skipped);

		string again = game.Run("press TutorialResultScreenManager.ActionStartMatchGame", "wait 2", "show");
		Assert.Contains("screen MatchGame", again);
		Assert.Contains("\"This is the playground: find the matching animals.\"", again);

		// Back first returns from the match game to the result screen, whose close button then
		// leads to the menu.
		string menu = game.Run("back", "wait 1", "press TutorialResultScreenManager.ActionCloseScreen", "wait 2", "show");
		Assert.Contains("screen Menu, totem Menu", menu);
		Assert.DoesNotContain("resultText", menu);
	}

	[Fact]
	public void WeightGameStacksSixAnimalsWithTheWhaleInTheTrash()
	{
		StartMatchGame();
		string weight = game.Run("back", "wait 1", "press TutorialResultScreenManager.ActionStartWeightGame", "wait 1", "show");
		Assert.Contains("screen WeightGame, totem Challenge", weight);
		Assert.Contains("\"Light animals go to the left, heavy animals go to the right.\"", weight);

		string sort = game.Run("press DialogTutorialMask.DialogTutorialMaskClicked", "wait 1", "show");
		Assert.Contains("\"Sort the animals by their weight.\"", sort);
		Assert.Contains("Elephant_Rig(Clone) side Left weight 16", sort);

		string tower = game.Run("press WeightGameManager.ActionAddToLeftTotem", "wait 2", "show");
		Assert.Contains("\"The higher your totem tower, the more points you get.\"", tower);
		// The newline right after the elephant shows it is alone on the tower; carriage returns
		// are dropped so either line ending passes.
		Assert.Contains("tower Left: Elephant_Rig(16)\n", tower.Replace("\r", ""));
		Assert.DoesNotContain("counterText", tower);

		string whale = game.Run("press WeightGameManager.ActionAddToLeftTotem", "wait 2",
			"press WeightGameManager.ActionAddToLeftTotem", "wait 2", "show");
		Assert.Contains("\"The whale is the heaviest animal of all!\"", whale);
		Assert.Contains("Whale_Rig(Clone) side Left weight 17", whale);

		// The bull after the whale is placed by the 5-second countdown.
		string counting = game.Run("press WeightGameManager.ActionAddToTrash", "wait 0.5", "show");
		Assert.Contains("counterText: \"5\"", counting);
		string placed = game.Run("wait 6", "show");
		Assert.Contains("tower Left: Elephant_Rig(16) Hippo_Rig(15) Giraffe_Rig(14) Bull_Rig(13)\n", placed.Replace("\r", ""));

		string result = game.Run("press WeightGameManager.ActionAddToLeftTotem", "wait 2",
			"press WeightGameManager.ActionAddToLeftTotem", "wait 3", "show");
		Assert.Contains("screen TutorialResult, totem Challenge", result);
		Assert.Contains("resultText: \"Great! You sorted all the animals.\"", result);
		Assert.Contains("tower Left: Elephant_Rig(16) Hippo_Rig(15) Giraffe_Rig(14) Bull_Rig(13) Horse_Rig(12) Bear_Rig(11)", result);
	}

	[Fact]
	public void WeightGameFromTheMenuTapsOnAndReachesItsResult()
	{
		StartMatchGame();
		string weight = game.Run("back", "wait 1", "press TutorialResultScreenManager.ActionCloseScreen", "wait 2",
			"press GUIManager.ActionStartWeightGame", "wait 2", "show");
		Assert.Contains("screen WeightGame", weight);
		// The surrounding spaces make this match the collider name as a whole word in the dump.
		Assert.Contains(" maskDialogCollider ", weight);
		Assert.Contains("\"Light animals go to the left, heavy animals go to the right.\"", weight);

		string counting = game.Run("press DialogTutorialMask.DialogTutorialMaskClicked", "wait 2",
			"press WeightGameManager.ActionAddToLeftTotem", "wait 2", "press WeightGameManager.ActionAddToLeftTotem", "wait 2",
			"press WeightGameManager.ActionAddToLeftTotem", "wait 2", "press WeightGameManager.ActionAddToTrash", "wait 0.5", "show");
		Assert.Contains("side/counterText: \"5\"", counting);
		// Placing the bull by hand before the countdown ends removes the counter at once.
		Assert.DoesNotContain("counterText", game.Run("press WeightGameManager.ActionAddToLeftTotem", "show"));

		string result = game.Run("wait 2", "press WeightGameManager.ActionAddToLeftTotem", "wait 2",
			"press WeightGameManager.ActionAddToLeftTotem", "wait 3", "show");
		Assert.Contains("resultText: \"Great! You sorted all the animals.\"", result);
	}

	[Fact]
	public void MatchGameLeftAtOnceShowsNoPlaygroundTextAfterwards()
	{
		// Back only 0.3 s after choosing leaves before the playground text appears; the result
		// screen must show neither that text nor the tutorial mask.
		string result = game.Run("wait 8", "press SetTribe.ActionChooseTeam", "wait 0.3", "back", "wait 2", "show");
		Assert.Contains("screen TutorialResult", result);
		Assert.DoesNotContain("This is the playground", result);
		Assert.DoesNotContain("maskDialogCollider", result);
	}

	[Fact]
	public void CoachedFirstGameExplainsAndSavesTheTutorialAsPlayed()
	{
		StartMatchGame();
		// The weight-game tutorial is opened and left with back, returning to the result screen
		// that starts the coached game.
		game.Run("back", "wait 1", "press TutorialResultScreenManager.ActionStartWeightGame", "wait 1",
			"press DialogTutorialMask.DialogTutorialMaskClicked", "wait 1", "back", "wait 2");
		string room = game.Run("press TutorialResultScreenManager.ActionStartSinglePlayerGame", "wait 1", "show");
		Assert.Contains("screen WaitingScreen", room);
		// The opponent in the waiting room is TotemMask.
		Assert.Contains("other player TotemMask", room);
		Assert.Contains("\"Now you are ready to battle another player!\"", room);

		var board = Animals(game.Run("wait 6", "show"));
		Assert.Equal(10, board.Count);
		string decision = TapAnimal(board.First(a => a.Side == "Left" && a.Match), "wait 3", "show");
		Assert.Contains("\"Decide where each animal goes by its weight.\"", decision);
		// No counter runs while the decision is explained.
		Assert.DoesNotContain("LeftCounter", decision);

		string powerUp = game.Run("press SortBordManager.ActionAddToLeftTrash", "wait 2", "show");
		Assert.Contains("\"This is your power bar: each animal you trash fills it. When it is full, tap it for a power-up!\"", powerUp);
		// While the power-bar dialog is open, no animals are listed; tapping the mask brings back
		// all ten.
		Assert.Empty(Animals(powerUp));
		Assert.Equal(10, Animals(game.Run("press DialogTutorialMask.DialogTutorialMaskClicked", "wait 1", "show")).Count);

		for (int round = 0; round < 40; round++)
		{
			string show = game.Run("show");
			if (show.Contains("screen Result"))
				break;
			var all = Animals(show);
			var match = all.FirstOrDefault(a => a.Side == "Left" && a.Match);
			// Taps only while more than two animals remain and a left match is shown, and waits
			// otherwise; the 40-round cap and the break on the result screen end the loop.
			if (all.Count > 2 && match != null)
				TapAnimal(match, "wait 2", "press SortBordManager.ActionAddToLeftTotem", "wait 1");
			else
				game.Run("wait 1");
		}
		string end = game.Run("wait 6", "show");
		Assert.Contains("\"Well done, you won!\"", end);
		// The won coached game must mark the tutorial as played in the save.
		Assert.True(Save().GetProperty("isTutorialPlayed").GetBoolean());
	}

	// The coached game forces a scripted weight on the pair and gives any other animal of that weight
	// the lowest weight missing from the board; each board must still hold ten different animals.
	// These engine seeds once gave a missing weight that was already on the board (one animal twice).
	[Fact]
	public void CoachedGameBoardHoldsTenDifferentAnimals()
	{
		foreach (int seed in new[] { 1, 5, 149, 168, 174 })
		{
			// A fresh folder and process for each seed give every run the same start.
			var player = new GameProcess("--player", "p1", "--name", "Alice", "--data", GameProcess.NewDataFolder());
			player.Run("wait 8", "press SetTribe.ActionChooseTeam", "wait 2", "press DialogTutorialMask.DialogTutorialMaskClicked", "wait 1",
				"back", "wait 1", "press TutorialResultScreenManager.ActionStartWeightGame", "wait 1",
				"press DialogTutorialMask.DialogTutorialMaskClicked", "wait 1", "back", "wait 2");
			// Seeding after the tutorials, right before the coached game starts, fixes the random
			// draws that build its board.
			SeedEngineRandom(player, seed);
			var board = Animals(player.Run("press TutorialResultScreenManager.ActionStartSinglePlayerGame", "wait 7", "show"));

			Assert.Equal(10, board.Distinct().Count());
			Assert.Equal(5, board.Count(a => a.Side == "Left"));
		}
	}

	// ---- helpers ----

	// UnityEngine.Random.InitState in that game's own copy of the engine stand-in.
	static void SeedEngineRandom(GameProcess player, int seed)
	{
		// Gets the MethodInfo held in GameProcess's private execute field, then the assembly named
		// Stubs in the same load context, so the seed reaches this game's UnityEngine.Random and
		// not another game's.
		var execute = (MethodInfo)typeof(GameProcess).GetField("execute", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);
		var engine = AssemblyLoadContext.GetLoadContext(execute.DeclaringType.Assembly).Assemblies.First(a => a.GetName().Name == "Stubs");
		engine.GetType("UnityEngine.Random").GetMethod("InitState").Invoke(null, new object[] { seed });
	}

	/// <summary>
	/// As a record, Animal compares by value, which Distinct relies on.
	/// </summary>
	record Animal(string Name, string Side, bool Match, int X, int Y);

	void StartMatchGame()
	{
		game.Run("wait 8", "press SetTribe.ActionChooseTeam", "wait 2", "press DialogTutorialMask.DialogTutorialMaskClicked", "wait 1");
	}

	string TapAnimal(Animal animal, params string[] then)
	{
		// The tap and the commands after it run in one call, so the returned text covers all of
		// them.
		return game.Run(new[] { "tap " + animal.X + " " + animal.Y }.Concat(then).ToArray());
	}

	static List<Animal> Animals(string show)
	{
		// Board lines are indented by two spaces; weight and coordinates may be negative, Match is
		// true only when the optional match word is present, and a trailing carriage return allows
		// CRLF output.
		return Regex.Matches(show, @"^  (\S+) side (\w+) weight -?\d+( match)? at (-?\d+) (-?\d+)\r?$", RegexOptions.Multiline)
			.Select(m => new Animal(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Success, int.Parse(m.Groups[4].Value), int.Parse(m.Groups[5].Value)))
			.ToList();
	}

	// The player's cloud save as the game stored it: the snapshot's data, base64 JSON.
	JsonElement Save()
	{
		// Single throws unless p1 has exactly one save file.
		string file = Directory.GetFiles(Path.Combine(data, "saves", "p1")).Single();
		string snapshot = JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("data").GetString();
		// The data field is base64 of UTF-8 JSON, so it is decoded in two steps.
		return JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(snapshot))).RootElement;
	}
}
