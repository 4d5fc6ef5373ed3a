/*
 * Drives the game through GameProcess with scripted commands and asserts on the text each Run
 * returns. Each test makes its own data folder. Tests that restart the game give a second
 * GameProcess the same folder, so the later start reads what the first one wrote. OnTheMenu and
 * Args build the usual online start. Buttons cuts the single buttons line out of a show dump, so
 * assertions can't match text elsewhere on the screen.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// Offline mode and reconnect, options, local notifications, the back key, ads and analytics, and
// the cloud save across starts.
public class AppTests
{
	// A player who chose a tribe and skipped the first tutorial: on the main menu, online.
	static GameProcess OnTheMenu(string data, params string[] more)
	{
		// Choosing the tribe starts the match-game tutorial; the first back leads to the tutorial
		// result screen and the second to the menu.
		var game = new GameProcess(Args(data, more));
		game.Run("wait 8", "press SetTribe.ActionChooseTeam", "wait 3", "back", "wait 3", "back", "wait 3");
		return game;
	}

	static string[] Args(string data, string[] more)
	{
		// The copy into index 6 relies on these six fixed arguments coming first. Example: more =
		// {"--link", link} gives an array of eight.
		string[] args = { "--player", "p1", "--name", "Alice", "--data", data };
		Array.Resize(ref args, args.Length + more.Length);
		more.CopyTo(args, 6);
		return args;
	}

	static string Buttons(string show)
	{
		// Multiline lets ^ and $ match at each line; with no buttons line the result is empty, so
		// Contains fails and DoesNotContain passes.
		return Regex.Match(show, "^buttons:.*$", RegexOptions.Multiline).Value;
	}

	[Fact]
	public void OfflineLocksTheOnlineButtonsAndConnectSignsInAgain()
	{
		var offline = new GameProcess("--offline", "--player", "p1", "--name", "Alice", "--data", GameProcess.NewDataFolder());
		string menu = offline.Run("wait 8", "show");
		// Pressing connect after an offline start must leave the player signed out with the
		// connect button still there.
		string afterConnect = offline.Run("press MainMenuScreen.ActionConnect", "wait 3", "show");

		Assert.Contains("screen Menu, totem MenuLoading", menu);
		Assert.Contains("NetworkMultiplayerButton(locked) BattleFriendsButton(locked) OfflineModeButton(locked) InviteFriendsButton(locked)", Buttons(menu));
		Assert.Contains("ConnectButton", Buttons(menu));
		Assert.DoesNotContain("signed in", afterConnect);
		Assert.Contains("ConnectButton", Buttons(afterConnect));

		var online = OnTheMenu(GameProcess.NewDataFolder());
		// Online, connect first signs the player out, which locks the friends button, and only
		// signs in again after the wait.
		string signedOut = online.Run("press MainMenuScreen.ActionConnect", "show");
		string signedIn = online.Run("wait 3", "show");

		Assert.Contains("signed out p1", signedOut);
		Assert.Contains("BattleFriendsButton(locked)", Buttons(signedOut));
		Assert.Contains("signed in p1 (Alice)", signedIn);
		Assert.Contains("BattleFriendsButton OfflineModeButton InviteFriendsButton", Buttons(signedIn));
		Assert.DoesNotContain("ConnectButton", Buttons(signedIn));
	}

	[Fact]
	public void OptionsAreReadAtStartAndWrittenBackOnQuit()
	{
		string data = GameProcess.NewDataFolder();
		string prefs = Path.Combine(Directory.CreateDirectory(Path.Combine(data, "devices", "p1")).FullName, "playerprefs.json");
		string options = "{\"Sound\":false,\"BatteryMode\":true,\"Language\":\"English\",\"Notifications\":false}";
		// Options sit in the prefs file as a JSON string, so the object is serialized once more to
		// quote it, and read back below with GetString.
		File.WriteAllText(prefs, "{\"Options\":" + System.Text.Json.JsonSerializer.Serialize(options) + "}");

		var game = new GameProcess("--offline", "--player", "p1", "--name", "Alice", "--data", data);
		string paused = game.Run("wait 8", "pause", "resume", "wait 1");
		// The file is deleted before quit, so finding it again afterwards proves that quit wrote
		// the options back.
		File.Delete(prefs);
		game.Run("quit");

		// Notifications off: a pause schedules nothing.
		Assert.DoesNotContain("scheduled", paused);
		string stored = System.Text.Json.JsonDocument.Parse(File.ReadAllText(prefs)).RootElement.GetProperty("Options").GetString();
		Assert.Equal(options, stored);
	}

	[Fact]
	public void NotificationsAreSetOnPauseAndQuitAndClearedOnResumeAndStart()
	{
		string data = GameProcess.NewDataFolder();
		var game = new GameProcess("--offline", "--player", "p1", "--name", "Alice", "--data", data);
		string paused = game.Run("wait 8", "pause");
		string resumed = game.Run("resume", "wait 1");
		// Back on the menu opens the exit dialog, whose quit must schedule again; the next start
		// on the same folder then cancels that notification.
		string quit = game.Run("back", "wait 1", "press DialogManager.ActionQuit");
		string next = new GameProcess("--offline", "--player", "p1", "--name", "Alice", "--data", data).Run("wait 1");

		// No friends: at 18:30, inviting friends or playing a tower match.
		string scheduled = @"notification \d+ scheduled in -?\d+ s \(.*\): Totem battle: (Invite your friends and battle them!|Your tribe needs you: build a tower!)";
		Assert.Matches(scheduled, paused);
		Assert.Contains("all notifications cancelled (1)", resumed);
		Assert.Matches(scheduled, quit);
		Assert.Contains("all notifications cancelled (1)", next);
	}

	[Fact]
	public void BackKeyOnEachScreen()
	{
		var game = new GameProcess("--player", "p1", "--name", "Alice", "--data", GameProcess.NewDataFolder());
		string tutorial = game.Run("wait 8", "press SetTribe.ActionChooseTeam", "wait 3", "back", "wait 3", "show");
		string menu = game.Run("back", "wait 3", "show");
		string newsfeed = game.Run("press GUIManager.OpenNewsfeed", "wait 1", "back", "wait 1", "show");
		string highscore = game.Run("press GUIManager.OpenDailyHighscore false", "wait 2", "back", "wait 2", "show");
		// Back cancels the local match; the longer wait lets the Game canceled result appear.
		string result = game.Run("press GUIManager.ActionStartLocalMultiplayer", "wait 3", "back", "wait 6", "show");
		string closed = game.Run("back", "wait 2", "show");
		// Back on the menu opens the exit dialog rather than leaving.
		string exitDialog = game.Run("back", "wait 1", "show");
		string dialogClosed = game.Run("press DialogManager.ActionCloseExitDialog", "wait 1", "show");

		Assert.Contains("CancelGameModeWithBackButton {Mode=MatchGame", tutorial);
		Assert.Contains("screen TutorialResult", tutorial);
		Assert.Contains("screen Menu, totem Menu", menu);
		Assert.Contains("screen Menu, totem Menu", newsfeed);
		Assert.Contains("screen Menu, totem Menu", highscore);
		Assert.Contains("CancelGameModeWithBackButton {Mode=LocalMultiplayer", result);
		Assert.Contains("resultText: \"Game canceled\"", result);
		Assert.Contains("screen Menu, totem Menu", closed);
		Assert.Contains("QuitButton CloseExitDialogButton", Buttons(exitDialog));
		Assert.DoesNotContain("QuitButton", Buttons(dialogClosed));
	}

	[Fact]
	public void BannersFollowTheScreensAndScreensAreLogged()
	{
		var game = OnTheMenu(GameProcess.NewDataFolder());
		string newsfeed = game.Run("press GUIManager.OpenNewsfeed", "wait 1");
		string menu = game.Run("back", "wait 1");
		// The waiting screen uses the top banner, while the newsfeed uses the bottom one.
		string waiting = game.Run("press GUIManager.OpenQuickMatch", "wait 2");
		string left = game.Run("back", "wait 2");
		string local = game.Run("press GUIManager.ActionStartLocalMultiplayer", "wait 1");

		Assert.Contains("[Flurry] LogEvent ScreenMenuNewsfeed", newsfeed);
		Assert.Contains("[Ads] banner bottom shown", newsfeed);
		Assert.Contains("[Ads] banner bottom hidden", menu);
		Assert.Contains("[Flurry] LogEvent ScreenMenu", menu);
		Assert.Contains("[Flurry] LogEvent ScreenWaitingScreen", waiting);
		Assert.Contains("[Ads] banner top shown", waiting);
		Assert.Contains("[Ads] banner top hidden", left);
		Assert.Contains("[Flurry] LogEvent FirstGameMode {Mode=LocalMatch", local);
		Assert.Contains("[Flurry] BeginLogEvent LocalMatchDuration", local);
	}

	// Plays the running sort-board game for the left side: each round the left match is tapped and
	// put on the left tower, until the board closes.
	static void PlayToTheEnd(GameProcess game)
	{
		// The 60-round cap keeps a board that never closes from hanging the test.
		for (int round = 0; round < 60; round++)
		{
			string screen = game.Run("show");
			if (!screen.Contains("board SortBordManager"))
				return;
			// The groups are the tap coordinates of the left-side match; while none is shown, the
			// round just waits.
			Match match = Regex.Match(screen, @"side Left weight \d+ match at (\d+) (\d+)");
			if (match.Success)
				game.Run("tap " + match.Groups[1].Value + " " + match.Groups[2].Value, "wait 2", "press SortBordManager.ActionAddToLeftTotem", "wait 1");
			else
				game.Run("wait 1");
		}
	}

	[Fact]
	public void TheNextStartFindsTribeLevelPointsAndHistory()
	{
		string data = GameProcess.NewDataFolder();
		// The escaped query holds p2's invite as JSON, so the history can later say You invited
		// Bob.
		string link = "http://invite.example?data=" + Uri.EscapeDataString(
			"{\"currentLevel\":2,\"currentTeam\":2,\"avatarUrl\":\"default\",\"playerId\":\"p2\",\"playerName\":\"Bob\",\"randomHash\":\"7\"}");
		var game = OnTheMenu(data, "--link", link);
		game.Run("press GUIManager.OpenQuickMatch", "wait 40");
		PlayToTheEnd(game);
		string first = game.Run("wait 8", "press ResultScreenManager.ActionCloseScreen", "wait 3", "show");
		game.Run("quit");
		// A new player's save counts play time from the first start, not from year 1.
		string snapshot = File.ReadAllText(Path.Combine(data, "saves", "p1", "totemtower_12.json"));
		// One hour in ticks is the bound; a count from year 1 would be far above it.
		Assert.InRange(long.Parse(Regex.Match(snapshot, "\"playedTime\":(\\d+)").Groups[1].Value), 0, TimeSpan.TicksPerHour);

		// A new process on the same folder, without the link, must find the saved state and still
		// show the invite.
		string next = new GameProcess(Args(data, new string[0])).Run("wait 8", "show", "press GUIManager.OpenScreenMultiplayer", "wait 2", "show");

		// A bot game won: level 0 needs one point, so the level rises to 1.
		string state = Regex.Match(first, @"save loaded True, team \w+, level 1, points 0, tribe chosen True").Value;
		// A failed match gives an empty Value, and Contains with an empty string always passes, so
		// this guard keeps the checks below meaningful.
		Assert.NotEqual("", state);
		Assert.Contains("screen Menu, totem Menu, teams", next);
		Assert.Contains(state, next);
		Assert.Contains("eventDescriptionText: \"You invited Bob.\"", next);
	}
}
