/*
 * Renders one row of match history against another player and reacts to taps on it. ParseMatchData
 * sets the row from a MatchResult. A row whose result is not yet known shows a placeholder score
 * and a prompt to see the result. A known one shows the saved win-loss tally against that player,
 * win, loss or tie styling, and a localized description. Tapping an unknown row raises
 * OnResultNotificationClicked; tapping a known one opens the score dialog for the match type.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

public class HistoryItem : MonoBehaviour
{
	public delegate void OnResultNotificationClickedAction(MatchResult matchResult);

	private MatchResult matchResult;

	private bool isUnknownResult;

	[SerializeField]
	private Text gameTypeText;

	[SerializeField]
	private Text scoreText;

	[SerializeField]
	private Text eventDescriptionText;

	[SerializeField]
	private Image otherPlayerAvatarImage;

	[SerializeField]
	private Image gameTypeImage;

	[SerializeField]
	private Image backgroundImage;

	[SerializeField]
	private Image avatarBgImage;

	[SerializeField]
	private Sprite towerMatchSprite;

	[SerializeField]
	private Sprite highTowerSprite;

	[SerializeField]
	private Sprite timeTowerSprite;

	[SerializeField]
	private Sprite BackgroundLoss;

	[SerializeField]
	private Sprite BackgroundWin;

	[SerializeField]
	private Sprite BackgroundTie;

	[SerializeField]
	private Sprite BackgroundUnkown;

	[SerializeField]
	private Sprite AvatarBgNative;

	[SerializeField]
	private Sprite AvatarBgMaya;

	[SerializeField]
	private Outline[] outlines;

	public static event HistoryItem.OnResultNotificationClickedAction OnResultNotificationClicked;

	public void ParseMatchData(MatchResult matchData, bool unknownResult)
	{
		this.isUnknownResult = unknownResult;
		this.matchResult = matchData;
		// Frame for the opponent's avatar: a Native opponent gets the Native frame only when the
		// local player is Maya, and the Maya frame otherwise. A Maya opponent always gets Maya;
		// any other team gets Native.
		if (matchData.OtherPlayer.CurrentTeam == GameState.Team.Native)
		{
			if (GameState.Instance.CurrentTeam == GameState.Team.Maya)
			{
				this.avatarBgImage.sprite = this.AvatarBgNative;
			}
			else
			{
				this.avatarBgImage.sprite = this.AvatarBgMaya;
			}
		}
		else if (matchData.OtherPlayer.CurrentTeam == GameState.Team.Maya)
		{
			this.avatarBgImage.sprite = this.AvatarBgMaya;
		}
		else
		{
			this.avatarBgImage.sprite = this.AvatarBgNative;
		}
		string text = string.Empty;
		// The timestamp is read as milliseconds since the Unix epoch. One millisecond is 10000
		// ticks, so 1500 becomes 15000000 ticks, 1.5 seconds after the epoch.
		DateTime matchTime = new DateTime(1970, 1, 1, 0, 0, 0);
		matchTime = matchTime.AddTicks(matchData.Timestamp * 10000L);
		if (this.isUnknownResult)
		{
			this.SetOutlineColors(new Color32(96, 75, 60, 255));
			this.backgroundImage.sprite = this.BackgroundUnkown;
			this.scoreText.text = "? - ?";
			this.gameTypeText.text = ScriptLocalization.Get("ScoreResult.SeeResult");
			text = ScriptLocalization.Get("ScoreResult.Unknown");
			// The placeholders get the first word of the opponent's name, the game name and the
			// minutes since the match as formatted by Helpers.GetTimeString.
			text = text.Replace("<Player>", matchData.OtherPlayer.PlayerName.Split(' ')[0]);
			string gameName;
			if (matchData.MatchType == GameState.GameType.Challenge)
			{
				gameName = ScriptLocalization.Get("Time Tower");
			}
			else
			{
				gameName = ScriptLocalization.Get("Tower Match");
			}
			text = text.Replace("<Game>", gameName);
			text = text.Replace("<Time>", Helpers.GetTimeString((int)DateTime.UtcNow.Subtract(matchTime).TotalMinutes));
			this.eventDescriptionText.text = text;
			base.StartCoroutine(Helpers.LoadImage(this.otherPlayerAvatarImage, matchData.OtherPlayer.AvatarUrl, matchData.OtherPlayer.CurrentTeam));
		}
		else
		{
			// Battle rows are labelled Tower Match and Challenge rows Time Tower, as in the unknown
			// branch above.
			if (matchData.MatchType == GameState.GameType.Battle)
			{
				this.gameTypeText.text = ScriptLocalization.Get("Tower Match");
				// Without a saved tally for this opponent, the score text keeps whatever it
				// already held.
				if (GameState.Instance.CurrentSaveGame.WinLoseBattleAgainstPlayerIdHistory.ContainsKey(matchData.OtherPlayer.PlayerId))
				{
					int wins = GameState.Instance.CurrentSaveGame.WinLoseBattleAgainstPlayerIdHistory[matchData.OtherPlayer.PlayerId].First;
					int losses = GameState.Instance.CurrentSaveGame.WinLoseBattleAgainstPlayerIdHistory[matchData.OtherPlayer.PlayerId].Second;
					this.scoreText.text = wins + " - " + losses;
				}
				this.gameTypeImage.sprite = this.towerMatchSprite;
			}
			if (matchData.MatchType == GameState.GameType.Challenge)
			{
				this.gameTypeText.text = ScriptLocalization.Get("Time Tower");
				if (GameState.Instance.CurrentSaveGame.WinLoseChallengeAgainstPlayerIdHistory.ContainsKey(matchData.OtherPlayer.PlayerId))
				{
					int wins = GameState.Instance.CurrentSaveGame.WinLoseChallengeAgainstPlayerIdHistory[matchData.OtherPlayer.PlayerId].First;
					int losses = GameState.Instance.CurrentSaveGame.WinLoseChallengeAgainstPlayerIdHistory[matchData.OtherPlayer.PlayerId].Second;
					this.scoreText.text = wins + " - " + losses;
				}
				this.gameTypeImage.sprite = this.timeTowerSprite;
			}
			base.StartCoroutine(Helpers.LoadImage(this.otherPlayerAvatarImage, matchData.OtherPlayer.AvatarUrl, matchData.OtherPlayer.CurrentTeam));
			// A result other than these three leaves the description empty and the background and
			// outlines unchanged.
			switch (matchData.Result)
			{
			case GameState.WinLose.Loss:
				text = ScriptLocalization.Get("ScoreResult.Lost");
				this.backgroundImage.sprite = this.BackgroundLoss;
				this.SetOutlineColors(new Color32(140, 0, 0, 255));
				break;
			case GameState.WinLose.Win:
				text = ScriptLocalization.Get("ScoreResult.Won");
				this.backgroundImage.sprite = this.BackgroundWin;
				this.SetOutlineColors(new Color32(75, 130, 0, 255));
				break;
			case GameState.WinLose.Tie:
				text = ScriptLocalization.Get("ScoreResult.Tie");
				this.SetOutlineColors(new Color32(145, 40, 0, 255));
				this.backgroundImage.sprite = this.BackgroundTie;
				break;
			}
			text = text.Replace("<Player>", matchData.OtherPlayer.PlayerName.Split(' ')[0]);
			text = text.Replace("<Time>", Helpers.GetTimeString((int)DateTime.UtcNow.Subtract(matchTime).TotalMinutes));
			this.eventDescriptionText.text = text;
			// A 0 - 0 tally swaps the result line for the invited text, which fills only the
			// player placeholder.
			if (this.scoreText.text == "0 - 0")
			{
				text = ScriptLocalization.Get("ScoreResult.Invited");
				text = text.Replace("<Player>", matchData.OtherPlayer.PlayerName.Split(' ')[0]);
				this.eventDescriptionText.text = text;
			}
		}
	}

	/// <summary>
	/// Tints every outline effect on the row with one color.
	/// </summary>
	private void SetOutlineColors(Color color)
	{
		for (int i = 0; i < this.outlines.Length; i++)
		{
			this.outlines[i].effectColor = color;
		}
	}

	public void ActionOnClick()
	{
		if (this.isUnknownResult)
		{
			this.ActionGetResult();
		}
		else
		{
			// Only Battle opens BattleMatchScoreDialog; every other type, such as Challenge, opens
			// MatchScoreDialog.
			DialogManager.Instance.OpenMatchDialog((this.matchResult.MatchType != GameState.GameType.Battle) ? DialogType.MatchScoreDialog : DialogType.BattleMatchScoreDialog, this.matchResult);
		}
	}

	/// <summary>
	/// Does nothing when no one listens to the event, leaving the notification in the save.
	/// Otherwise it removes the notification for this match id and returns to the main menu before
	/// raising the event, then saves state.
	/// </summary>
	private void ActionGetResult()
	{
		if (HistoryItem.OnResultNotificationClicked != null)
		{
			GameState.Instance.CurrentSaveGame.ChallengeResultNotifications.Remove(this.matchResult.MatchId);
			GUIManager.Instance.OpenMainMenu();
			HistoryItem.OnResultNotificationClicked(this.matchResult);
			GameState.Instance.UpdateGameState();
		}
	}
}
