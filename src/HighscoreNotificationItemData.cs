/*
 * Fills one notification row about the first-ranked score. It shows a win line when that score is
 * the local player's, and otherwise the other player's name with a localized line, plus their
 * avatar. Tapping the row records the notification as shown with the current server time, opens
 * the daily leaderboard, raises the click event, saves state and destroys the row and its caption.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

public class HighscoreNotificationItemData : MonoBehaviour
{
	public delegate void OnHighscoreNotificationClickedAction();

	[SerializeField]
	private Text challengerText;

	[SerializeField]
	private Text typeText;

	[SerializeField]
	private Image avatar;

	private GameObject textCaption;

	public static event HighscoreNotificationItemData.OnHighscoreNotificationClickedAction OnHighscoreNotificationClicked;

	public void ParseHighscoreNotificationData(GPScore firstRankScore, GameObject textCaptionGo)
	{
		// The caption is kept so the click handler can destroy it together with the row.
		this.textCaption = textCaptionGo;
		GooglePlayerTemplate playerById = GooglePlayManager.instance.GetPlayerById(firstRankScore.playerId);
		if (playerById.playerId == GooglePlayManager.instance.player.playerId)
		{
			this.challengerText.text = ScriptLocalization.Get("DailyChallenge.Win");
		}
		else
		{
			this.challengerText.text = playerById.name + " " + ScriptLocalization.Get("DailyChallenge.OtherPlayerWin");
		}
		// The avatar frame uses the team that is not the player's own: a Maya player sees Native,
		// any other team sees Maya.
		base.StartCoroutine(Helpers.LoadImage(this.avatar, Helpers.CorrectHighResURL(playerById.hiResImageUrl), (GameState.Instance.CurrentTeam != GameState.Team.Maya) ? GameState.Team.Maya : GameState.Team.Native));
		this.avatar.enabled = true;
	}

	public void HighscoreNotificationClickedAction()
	{
		GameState.Instance.CurrentSaveGame.HighscoreNotificationWasShown = true;
		GameState.Instance.CurrentSaveGame.TimeForLastHighscoreNotification = TimeController.Instance.CurrentServerPSTTime;
		GUIManager.Instance.OpenDailyHighscore(true);
		if (HighscoreNotificationItemData.OnHighscoreNotificationClicked != null)
		{
			HighscoreNotificationItemData.OnHighscoreNotificationClicked();
		}
		GameState.Instance.UpdateGameState();
		UnityEngine.Object.Destroy(this.textCaption);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
