/*
 * Drives the notification badge on the menu button: the count is pending invitations plus
 * challenge-result notifications plus one if an unseen daily highscore is due. The count is
 * recomputed on invitation loads, game-state changes and notification clicks. Loading a save, or
 * returning to the menu, requests all invitations and makes the button match the Google Play
 * connection state.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationCounter : MonoBehaviour
{
  #region SerializeFields

  [SerializeField]
  private Text notificationCounterText;

  [SerializeField]
  private Button notificationCounterButton;

  [SerializeField]
  private Image imageCounterBg;

  [SerializeField]
  private CanvasGroup canvasGroup;

  #endregion

  #region Private Functions

  private void OnEnable()
  {
    GooglePlayConnection.ActionPlayerConnected += EnableButton;
    GooglePlayConnection.ActionPlayerDisconnected += DisableButton;
    GooglePlayInvitationManager.ActionInvitationLoaded += HandleActionInvitationLoaded;
    ResultNotificationItemData.OnResultNotificationClicked += HandleOnResultNotificationClicked;
    HighscoreNotificationItemData.OnHighscoreNotificationClicked += HandleOnHighscoreNotificationClicked;
    GameState.OnGameStateChanged += HandleGameStateChanged;

    GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;
    GameState.OnGameScreenChanged += HandleOnGameScreenChanged;

    // Without GameState the badge is counted later, when the game state changes or invitations load.
    if (GameState.Instance != null && GameState.Instance.CurrentSaveGame != null)
    {
      HandleOnSaveGameLoaded(GameState.Instance.CurrentSaveGame);
      RefreshNotificationCounter();
    }
  }

  private void OnDisable()
  {
    GooglePlayConnection.ActionPlayerConnected -= EnableButton;
    GooglePlayConnection.ActionPlayerDisconnected -= DisableButton;
    GooglePlayInvitationManager.ActionInvitationLoaded -= HandleActionInvitationLoaded;
    ResultNotificationItemData.OnResultNotificationClicked -= HandleOnResultNotificationClicked;
    HighscoreNotificationItemData.OnHighscoreNotificationClicked -= HandleOnHighscoreNotificationClicked;
    GameState.OnGameStateChanged -= HandleGameStateChanged;

    GoogleSavedGames.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
    GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
  }

  /// <summary>
  /// Going back to the menu reruns the save handler so invitations are reloaded.
  /// </summary>
  private void HandleOnGameScreenChanged(GameState.GameScreen currentScreen)
  {
    if (currentScreen == GameState.GameScreen.Menu) 
      HandleOnSaveGameLoaded(GameState.Instance.CurrentSaveGame);
  }

  private void HandleOnSaveGameLoaded(SaveGame saveGame)
  {
    // Nothing happens for an unloaded save, so neither invitations nor the button state change.
    if (!saveGame.IsLoaded)
      return;

    // The badge updates once the invitations arrive through ActionInvitationLoaded.
    SA_Singleton<GooglePlayInvitationManager>.instance.LoadAllInvitations();

    if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
      EnableButton();
    else
      DisableButton();
  }

  private void HandleActionInvitationLoaded(System.Collections.Generic.ICollection<GP_Invite> invite)
  {
    RefreshNotificationCounter();
  }

  /// <summary>
  /// Example: 2 invites, 1 result and an unseen highscore give a badge of 4. A total of 0 hides the
  /// badge background but still writes "0".
  /// </summary>
  private void RefreshNotificationCounter()
  {
    int notificationCounter = 0;
    var inviteCounter = GameState.Instance.PendingInvitations.Count;
    var resultCounter = GameState.Instance.CurrentSaveGame.ChallengeResultNotifications.Count;

    var showHighscoreNotification = 0;
    // The highscore part needs server time; without it that part counts 0.
    if (TimeController.Instance != null && GameState.Instance.CurrentSaveGame.IsLoaded)
    {
      DebugController.Log("### RefreshNotificationCounter - serverTimeIsAvailable: " + TimeController.Instance.ServerTimeIsAvailable);

      if (TimeController.Instance.ServerTimeIsAvailable)
      {
        var serverTime = TimeController.Instance.CurrentServerPSTTime;
        var nextChallenge = GameState.Instance.CurrentSaveGame.TimeNextChallengeAppears;

        var diffNextChallengeMinusCurrentTime = nextChallenge.Subtract(serverTime);

        // Example: next challenge at 08:00, now 09:00, so the first difference is -1 hour. If the
        // challenge is not done, the comparison moves to 08:00 the next day; if that is later than
        // the last highscore notification time, the shown flag on the save is cleared.
        if (!GameState.Instance.CurrentSaveGame.ChallengeDone)
          nextChallenge = nextChallenge.Add(new System.TimeSpan(1, 0, 0, 0));

        var diffNextChallengeMinusLastCheck = nextChallenge.Subtract(GameState.Instance.CurrentSaveGame.TimeForLastHighscoreNotification);

        if (diffNextChallengeMinusCurrentTime.TotalSeconds < 0 && diffNextChallengeMinusLastCheck.TotalSeconds > 0)
          GameState.Instance.CurrentSaveGame.HighscoreNotificationWasShown = false;

        showHighscoreNotification = LeaderboardController.Instance.GetFirstRankYesterdayScore() != null && !GameState.Instance.CurrentSaveGame.HighscoreNotificationWasShown ? 1 : 0;
      }
    }

    notificationCounter = inviteCounter + resultCounter + showHighscoreNotification;

    notificationCounterText.text = notificationCounter.ToString();

    if (notificationCounter == 0)
      imageCounterBg.gameObject.SetActive(false);
    else
      imageCounterBg.gameObject.SetActive(true);
  }

  private void HandleOnResultNotificationClicked(MatchResult matchResult)
  {
    RefreshNotificationCounter();
  }

  private void HandleOnHighscoreNotificationClicked()
  {
    RefreshNotificationCounter();
  }

  private void HandleGameStateChanged(SaveGame saveGame)
  {
    RefreshNotificationCounter();
  }

  private void EnableButton()
  {
    notificationCounterButton.interactable = true;
    // Uses the alpha of the button's own normal and disabled colours, so the badge fades with the
    // button.
    canvasGroup.alpha = notificationCounterButton.colors.normalColor.a;
  }

  private void DisableButton()
  {
    notificationCounterButton.interactable = false;
    canvasGroup.alpha = notificationCounterButton.colors.disabledColor.a;
  }

  #endregion
}
