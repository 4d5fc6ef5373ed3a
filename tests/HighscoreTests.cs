using Xunit;

// The packed daily-challenge score: the time times 10^14, the tower in two-digit fields from the
// hundreds up, then the team and the level digits.
public class HighscoreTests
{
	[Fact]
	public void PackedScoreGivesBackTimeAndTower()
	{
		long score = 45L * 100000000000000L + 211705030116L * 100L + 21L;

		Assert.Equal(45, Helpers.GetChallengeTimeOfHighscore(score));
		Assert.Equal(new[] { 16, 1, 3, 5, 17, 21 }, Helpers.GetTotemInformationOfHighscore(score / 100));
		Assert.Equal(1, Helpers.GetLevelOfHighscore(score));
	}
}
