/*
 * Runs two game processes on one data folder as two players and checks that quick matches,
 * power-ups, invitations, rematch and cancellation look mirrored on both sides. Both steps the two
 * games in turn, a quarter second at a time, so neither runs far ahead; Player brings each to the
 * menu first. LeftMatch and Tower parse a show dump, and Place uses them to choose between the
 * totem and the trash.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Real-time battle between two players: two games on one data folder, stepped alternately.
public class BattleTests
{
	/// <summary>
	/// Here the menu is reached from the tutorial result screen by its button, not by a second
	/// back.
	/// </summary>
	static readonly string[] ToMenu = { "wait 8", "press SetTribe.ActionChooseTeam", "wait 3", "back", "wait 3", "press GUIManager.OpenMainMenu", "wait 2" };

	static GameProcess Player(string id, string name, string data, params string[] extra)
	{
		var game = new GameProcess(new[] { "--player", id, "--name", name, "--data", data }.Concat(extra).ToArray());
		game.Run(ToMenu);
		return game;
	}

	static void Both(GameProcess a, GameProcess b, double seconds)
	{
		// Example: 1.5 seconds gives six steps for each game; 0.25 is exact in binary, so the step
		// count doesn't drift.
		for (double t = 0; t < seconds; t += 0.25)
		{
			a.Run("wait 0.25");
			b.Run("wait 0.25");
		}
	}

	// (x, y, weight) of this player's own (Left) match animal.
	static (int x, int y, int w)? LeftMatch(string show)
	{
		var m = Regex.Match(show, @"side Left weight (\d+) match at (\d+) (\d+)");
		// The regex groups come as weight, x, y and are reordered to (x, y, w); the result is null
		// while no left match is shown.
		return m.Success ? (int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[1].Value)) : null;
	}

	static List<int> Tower(string show, string side)
	{
		// Example: "tower Left: Elephant_Rig(16) Hippo_Rig(15)" gives [16, 15]; a missing tower
		// line gives an empty list.
		var line = Regex.Match(show, "^tower " + side + ":(.*)$", RegexOptions.Multiline).Groups[1].Value;
		return Regex.Matches(line, @"\((\d+)\)").Select(m => int.Parse(m.Groups[1].Value)).ToList();
	}

	static (GameProcess a, GameProcess b) QuickMatch()
	{
		var data = GameProcess.NewDataFolder();
		var a = Player("p1", "Alice", data);
		var b = Player("p2", "Bob", data);
		a.Run("press GUIManager.OpenQuickMatch", "wait 0.5");
		b.Run("press GUIManager.OpenQuickMatch", "wait 0.5");
		return (a, b);
	}

	// The choosing player (a) places its animal so that a tower of 6 can still be built, else trashes it.
	static void Place(GameProcess a, GameProcess b, int w)
	{
		var s = a.Run("show");
		var left = Tower(s, "Left");
		// A weight goes on the totem only if it is no heavier than the top animal and at least 5
		// minus the tower height, which leaves room for six. Example: on [16, 15], 12 is placed
		// and 16 is trashed; on an empty tower, 4 is trashed.
		a.Run("press SortBordManager." + ((left.Count == 0 || w <= left[^1]) && w >= 5 - left.Count ? "ActionAddToLeftTotem" : "ActionAddToLeftTrash"));
		Both(a, b, 1.5);
	}

	[Fact]
	public void QuickMatchIsPlayedToTheEndAndBothSeeTheSameResult()
	{
		var (a, b) = QuickMatch();
		Both(a, b, 0.5);
		string roomA = a.Run("show");
		Assert.Contains("OtherPlayerName/name: \"Bob\"", roomA);

		// A's game starts a second before B's: B gets A's hit while its own time is still short, and
		// taps during that wait, so B wins the round (201).
		a.Run("wait 7");
		// This real second between the two waits is what starts A's game before B's.
		Thread.Sleep(1000);
		b.Run("wait 7");
		string showA = a.Run("show"), showB = b.Run("show");
		Assert.Contains("screen NetworkRealTimeMultiplayer", showA);
		// The names are sorted because the dumps may list animals in any order; A's left must hold
		// the same animals as B's right.
		var mine = Regex.Matches(showA, @"(\w+)_Rig\(Clone\) side Left weight").Select(m => m.Groups[1].Value).OrderBy(n => n);
		var mirrored = Regex.Matches(showB, @"(\w+)_Rig\(Clone\) side Right weight").Select(m => m.Groups[1].Value).OrderBy(n => n);
		Assert.Equal(mine, mirrored);
		var ma = LeftMatch(showA).Value;
		var mb = LeftMatch(showB).Value;
		a.Run($"tap {ma.x} {ma.y}");
		string tapB = b.Run("wait 0.05", $"tap {mb.x} {mb.y}");
		Assert.Contains("p2 sent 8 bytes", tapB);
		Both(a, b, 2);
		// B's counter shows on A's right and on B's own left, so B took the round.
		Assert.Contains("RightCounter", a.Run("show"));
		Assert.Contains("LeftCounter", b.Run("show"));
		b.Run("press SortBordManager.ActionAddToLeftTotem");
		Both(a, b, 1.5);
		Assert.Equal(Tower(a.Run("show"), "Right"), Tower(b.Run("show"), "Left"));

		// Every later round A taps first and B accepts it (200).
		int roundsOfA = 0;
		string show;
		// show is assigned in the condition before each body; the loop ends when A's board is gone
		// or after 200 rounds.
		for (int i = 0; i < 200 && (show = a.Run("show")).Contains("board SortBordManager"); i++)
		{
			var m = LeftMatch(show);
			if (m == null)
			{
				Both(a, b, 0.5);
				continue;
			}
			// Only taps that send the 12-byte packet are counted, and A's totem count on the
			// result screen must equal that number.
			if (a.Run($"tap {m.Value.x} {m.Value.y}").Contains("p1 sent 12 bytes"))
			{
				roundsOfA++;
			}
			Both(a, b, 2);
			Place(a, b, m.Value.w);
		}
		Both(a, b, 14);
		string resultA = a.Run("show"), resultB = b.Run("show");
		Assert.Contains("resultText: \"You win!\"", resultA);
		Assert.Contains("scoreText: \"1 - 0\"", resultA);
		Assert.Contains("LeftTotemCountText: \"" + roundsOfA + "\"", resultA);
		Assert.Contains("RightTotemCountText: \"1\"", resultA);
		Assert.Contains("resultText: \"You lose!\"", resultB);
		Assert.Contains("scoreText: \"0 - 1\"", resultB);
		Assert.Contains("LeftTotemCountText: \"1\"", resultB);
		Assert.Contains("RightTotemCountText: \"" + roundsOfA + "\"", resultB);
	}

	// A places one animal, then five trashes fill A's bar and A uses the power-up: packet 400 makes B play
	// it on its right side, so both boards stay mirrored. The power-up is random, so A uses one after
	// another until one shows on the board or the towers (Freeze and Time show nothing here).
	[Fact]
	public void PowerUpUsedIsPlayedOnTheOtherBoard()
	{
		var (a, b) = QuickMatch();
		Both(a, b, 8);
		bool seen = false;
		// The first animal goes on the totem and the rest go in the trash; at placed 6, 11, 16 and
		// so on, five trashes have filled the bar since the last use.
		for (int i = 0, placed = 0; i < 100 && !seen; i++)
		{
			string show = a.Run("show");
			var m = LeftMatch(show);
			if (m == null)
			{
				Both(a, b, 0.5);
				continue;
			}
			a.Run($"tap {m.Value.x} {m.Value.y}");
			Both(a, b, 2);
			a.Run("press SortBordManager." + (placed++ == 0 ? "ActionAddToLeftTotem" : "ActionAddToLeftTrash"));
			Both(a, b, 1.5);
			if (placed % 5 == 1 && placed > 1)
			{
				string before = a.Run("show");
				Assert.Contains("p1 sent 8 bytes", a.Run("press TotemPower.ActionUsePowerUpLeft"));
				// B must apply the power-up within its next quarter-second step.
				Assert.Contains("ApplyPackageBuffer 400", b.Run("wait 0.25"));
				Both(a, b, 3);
				string sa = a.Run("show"), sb = b.Run("show");
				// The mirror checks run after every power-up, whether or not it changed A's left
				// side.
				seen = !Tower(sa, "Left").SequenceEqual(Tower(before, "Left")) || Regex.Matches(sa, "side Left weight").Count != Regex.Matches(before, "side Left weight").Count;
				Assert.Equal(Tower(sa, "Left"), Tower(sb, "Right"));
				Assert.Equal(Tower(sa, "Right"), Tower(sb, "Left"));
				Assert.Equal(Regex.Matches(sa, "side Left weight").Count, Regex.Matches(sb, "side Right weight").Count);
			}
		}
		Assert.True(seen);
	}

	[Fact]
	public void InvitedPlayerDeclinesThenAcceptsFromTheInvitationBox()
	{
		var data = GameProcess.NewDataFolder();
		var a = Player("p1", "Alice", data);
		var b = Player("p2", "Bob", data);

		// The game is created directly for p2, so Bob gets a match dialog naming Alice.
		a.Run("press GooglePlayMultiplayerManager.CreateQuickGame p2", "wait 1");
		string dialog = b.Run("wait 1", "show");
		Assert.Contains("dialogMatch/textPlayerName: \"Alice\"", dialog);
		Assert.Contains("challenged you to a match!", dialog);
		b.Run("press DialogManager.ActionDeclineMatch");
		string declined = a.Run("wait 1", "show");
		Assert.Contains("Your opponent declined the invitation.", declined);
		Assert.Contains("screen Menu,", declined);

		// The next invite reaches Bob while the declined dialog is still closing: it stays open.
		a.Run("press GooglePlayMultiplayerManager.CreateWithInvitationScreen", "wait 1");
		Assert.Contains("dialogMatch/textPlayerName: \"Alice\"", b.Run("wait 1", "show"));
		b.Run("press DialogManager.ActionAcceptMatch", "wait 1");
		Both(a, b, 6);
		Assert.Contains("board SortBordManager", a.Run("show"));
		Assert.Contains("other player Alice (p1", b.Run("show"));
	}

	[Fact]
	public void SharedLinkOpensWithTheInviterToInvite()
	{
		var data = GameProcess.NewDataFolder();
		var a = Player("p1", "Alice", data);
		string link = Regex.Match(a.Run("press GUIManager.OpenShareIntent"), @"http://invite\.example\?data=\S+").Value;
		Assert.Contains("Alice", System.Uri.UnescapeDataString(link));

		var b = Player("p2", "Bob", data, "--link", link);
		Assert.Contains("eventDescriptionText: \"You invited Alice.\"", b.Run("press GUIManager.OpenScreenMultiplayer", "wait 1", "show"));
		Assert.Contains("challengerText: \"You invited Alice.\"", b.Run("press HistoryManager.ActionShowInvites", "wait 1", "show"));
		// Clicking the history entry invites p1 back, which shows on Alice's side as a dialog from
		// Bob.
		Assert.Contains("p2 invited p1", b.Run("press InviteItemData.InvitationClickedAction", "wait 1"));
		Assert.Contains("dialogMatch/textPlayerName: \"Bob\"", a.Run("wait 1", "show"));
	}

	[Fact]
	public void RematchDisablesTheOthersButtonAndStartsANewGame()
	{
		var (a, b) = QuickMatch();
		Both(a, b, 7);
		// Back ends the match, so after the wait A is on the result screen where the rematch
		// button is pressed.
		a.Run("back");
		Both(a, b, 4);

		a.Run("press ResultScreenManager.ActionRematch", "wait 0.5");
		string b1 = b.Run("wait 1", "show");
		Assert.Contains("ApplyPackageBuffer 500", b1);
		Assert.Contains("dialogMatch/textPlayerName: \"Alice\"", b1);
		b.Run("press DialogManager.ActionAcceptMatch", "wait 1");
		Both(a, b, 6);
		Assert.Contains("board SortBordManager", a.Run("show"));
		Assert.Contains("board SortBordManager", b.Run("show"));
	}

	[Fact]
	public void BackKeyOrLeavingEndsTheGameForTheOther()
	{
		var (a, b) = QuickMatch();
		Both(a, b, 7);
		// Back sends a short packet that makes the other side cancel the game.
		Assert.Contains("p1 sent 4 bytes", a.Run("back"));
		Both(a, b, 4);
		Assert.Contains("resultText: \"Game canceled\"", b.Run("show"));

		var (c, d) = QuickMatch();
		Both(c, d, 7);
		// Quitting the process must also cancel the game for the other player, reported as p_p1
		// leaving.
		c.Run("quit");
		string left = d.Run("wait 4", "show");
		Assert.Contains("p_p1 left", left);
		Assert.Contains("resultText: \"Game canceled\"", left);
	}
}
