/*
 * Without a player id, the game starts offline and reaches the menu showing the offline label.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void WithoutAPlayerTheGameGoesOfflineToTheMenu()
	{
		var game = new GameProcess("--data", GameProcess.NewDataFolder());
		var output = game.Run("wait 10", "show");

		Assert.Contains("screen Menu, totem MenuLoading", output);
		Assert.Contains("\"Offline\\nMode\"", output);
	}
}
