/*
 * Runs the matchmaking waiting-room dialog: it opens the room for a game type, shows the opponent
 * once a MultiplayerInitPackage arrives, and then hands off to GooglePlayMultiplayerManager to
 * start a real-time, turn-based, bot or tutorial game. Delayed steps are scheduled with Invoke by
 * method name and stopped with CancelInvoke, so renaming any of those methods silently breaks the
 * timeline. For an uninvited Battle, a tooltip countdown runs and a bot opponent is prepared after
 * 30 seconds unless a real player with data arrives first. Static events tell other components
 * when the room opens or closes and whether opponent data is known.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MultiplayerWaitingRoomManager : MonoBehaviour
{
  #region Actions

  public delegate void MultiplayerWaitingRoomChangedAction(bool isOpen);

  /// <summary>
  /// Raised with true by InitWaitingRoom and with false by every path that closes the dialog or
  /// starts a game.
  /// </summary>
  public static event MultiplayerWaitingRoomChangedAction OnMultiplayerWaitingRoomChanged;

  public delegate void MultiplayerWaitingRoomTimerStartAction(int waitingTime);

  public static event MultiplayerWaitingRoomTimerStartAction OnMultiplayerWaitingRoomTimerStart;

  public delegate void MultiplayerPlayerArrivedAction();

  public static event MultiplayerPlayerArrivedAction OnMultiplayerPlayerArrived;

  public delegate void MultiplayerWaitingRoomPlayerDataArrivedAction(bool isUnknown);

  /// <summary>
  /// Receives true while the opponent is unknown or only a placeholder, and false when the room is
  /// cancelled or a real-time game starts.
  /// </summary>
  public static event MultiplayerWaitingRoomPlayerDataArrivedAction OnMultiplayerWaitingRoomPlayerDataArrived;

  #endregion

  #region Public Variables

  /// <summary>
  /// Assigned in Start, so it is still null during other objects' Awake.
  /// </summary>
  public static MultiplayerWaitingRoomManager Instance;

  /// <summary>
  /// Set by InitWaitingRoom; HandleOnNewPlayerArrived reads it to decide whether a real-time or
  /// turn-based game follows.
  /// </summary>
  public GameState.GameType CurrentWaitingRoomType;

  public bool IsInviting;

  #endregion

  #region SerializeFields

  [SerializeField]
  private GameObject dialogMultiplayerWaitingRoom;

  [SerializeField]
  private GameObject progressCircle;

  [SerializeField]
  private GameObject cancelButton;

  [SerializeField]
  private GameObject opponentReactionTimeGO;

  [SerializeField]
  private GameObject opponentLevelGO;

  [SerializeField]
  private Text gameTypeText;

  [SerializeField]
  private Text unknownParticipantText;

  [SerializeField]
  private Text resultText;

  [SerializeField]
  private Image opponentBlackFadeOut;

  [SerializeField]
  private GameObject toolTip;

  [SerializeField]
  private Text toolTipText;

  [SerializeField]
  private PlayerDetailInOut toolTipAnimator;

  [SerializeField]
  private Text waitingCounter;

  #endregion

  #region Private Variables

  /// <summary>
  /// Filled only by the save-game and game-state events; it stays null until one of them fires, and
  /// the Battle and Challenge history lookups need it.
  /// </summary>
  private SaveGame CurrentSaveGame;
  /// <summary>
  /// Seconds shown in the countdown, picked when an uninvited Battle room opens and decremented by
  /// UpdateWaitingTime.
  /// </summary>
  private int randomWaitingTime;

  #endregion

  #region Public Functions

  /// <summary>
  /// Opens an empty room with no opponent yet: the opponent panel fades to black, the spinner and
  /// the unknown-participant text show, and the score reads "? - ?".
  /// </summary>
  public void OpenDialogMultiplayerWaitingRoom(GameState.GameType waitingRoomType, bool invited = false)
  {
    SoundController.Instance.PlayPlayerSearchSound();

    InitWaitingRoom(waitingRoomType);

    IsInviting = invited;

    if (OnMultiplayerWaitingRoomPlayerDataArrived != null)
      OnMultiplayerWaitingRoomPlayerDataArrived(true);

    // Keeps the player's team and always gives the opponent the other one.
    GameState.Instance.SetTeams(GameState.Instance.CurrentTeam,
      GameState.Instance.CurrentTeam == GameState.Team.Maya ? GameState.Team.Native : GameState.Team.Maya);

    cancelButton.SetActive(true);
    opponentReactionTimeGO.SetActive(false);
    opponentLevelGO.SetActive(false);
    resultText.gameObject.SetActive(false);

    // iTween calls FadeInOutBlackBackground by name with each interpolated alpha, taking it from
    // its current value to 1 over half a second.
    iTween.ValueTo(opponentBlackFadeOut.gameObject,
      iTween.Hash(
        "from"
        , opponentBlackFadeOut.color.a,
        "to"
        , 1.0f,
        "easetype"
        , iTween.EaseType.easeInOutQuint,
        "time"
        , .5f,
        "onupdate", "FadeInOutBlackBackground",
        "onupdatetarget", gameObject
      )
    );

    unknownParticipantText.gameObject.SetActive(true);
    progressCircle.SetActive(true);
    resultText.text = "? - ?";

    // Timeline for an uninvited Battle, e.g. randomWaitingTime 27: at 5 s the connection tooltip
    // shows and the countdown starts at 26, at 15 s it hides, at 20 s the second tip shows, at 27
    // s it hides, and at 30 s a bot is prepared. Random.Range with ints excludes the upper bound,
    // so the value is 20 to 34.
    if (waitingRoomType == GameState.GameType.Battle && !IsInviting)
    {
      randomWaitingTime = Random.Range(20, 35);
      Invoke("PrepareBotGame", 30.0f);
      Invoke("ShowToolTipConncectionTime", 5.0f);
      Invoke("HideToolTip", 15.0f);
      Invoke("ShowToolTip", 20.0f);
      Invoke("HideToolTip", 27.0f);
    }
  }

  /// <summary>
  /// Shows an opponent's data over the open room and, once that data is complete, stops any pending
  /// bot match. A CurrentLevel of -1 marks an opponent whose data has not arrived yet, so the room
  /// keeps the spinner and hides level and reaction time.
  /// </summary>
  public void OpenDialogMultiplayerWaitingRoom(MultiplayerInitPackage packageInit, bool invited = false)
  {
    // Real data has arrived, so the pending bot match is called off.
    if (packageInit.CurrentLevel != -1)
    {
      SoundController.Instance.PlayPlayerFoundSound();

      CancelInvoke("StartBotGame");
      CancelInvoke("PrepareBotGame");
    }

    IsInviting = invited;

    if (OnMultiplayerWaitingRoomPlayerDataArrived != null)
      OnMultiplayerWaitingRoomPlayerDataArrived(packageInit.CurrentLevel == -1);

    opponentReactionTimeGO.SetActive(true);
    opponentLevelGO.SetActive(true);
    resultText.gameObject.SetActive(true);

    iTween.ValueTo(opponentBlackFadeOut.gameObject,
      iTween.Hash(
        "from"
        , opponentBlackFadeOut.color.a,
        "to"
        , 0.0f,
        "easetype"
        , iTween.EaseType.easeInOutQuint,
        "time"
        , .5f,
        "onupdate", "FadeInOutBlackBackground",
        "onupdatetarget", gameObject
      )
    );

    unknownParticipantText.gameObject.SetActive(false);

    // An invited player keeps the spinner.
    if (!invited)
      progressCircle.SetActive(false);

    if (packageInit.CurrentLevel == -1)
    {
      opponentLevelGO.SetActive(false);
      opponentReactionTimeGO.SetActive(false);
      progressCircle.SetActive(true);
    }
  }

  /// <summary>
  /// Opens or re-initializes the room with a known opponent, then adds the win-lose record against
  /// that player and, for a tutorial, its automatic start.
  /// </summary>
  public void OpenDialogMultiplayerWaitingRoom(GameState.GameType waitingRoomType, MultiplayerInitPackage packageInit, bool invited = false)
  {
    // Cancels the bot timers itself as well, because the next overload only does so when
    // CurrentLevel is not -1.
    if (packageInit.CurrentLevel != -1)
    {
      CancelInvoke("StartBotGame");
      CancelInvoke("PrepareBotGame");
    }

    IsInviting = invited;

    InitWaitingRoom(waitingRoomType);
    OpenDialogMultiplayerWaitingRoom(packageInit, invited);

    if (waitingRoomType == GameState.GameType.Battle)
    {
      // Shows the stored record as "First - Second", e.g. 3 - 1. A player missing from the history
      // leaves resultText as it was.
      if (CurrentSaveGame.WinLoseBattleAgainstPlayerIdHistory.ContainsKey(packageInit.PlayerId))
        resultText.text = CurrentSaveGame.WinLoseBattleAgainstPlayerIdHistory[packageInit.PlayerId].First + " - " +
                          CurrentSaveGame.WinLoseBattleAgainstPlayerIdHistory[packageInit.PlayerId].Second;
    }

    if (waitingRoomType == GameState.GameType.Challenge)
    {
      if (CurrentSaveGame.WinLoseChallengeAgainstPlayerIdHistory.ContainsKey(packageInit.PlayerId))
        resultText.text = CurrentSaveGame.WinLoseChallengeAgainstPlayerIdHistory[packageInit.PlayerId].First + " - " +
                          CurrentSaveGame.WinLoseChallengeAgainstPlayerIdHistory[packageInit.PlayerId].Second;
    }

    // A tutorial starts on its own after 4 seconds, so the cancel button is hidden.
    if (waitingRoomType == GameState.GameType.Tutorial)
    {
      Invoke("StartTutorialGame", 4.0f);
      cancelButton.SetActive(false);
    }
  }

  /// <summary>
  /// Closes the room without telling listeners about opponent data. openMenu false leaves the
  /// caller to choose the next screen.
  /// </summary>
  public void CloseDialogMultiplayerWaitingRoom(bool openMenu = true)
  {
    if (OnMultiplayerWaitingRoomChanged != null)
      OnMultiplayerWaitingRoomChanged(false);

    // Stops every pending Invoke, including the bot, tooltip and countdown timers.
    CancelInvoke();
    StopAllCoroutines();

    dialogMultiplayerWaitingRoom.SetActive(false);

    GooglePlayMultiplayerManager.Instance.LeaveRoom();

    if (openMenu)
      GooglePlayMultiplayerManager.Instance.OpenMainMenu();
  }

  /// <summary>
  /// Cancels at the player's request: all timers stop, both events report false, the room is left,
  /// and the main menu always opens.
  /// </summary>
  public void CancelDialogMultiplayerWaitingRoom()
  {
    StopAllCoroutines();
    CancelInvoke();

    if (OnMultiplayerWaitingRoomChanged != null)
      OnMultiplayerWaitingRoomChanged(false);

    if (OnMultiplayerWaitingRoomPlayerDataArrived != null)
      OnMultiplayerWaitingRoomPlayerDataArrived(false);

    dialogMultiplayerWaitingRoom.SetActive(false);

    GooglePlayMultiplayerManager.Instance.LeaveRoom();
    GooglePlayMultiplayerManager.Instance.OpenMainMenu();
  }

  #endregion

  #region Private Functions

  /// <summary>
  /// Exposes this component as the shared instance.
  /// </summary>
  private void Start()
  {
    Instance = this;
  }

  private void OnEnable()
  {
    GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;
    // A game-state change carries a SaveGame too, so both events refresh the same cached save.
    GameState.OnGameStateChanged += HandleOnSaveGameLoaded;
    GameState.OnNewPlayerArrived += HandleOnNewPlayerArrived;
    GameState.OnOtherPlayerUpdated += HandleOnOtherPlayerUpdated;

    BackButtonController.OnBackButtonPressed += HandleOnBackButtonPressed;

    // Starts with the tooltip hidden so an earlier animation does not linger.
    toolTip.SetActive(false);
  }

  private void OnDisable()
  {
    GoogleSavedGames.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
    GameState.OnGameStateChanged -= HandleOnSaveGameLoaded;
    GameState.OnNewPlayerArrived -= HandleOnNewPlayerArrived;
    GameState.OnOtherPlayerUpdated -= HandleOnOtherPlayerUpdated;

    BackButtonController.OnBackButtonPressed -= HandleOnBackButtonPressed;
  }

  /// <summary>
  /// Updates that still hold the -1 placeholder are ignored, so opponent data already on screen is
  /// not replaced by the unknown state.
  /// </summary>
  private void HandleOnOtherPlayerUpdated(MultiplayerInitPackage data)
  {
    if (data.CurrentLevel == -1)
      return;

    OpenDialogMultiplayerWaitingRoom(data);
  }

  /// <summary>
  /// Called when a new opponent joins. It fills the room for the current type and schedules the
  /// real game after a 4-second pause.
  /// </summary>
  private void HandleOnNewPlayerArrived(MultiplayerInitPackage data)
  {
    OpenDialogMultiplayerWaitingRoom(CurrentWaitingRoomType, data, false);

    iTween.ValueTo(opponentBlackFadeOut.gameObject,
      iTween.Hash(
        "from"
        , opponentBlackFadeOut.color.a,
        "to"
        , 0.0f,
        "easetype"
        , iTween.EaseType.easeInOutQuint,
        "time"
        , .5f,
        "onupdate", "FadeInOutBlackBackground",
        "onupdatetarget", gameObject
      )
    );

    if (CurrentWaitingRoomType == GameState.GameType.Battle)
    {
      if (data.CurrentLevel != -1)
      {
        CancelInvoke("StartBotGame");
        CancelInvoke("PrepareBotGame");
        // A real opponent replaces the bot plan, and the real-time match starts 4 seconds later.
        Invoke("StartRTMGame", 4.0f);
      }
    }

    // Challenge rooms start the turn-based game without checking CurrentLevel.
    if (CurrentWaitingRoomType == GameState.GameType.Challenge)
      Invoke("StartTBMGame", 4.0f);

    // The countdown no longer applies once an opponent is known.
    waitingCounter.text = string.Empty;
    waitingCounter.gameObject.SetActive(false);
    CancelInvoke("UpdateWaitingTime");
  }

  private void HandleOnBackButtonPressed()
  {
    if (GameState.Instance.CurrentScreen == GameState.GameScreen.WaitingScreen)
      CancelDialogMultiplayerWaitingRoom();
  }

  private void ShowToolTipConncectionTime()
  {
    toolTip.SetActive(true);
    // Puts the rolled waiting time into the localized text in place of the literal "20" and starts
    // the countdown at once.
    toolTipText.text = ScriptLocalization.Get("Tipp.0").Replace("20", randomWaitingTime.ToString());
    toolTipAnimator.AnimateIn();
    waitingCounter.gameObject.SetActive(true);
    waitingCounter.text = string.Empty;
    UpdateWaitingTime();
  }

  /// <summary>
  /// Counts down once per second by re-invoking itself, e.g. 27 shows 26 at once, then 25 a second
  /// later. At 0 it hides the counter and stops.
  /// </summary>
  private void UpdateWaitingTime()
  {
    if (randomWaitingTime > 0)
    {
      randomWaitingTime--;
      waitingCounter.text = randomWaitingTime.ToString();
      Invoke("UpdateWaitingTime", 1.0f);
    }
    else
    {
      waitingCounter.gameObject.SetActive(false);
    }
  }

  private void ShowToolTip()
  {
    toolTip.SetActive(true);
    toolTipText.text = ScriptLocalization.Get("Tipp.1");
    toolTipAnimator.AnimateIn();
  }

  private void HideToolTip()
  {
    toolTipAnimator.AnimateOut();
  }

  private void StartRTMGame()
  {
    // Clears leftover timers so that no tooltip or bot start fires after the hand-off.
    CancelInvoke();
    StopAllCoroutines();

    if (OnMultiplayerWaitingRoomChanged != null)
      OnMultiplayerWaitingRoomChanged(false);

    if (OnMultiplayerWaitingRoomPlayerDataArrived != null)
      OnMultiplayerWaitingRoomPlayerDataArrived(false);

    dialogMultiplayerWaitingRoom.SetActive(false);

    GooglePlayMultiplayerManager.Instance.StartRTMGame();
  }

  /// <summary>
  /// Turn-based hand-off. Unlike the real-time path it raises OnMultiplayerPlayerArrived instead of
  /// the player-data event.
  /// </summary>
  private void StartTBMGame()
  {
    CancelInvoke();
    StopAllCoroutines();

    if (OnMultiplayerWaitingRoomChanged != null)
      OnMultiplayerWaitingRoomChanged(false);

    if (OnMultiplayerPlayerArrived != null)
      OnMultiplayerPlayerArrived();

    dialogMultiplayerWaitingRoom.SetActive(false);

    GooglePlayMultiplayerManager.Instance.StartTBMGame();
  }

  /// <summary>
  /// Builds a bot opponent with the opposite team and shows it as a Battle opponent, then starts
  /// the bot match 3 seconds later.
  /// </summary>
  private void PrepareBotGame()
  {
    // Index 0 to 49, used both as the bot id and, cast to BotData.BotPlayers, as its name.
    var randomBotId = Random.Range(0, 50);

    MultiplayerInitPackage package = new MultiplayerInitPackage(
      "0",
      ((BotData.BotPlayers)randomBotId).ToString(),
      randomBotId.ToString(),
      1,
      GameState.Instance.CurrentTeam == GameState.Team.Maya ? GameState.Team.Native : GameState.Team.Maya
    );

    GameState.Instance.SetOtherPlayer(package);

    // Re-initializes the room as a Battle and shows the bot as the opponent.
    OpenDialogMultiplayerWaitingRoom(GameState.GameType.Battle, package);

    // Scheduled after the overload call, which would otherwise cancel it again.
    Invoke("StartBotGame", 3.0f);
  }

  private void StartBotGame()
  {
    CancelInvoke();
    StopAllCoroutines();

    if (OnMultiplayerWaitingRoomChanged != null)
      OnMultiplayerWaitingRoomChanged(false);

    if (OnMultiplayerPlayerArrived != null)
      OnMultiplayerPlayerArrived();

    dialogMultiplayerWaitingRoom.SetActive(false);

    // Leaves the matchmaking room before the bot match, which needs no network room.
    GooglePlayMultiplayerManager.Instance.LeaveRoom();
    GooglePlayMultiplayerManager.Instance.StartBotMultiplayer();
  }

  /// <summary>
  /// Starts the tutorial against the level of GameState's stored other player, without clearing
  /// timers first.
  /// </summary>
  private void StartTutorialGame()
  {
    if (OnMultiplayerWaitingRoomChanged != null)
      OnMultiplayerWaitingRoomChanged(false);

    if (OnMultiplayerPlayerArrived != null)
      OnMultiplayerPlayerArrived();

    dialogMultiplayerWaitingRoom.SetActive(false);

    GooglePlayMultiplayerManager.Instance.StartTutorialMultiplayer(GameState.Instance.OtherPlayer.CurrentLevel);
  }

  private void HandleOnSaveGameLoaded(SaveGame saveGame)
  {
    CurrentSaveGame = saveGame;
  }

  /// <summary>
  /// Only alpha changes; the tint stays white so the image keeps its own colours.
  /// </summary>
  private void FadeInOutBlackBackground(float value)
  {
    opponentBlackFadeOut.color = new Vector4(1.0f, 1.0f, 1.0f, value);
  }

  /// <summary>
  /// Shared setup for every overload that takes a game type: it records the type, reports the room
  /// as open, marks the waiting screen and shows the localized title.
  /// </summary>
  private void InitWaitingRoom(GameState.GameType waitingRoomType)
  {
    CurrentWaitingRoomType = waitingRoomType;

    toolTip.SetActive(false);

    if (OnMultiplayerWaitingRoomChanged != null)
      OnMultiplayerWaitingRoomChanged(true);

    // The back button only cancels the room while this screen value is set.
    GameState.Instance.CurrentScreen = GameState.GameScreen.WaitingScreen;
    GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.MultiplayerWaitingRoom;

    GUIManager.Instance.CloseMainMenu();

    if (waitingRoomType == GameState.GameType.Battle)
      gameTypeText.text = ScriptLocalization.Get("Tower Match");

    if (waitingRoomType == GameState.GameType.Challenge)
    {
      gameTypeText.text = ScriptLocalization.Get("Time Tower");
      resultText.gameObject.SetActive(true);
    }

    // A tutorial shows the same title as a Battle but hides the score line.
    if (waitingRoomType == GameState.GameType.Tutorial)
    {
      gameTypeText.text = ScriptLocalization.Get("Tower Match");
      resultText.gameObject.SetActive(false);
    }

    dialogMultiplayerWaitingRoom.SetActive(true);
  }

  #endregion
}
