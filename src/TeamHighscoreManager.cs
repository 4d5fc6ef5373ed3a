using UnityEngine;

/// <summary>
/// The player's share of the tribe's highscore: each finished daily challenge adds its tower size.
/// The total is kept in PlayerPrefs per player and tribe, because the leaderboards keep only the
/// best score, and submitted to the tribe's leaderboard.
/// </summary>
public static class TeamHighscoreManager
{
	/// <summary>
	/// For a view that builds the team results as towers on the TotemSlots.
	/// </summary>
	public static event DefaultBoard.PlaceTotemAnimalAction PlaceTotemAnimal;

	public static event DefaultBoard.ResetTotemsAction ResetTotems;

	/// <summary>
	/// Adding zero submits the current total, which puts the player on the tribe's leaderboard.
	/// </summary>
	public static void IncreaseTeamHighscoreBy(int amount, GameState.Team team)
	{
		string playerId = string.Empty;
		if (GooglePlayManager.instance.player != null)
			playerId = GooglePlayManager.instance.player.playerId;

		string key = "TeamHighscore." + team + "." + playerId;
		int total = PlayerPrefs.GetInt(key, 0) + amount;
		PlayerPrefs.SetInt(key, total);
		PlayerPrefs.Save();

		DebugController.Log("Team highscore " + team + ": " + total);

		string leaderboardId = team == GameState.Team.Maya ? LeaderboardController.Instance.MayaLeaderboardId : LeaderboardController.Instance.NativeLeaderboardId;
		SA_Singleton<GooglePlayManager>.instance.SubmitScoreById(leaderboardId, total);
	}
}
