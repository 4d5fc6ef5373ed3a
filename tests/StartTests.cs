using Xunit;

public class StartTests
{
	[Fact]
	public void NewPlayerSignsInAndChoosesATribe()
	{
		var game = new GameProcess("--player", "p1", "--name", "Alice", "--data", GameProcess.NewDataFolder());
		var output = game.Run("wait 8", "show");

		Assert.Contains("signed in p1 (Alice)", output);
		Assert.Contains("screen ChooseTribe", output);
	}

	[Fact]
	public void WithoutAPlayerTheGameGoesOfflineToTheMenu()
	{
		var game = new GameProcess("--data", GameProcess.NewDataFolder());
		var output = game.Run("wait 10", "show");

		Assert.Contains("screen Menu, totem MenuLoading", output);
		Assert.Contains("\"Offline\\nMode\"", output);
	}
}
