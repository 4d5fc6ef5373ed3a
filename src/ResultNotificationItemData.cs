using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Newsfeed item for a finished match whose result the player has not opened yet. A click opens
/// the result as HistoryItem does for an unknown result.
/// </summary>
public class ResultNotificationItemData : MonoBehaviour
{
	public delegate void OnResultNotificationClickedAction(MatchResult matchResult);

	[SerializeField]
	private Text descriptionText;

	[SerializeField]
	private Text typeText;

	[SerializeField]
	private Image avatar;

	private MatchResult matchResult;

	public static event ResultNotificationItemData.OnResultNotificationClickedAction OnResultNotificationClicked;

	public void ParseResultNotificationData(MatchResult matchResult)
	{
		this.matchResult = matchResult;
		this.typeText.text = ScriptLocalization.Get("ScoreResult.SeeResult");
		string text = ScriptLocalization.Get("ScoreResult.Unknown");
		// Only the first word of the other player's name is used.
		text = text.Replace("<Player>", matchResult.OtherPlayer.PlayerName.Split(' ')[0]);
		text = text.Replace("<Game>", ScriptLocalization.Get(matchResult.MatchType == GameState.GameType.Challenge ? "Time Tower" : "Tower Match"));
		// Timestamp is in milliseconds since the Unix epoch.
		DateTime time = new DateTime(1970, 1, 1, 0, 0, 0).AddTicks(matchResult.Timestamp * 10000L);
		text = text.Replace("<Time>", Helpers.GetTimeString((int)DateTime.UtcNow.Subtract(time).TotalMinutes));
		this.descriptionText.text = text;
		base.StartCoroutine(Helpers.LoadImage(this.avatar, matchResult.OtherPlayer.AvatarUrl, matchResult.OtherPlayer.CurrentTeam));
		this.avatar.enabled = true;
	}

	public void ResultNotificationClickedAction()
	{
		// The notification is removed before listeners hear of the click, so the badge count
		// drops; the state is saved afterwards and the item destroyed last.
		GameState.Instance.CurrentSaveGame.ChallengeResultNotifications.Remove(this.matchResult.MatchId);
		GUIManager.Instance.OpenMainMenu();
		if (ResultNotificationItemData.OnResultNotificationClicked != null)
		{
			ResultNotificationItemData.OnResultNotificationClicked(this.matchResult);
		}
		GameState.Instance.UpdateGameState();
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
