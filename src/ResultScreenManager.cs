/*
 * Drives the end-of-match result dialog. It fills in the title, mode and score texts, then runs a
 * timed coroutine for each game mode that moves the shared totem position, shows the dialog and
 * raises static events that other components use for totem, winner and player-detail animations. A
 * result arrives either from DefaultBoard.GameFinished after a live game, or from a clicked result
 * notification or history item. In the second case the result opens as a
 * NetworkChallengeChallenged result and BuildTowers replays the stored moves. The buttons hide the
 * dialog and route by currentFromScreen to the main menu, a new opponent, a rematch or the daily
 * highscore, while rematchCount and isResultSeenBefore carry state from one open to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

// responsible for ResultDialog
public class ResultScreenManager : MonoBehaviour
{
    public static event ResultScreenOpenedAction OnResultScreenOpened; // to hide play button
    public static event ResultScreenChallengeSendAction OnResultScreenChallengeSend; // to hide totem
    public static event ResultScreenEndAnimationAction OnResultScreenEndAnimation; // to activate totem
    public static event ResultScreenAnimatePlayerDetailsAction OnResultScreenAnimatePlayerDetails; // animates the player details (total placed animals, reaction time)
    public static event ResultScreenWinnerAnimationAction OnResultScreenWinnerAnimation; // after player details animation finishes
    public static event PlaceTotemAnimalAction OnPlaceTotemAnimal; // to place animals of other player in NetworkChallengeChallenged mode in their final position
    public static event PowerUpFreezeTotemAction FreezeTotems; // to freeze totems for power up test in NetworkChallengeChallenged mode
    
    public delegate void ResultScreenOpenedAction(bool isOpen);
    public delegate void ResultScreenChallengeSendAction();
    public delegate void ResultScreenEndAnimationAction();
    public delegate void ResultScreenAnimatePlayerDetailsAction();
    public delegate void ResultScreenWinnerAnimationAction(AnimalPlayerSide.Side side);
    public delegate void PlaceTotemAnimalAction(AnimalPlayerSide.Side side, SortAnimal animalToPlace);
    public delegate void PowerUpFreezeTotemAction(PowerUp powerUp);

    /// <summary>
    /// Singleton handle assigned in Awake; if a scene has more than one instance, the last one to
    /// wake wins.
    /// </summary>
    public static ResultScreenManager Instance;
    
    /// <summary>
    /// Root object of the dialog; the open animations, the close buttons and
    /// HandleOnDialogOpenClosed all toggle it.
    /// </summary>
    [SerializeField] private GameObject dialog;
    [SerializeField] private Text resultText;
    [SerializeField] private Text scoreText;
    [SerializeField] private Text gameTypeText;
    [SerializeField] private Image leftAvatarImage;
    [SerializeField] private Image rightAvatarImage;
    [SerializeField] private GameObject leftSide;
    [SerializeField] private GameObject rightSide;
    /// <summary>
    /// Filled with this game's numbers by HandleGameFinished, or with a replayed package by
    /// SetResultData.
    /// </summary>
    [SerializeField] private ResultPlayerDetails resultPlayerDetails;
    
    /// <summary>
    /// Slide-in panels: player details on each side, the time panels (used only in the challenged
    /// animation), and the button bar, which every animation slides in last.
    /// </summary>
    [SerializeField] private PlayerDetailInOut leftSidePlayerDetailInOut;
    [SerializeField] private PlayerDetailInOut rightSidePlayerDetailInOut;
    [SerializeField] private PlayerDetailInOut leftSideTimeInOut;
    [SerializeField] private PlayerDetailInOut rightSideTimeInOut;
    [SerializeField] private PlayerDetailInOut buttonsPlayerDetailInOut;

    [SerializeField] private GameObject buttonRematch;
    [SerializeField] private GameObject buttonNextOpponent;
    [SerializeField] private GameObject buttonDailyHighscore;

    /// <summary>
    /// Overlay whose alpha OpenScreen resets to 0 and the challenger animation raises to 1 through
    /// FadeInOutBlackBackground.
    /// </summary>
    [SerializeField] private Image opponentBlackFadeOut;

    /// <summary>
    /// These three flags are read and written only through the matching public properties at the
    /// end of the class.
    /// </summary>
    private bool setEffectForPlayerDetails;
    private bool setEffectForPlayerReactionTime;
    private bool setEffectForPlayerAnimalCount; //in UnlockFeatureList

    /// <summary>
    /// Mode that the shown result came from. OpenScreen keeps the earlier value when it is called
    /// with Result, so the buttons and the game-type label still follow the real origin after a
    /// reopen.
    /// </summary>
    private GameState.GameScreen currentFromScreen;

    /// <summary>
    /// Replay data of a turn-based result; BuildTowers removes entries from the front of its lists,
    /// so they are empty once a replay has finished.
    /// </summary>
    private MultiplayerTBMFinalPackage tbmPackage;
    
    // True while a result is shown again from history or a notification; its point was given the
    // first time.
    private bool isResultSeenBefore;
    
    /// <summary>
    /// Rematches started in a row from this dialog; logged as a series and set back to zero when
    /// the dialog is closed or the daily highscore is opened. ActionNextOpponent leaves it
    /// unchanged.
    /// </summary>
    private int rematchCount = 0;
    
    public void RequestRematch()
    {
        // Only greys out the button; ResetDialog at the start of each open animation makes it
        // interactable again.
        buttonRematch.GetComponent<Button>().interactable = false;
    }
    
    public void OpenScreen(AnimalPlayerSide.Side sideWhoWon, GameState.GameScreen fromScreen, MultiplayerResultPackage resultPackage)
    {
        // Listeners get true here and false from every button that hides the dialog and from
        // HandleOnDialogOpenClosed.
        if (OnResultScreenOpened != null)
            OnResultScreenOpened(true);

        // Alpha back to zero, so the overlay that the challenger animation fades to black starts
        // hidden on every open.
        opponentBlackFadeOut.color = new Vector4(1, 1, 1, 0);
        
        if (fromScreen != GameState.GameScreen.Result)
        {
            currentFromScreen = fromScreen;
        }

        // Marking the screen as Result is what lets HandleOnDialogOpenClosed and
        // HandleOnBackButtonPressed act on this dialog.
        GameState.Instance.CurrentScreen = GameState.GameScreen.Result;

        // Without an opponent, the teams from the last SetTeams call stay in place.
        if (GameState.Instance.OtherPlayer != null)
            GameState.Instance.SetTeams(GameState.Instance.CurrentTeam, GameState.Instance.OtherPlayer.CurrentTeam);
        
        // Uses currentFromScreen rather than fromScreen, so a reopen from Result still shows the
        // label of the original mode.
        SetGameTypeText(currentFromScreen);
        
        // Cleared first; the branches below that set no score leave it empty.
        scoreText.text = string.Empty;

        // dont show result text when "Play against team" has been questioned with "Not interested in offers from other players right now." in situation section
        if (sideWhoWon == AnimalPlayerSide.Side.None)
        {
            // A cancelled single-player game shows no text at all; every other mode shows the
            // cancel message.
            if (fromScreen != GameState.GameScreen.SinglePlayerGame)
            {
                resultText.text = ScriptLocalization.Get("Game.Canceled");
            }
            else
            {
                resultText.text = string.Empty;
            }
        }
        else
        {
            // or after first time tutorial against bot
            switch (fromScreen)
            {
                // The daily challenge has no opponent tally, so the score line shows the player's
                // time with a seconds suffix instead.
                case GameState.GameScreen.Challenge:
                    resultText.text = ScriptLocalization.Get("Game.Completed");
                    scoreText.text = resultPackage.PlayerTime + " s";
                    break;
                // Tutorial and bot results hide the tally as ? - ? for now; ShowScore writes the
                // real numbers later in the animation.
                case GameState.GameScreen.SinglePlayerGame:
                    RequestRematch();
                    resultText.text = string.Empty;
                    scoreText.text = "? - ?";
                    AnalyticsController.Instance.LogEvent("FinishTutorialMultiplayer");
                    break;
                case GameState.GameScreen.BotGame:
                    RequestRematch();
                    resultText.text = string.Empty;
                    scoreText.text = "? - ?";
                    break;
                // The challenger has only sent a turn, so there is no outcome yet. The <Player>
                // placeholder takes the first space-separated word of the opponent's name, and a
                // generic waiting text is used when no opponent is known.
                case GameState.GameScreen.NetworkChallengeChallenger:
                    if (GameState.Instance.OtherPlayer != null)
                    {
                        string waitForPlayer = ScriptLocalization.Get("WaitFor.Player");
                        waitForPlayer = waitForPlayer.Replace("<Player>", GameState.Instance.OtherPlayer.PlayerName.Split(' ')[0]);
                        resultText.text = waitForPlayer;
                    }
                    else
                    {
                        resultText.text = ScriptLocalization.Get("WaitFor.Challenger");
                    }
                    scoreText.text = "? - ?";
                    break;
                default:
                    // Covers real-time, local and replayed results. The winning side's count is
                    // shown one lower here and ShowScore later writes the full stored tally. For a
                    // tally of 3 - 2 after a left win, this reads 2 - 2 and later becomes 3 - 2.
                    // Mathf.Max keeps a count of 0 from showing as -1.
                    Tuple<int, int> progress = getGameProgressAgainstPlayer(fromScreen);
                        
                    if (sideWhoWon == AnimalPlayerSide.Side.Left)
                    {
                        // With a known opponent the text is win or lose from the local player's
                        // view; without one, as in local play, it names the winning team through
                        // its localized team name.
                        if (GameState.Instance.OtherPlayer != null)
                        {
                            resultText.text = ScriptLocalization.Get("GameResult.Win");
                        }
                        else
                        {
                            String win = ScriptLocalization.Get("Team.Win");
                            win = win.Replace("<Team>", ScriptLocalization.Get(GameState.Instance.LeftTeam.ToString()));
                            resultText.text = win;    
                        }
                    
                        scoreText.text = (Mathf.Max(0, progress.First - 1)) + " - " + progress.Second;
                    }

                    if (sideWhoWon == AnimalPlayerSide.Side.Right)
                    {
                        if (GameState.Instance.OtherPlayer != null)
                        {
                            resultText.text = ScriptLocalization.Get("GameResult.Lose");
                        }
                        else
                        {
                            String win = ScriptLocalization.Get("Team.Win");
                            win = win.Replace("<Team>", ScriptLocalization.Get(GameState.Instance.RightTeam.ToString()));
                            resultText.text = win;    
                        }
                        
                        scoreText.text = progress.First + " - " + (Mathf.Max(0, progress.Second - 1));
                    }

                    if (sideWhoWon == AnimalPlayerSide.Side.Middle)
                    {
                        resultText.text = ScriptLocalization.Get("GameResult.Draw");
                        scoreText.text = progress.First + " - " + progress.Second; // not changed in between
                    }
                    break;
            }
        }
        
        // StartCoroutine runs the coroutine at once up to its first yield, so ResetDialog has
        // already run when this method returns.
        StartCoroutine(PlayAnimateResultScreen(sideWhoWon, fromScreen));
    }

    // closed via x / back button
    // or after game tutorial against bot and rematch has been declined
    public void ActionCloseScreen()
    {
        // Stops every coroutine of this component, which ends the open animation, a pending winner
        // event and a running tower replay before the main menu takes over.
        StopAllCoroutines();
        
        if (OnResultScreenOpened != null)
            OnResultScreenOpened(false);
        
        dialog.SetActive(false);
        
        GooglePlayMultiplayerManager.Instance.OpenMainMenu();
        
        if (rematchCount > 0)
        {
            // The event name ends with the mode, for example RematchSeriesCountLocalMultiplayer,
            // so each mode's series is counted separately.
            AnalyticsController.Instance.LogEvent("RematchSeriesCount" + currentFromScreen, "Count", rematchCount.ToString());  
        }
        rematchCount = 0;
    }
    
    // next action depends on where result dialog was called from
    public void ActionNextOpponent()
    {
        // As on close, the result animation or replay must not go on into the next game.
        StopAllCoroutines();
        
        if (OnResultScreenOpened != null)
            OnResultScreenOpened(false);
        
        dialog.SetActive(false);
        
        // Both turn-based challenge sides start a new quick challenge, real-time and bot games
        // start a new quick game, and local play starts a new local game. Any other mode, such as
        // Challenge or SinglePlayerGame, returns to the main menu without an analytics event.
        switch (currentFromScreen)
        {
            case GameState.GameScreen.NetworkChallengeChallenger:
            case GameState.GameScreen.NetworkChallengeChallenged:
                GooglePlayMultiplayerManager.Instance.CreateChallengeQuickPlayerGame();
                AnalyticsController.Instance.LogEvent("NextOpponent","Mode", currentFromScreen.ToString());
                break;
            case GameState.GameScreen.NetworkRealTimeMultiplayer:
            case GameState.GameScreen.BotGame:
                GooglePlayMultiplayerManager.Instance.CreateQuickGame();
                AnalyticsController.Instance.LogEvent("NextOpponent","Mode", currentFromScreen.ToString());
                break;
            case GameState.GameScreen.LocalMultiplayer:
                GooglePlayMultiplayerManager.Instance.CreateLocalMultiplayer();
                AnalyticsController.Instance.LogEvent("NextOpponent","Mode", currentFromScreen.ToString());
                break;
            default:
                GooglePlayMultiplayerManager.Instance.OpenMainMenu();
                break;
        }
    }
    
    public void ActionRematch()
    {
        // to trigger analytics duration RematchTime 
        byte[] data = System.BitConverter.GetBytes(500);
        // Broadcasts a four-byte integer, as BitConverter produces it in machine byte order,
        // reliably to all real-time peers; this runs for every mode, including those that then
        // only open the main menu.
        SA_Singleton<GooglePlayRTM>.instance.SendDataToAll(data, GP_RTM_PackageType.RELIABLE);
        
        StopAllCoroutines();
        
        if (OnResultScreenOpened != null)
            OnResultScreenOpened(false);
        
        dialog.SetActive(false);
        
        DebugController.Log("Came from: " + currentFromScreen);
        
        // A rematch targets the same opponent. Turn-based modes open a new match with the stored
        // opponent id, so OtherPlayer must be set there. Real-time mode requests a quick game with
        // that id and falls back to the main menu when no opponent is known. Each branch that
        // starts a game adds one to rematchCount.
        switch (currentFromScreen)
        {
            case GameState.GameScreen.NetworkChallengeChallenger:
            case GameState.GameScreen.NetworkChallengeChallenged:
                // One-element invitee array that holds only the stored opponent's id.
                string[] player = new string[1];
                player[0] = GameState.Instance.OtherPlayer.PlayerId;
                SA_Singleton<GooglePlayTBM>.instance.CreateMatch(1, 1, player);
                AnalyticsController.Instance.LogEvent("Rematch","Mode", currentFromScreen.ToString());
                rematchCount++;
                break;
            case GameState.GameScreen.NetworkRealTimeMultiplayer:
                if (GameState.Instance.OtherPlayer != null)
                {
                    DebugController.Log(GameState.Instance.OtherPlayer.PlayerId + " vs " + SA_Singleton<GooglePlayManager>.instance.player.playerId);
                    GooglePlayMultiplayerManager.Instance.CreateQuickGame(GameState.Instance.OtherPlayer.PlayerId);
                    AnalyticsController.Instance.LogEvent("Rematch","Mode", currentFromScreen.ToString());
                    rematchCount++;
                }
                else
                {
                    DebugController.Log("ActionRematch GameState.Instance.OtherPlayer is null");
                    GooglePlayMultiplayerManager.Instance.OpenMainMenu();
                }
                break;
            case GameState.GameScreen.LocalMultiplayer:
                GooglePlayMultiplayerManager.Instance.CreateLocalMultiplayer();                
                AnalyticsController.Instance.LogEvent("Rematch","Mode", currentFromScreen.ToString());
                rematchCount++;
                break;
            default:
                GooglePlayMultiplayerManager.Instance.OpenMainMenu();
                break;
        }
    }
    
    // in Challenge mode
    public void ActionOpenDailyHighscore()
    {
        if (OnResultScreenOpened != null)
            OnResultScreenOpened(false);
        
        dialog.SetActive(false);
        
        // The daily highscore is opened through both the multiplayer manager and the GUI manager;
        // the rematch series is then closed out the same way as in ActionCloseScreen.
        GooglePlayMultiplayerManager.Instance.OpenDailyHighscore();
        GUIManager.Instance.OpenDailyHighscore(false);
        
        if (rematchCount > 0)
        {
            AnalyticsController.Instance.LogEvent("RematchSeriesCount" + currentFromScreen, "Count", rematchCount.ToString());  
        }
        rematchCount = 0;
    }
    
    private void Awake ()
    {
        Instance = this;
    }
    
    private void SetGameTypeText(GameState.GameScreen fromScreen)
    {
        // Maps the mode to one of three localized labels; any mode not listed keeps the previous
        // label and only logs a warning.
        switch (fromScreen)
        {
            case GameState.GameScreen.Challenge:
                gameTypeText.text = ScriptLocalization.Get("Daily Challenge");
                break;
            case GameState.GameScreen.NetworkChallengeChallenger:
            case GameState.GameScreen.NetworkChallengeChallenged:
                gameTypeText.text = ScriptLocalization.Get("Time Tower");
                break;
            case GameState.GameScreen.LocalMultiplayer:
            case GameState.GameScreen.NetworkRealTimeMultiplayer:
            case GameState.GameScreen.SinglePlayerGame:
            case GameState.GameScreen.BotGame:
                gameTypeText.text = ScriptLocalization.Get("Match Tower");
                break;
            default:
                Debug.LogWarning("ToDo: add game mode " + fromScreen);
                break;
        }
    }
    
    private void ShowLevelProgressBar(AnimalPlayerSide.Side sideWhoWon, GameState.GameScreen fromScreen)
    {
           // Its only effect is adding one to GameState's CurrentPointsInThisRound. Both callers
           // in PlayAnimateResultScreen already call it only after a Left win, and the check below
           // repeats that test.
           if (fromScreen == GameState.GameScreen.NetworkChallengeChallenged || 
               fromScreen == GameState.GameScreen.NetworkChallengeChallenger || 
               fromScreen == GameState.GameScreen.NetworkRealTimeMultiplayer || 
               fromScreen == GameState.GameScreen.BotGame)
           {
               if (sideWhoWon == AnimalPlayerSide.Side.Left && !isResultSeenBefore)
               {
                   // Points are only added for a Left win in the network or bot modes, and only
                   // the first time a result is shown.
                   GameState.Instance.CurrentPointsInThisRound++;
               }
           }
    }
    
    // used for text and "start tower animation with delay"
    private Tuple<int, int> getGameProgressAgainstPlayer(GameState.GameScreen fromScreen)
    {
        // Starts from the local win/lose tally. For real-time games it swaps in the battle
        // history, and for challenge games the challenge history, kept for the opponent's id when
        // an opponent is set and has an entry; otherwise the local tally stays. First is the left
        // count and Second the right, as the score text shows them.
        Tuple<int, int> progress = GameState.Instance.WinLoseBattleLocal;
        if (fromScreen == GameState.GameScreen.NetworkRealTimeMultiplayer && GameState.Instance.OtherPlayer != null)
        {
            if (GameState.Instance.CurrentSaveGame.WinLoseBattleAgainstPlayerIdHistory.ContainsKey(GameState.Instance.OtherPlayer.PlayerId))
                progress = GameState.Instance.CurrentSaveGame.
                    WinLoseBattleAgainstPlayerIdHistory[GameState.Instance.OtherPlayer.PlayerId];
        }
        if (fromScreen == GameState.GameScreen.NetworkChallengeChallenger || fromScreen == GameState.GameScreen.NetworkChallengeChallenged)
        {
            if (GameState.Instance.OtherPlayer != null &&
                GameState.Instance.CurrentSaveGame.WinLoseChallengeAgainstPlayerIdHistory.ContainsKey(
                    GameState.Instance.OtherPlayer.PlayerId))
                progress = GameState.Instance.CurrentSaveGame.
                    WinLoseChallengeAgainstPlayerIdHistory[GameState.Instance.OtherPlayer.PlayerId];
        }
        return progress;
    }
    
    private void ResetDialog()
    {
        dialog.SetActive(false);
        buttonRematch.SetActive(true);
        buttonNextOpponent.SetActive(true);
        buttonRematch.GetComponent<Button>().interactable = true;
        // The daily highscore button is hidden by default; only the Challenge timeline shows it.
        buttonDailyHighscore.SetActive(false);
        leftSide.SetActive(true);
        rightSide.SetActive(true);
    }
    
    /// <summary>
    /// Timeline for each mode. Each case moves the totem through GameState.CurrentTotemPosition,
    /// waits, shows the dialog, and then reveals score, winner, player details and buttons in a
    /// fixed order. The times below are counted from the start. The close and next buttons cut the
    /// timeline short through StopAllCoroutines.
    /// </summary>
    private IEnumerator PlayAnimateResultScreen(AnimalPlayerSide.Side sideWhoWon, GameState.GameScreen fromScreen)
    {
        // Every open starts from a hidden dialog with the default buttons and both side panels
        // shown, before any mode hides or shows its own.
        ResetDialog();
        
        switch (fromScreen)
        {
            // Local and tutorial games: the dialog opens at 2.5 s and ShowScore runs with a delay,
            // so the winner event fires at 3.5 s. Details slide in at 3.0 s and the buttons at 4.0
            // s. The detail panels move only if something listens to
            // OnResultScreenAnimatePlayerDetails.
            case GameState.GameScreen.LocalMultiplayer:
            case GameState.GameScreen.SinglePlayerGame:
                
                GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Result;
                
                yield return new WaitForSeconds(1.5f);
           
                GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Multiplayer;
                
                yield return new WaitForSeconds(1.0f);
                
                if (OnResultScreenEndAnimation != null)
                    OnResultScreenEndAnimation();
                
                dialog.SetActive(true);

                // Neither local nor tutorial play offers a rematch or a next opponent.
                if (fromScreen == GameState.GameScreen.LocalMultiplayer)
                {
                    buttonNextOpponent.SetActive(false);
                    buttonRematch.SetActive(false);
                }

                if (fromScreen == GameState.GameScreen.SinglePlayerGame)
                {
                    buttonNextOpponent.SetActive(false);
                    buttonRematch.SetActive(false);
                }
            
                ShowScore(fromScreen, sideWhoWon, true);
                
                yield return new WaitForSeconds(0.5f);
                
                if (OnResultScreenAnimatePlayerDetails != null)
                {
                    leftSidePlayerDetailInOut.AnimateIn();
                    rightSidePlayerDetailInOut.AnimateIn();
                    
                    OnResultScreenAnimatePlayerDetails();
                }
                
                yield return new WaitForSeconds(1.0f);
                
                buttonsPlayerDetailInOut.AnimateIn();
                
                break;
                
            // Daily challenge: there is no ShowScore call and so no winner event, and the score
            // text keeps the time set by OpenScreen and only gets a punch. The side panels are
            // hidden, only the daily highscore button is added, and the buttons slide in at 2.0 s.
            case GameState.GameScreen.Challenge:
                
                GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.ResultMiddle;
                
                yield return new WaitForSeconds(1.5f);

                GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Challenge;

                buttonRematch.SetActive(false);
                buttonNextOpponent.SetActive(false);
                buttonDailyHighscore.SetActive(true);
                
                leftSide.SetActive(false);
                rightSide.SetActive(false);
                
                dialog.SetActive(true);
                
                iTween.PunchScale(scoreText.gameObject, new Vector3(2, 1, 0), 1);

                yield return new WaitForSeconds(0.5f);
                
                buttonsPlayerDetailInOut.AnimateIn();
                
                break;

            // Challenger after sending a turn: OnResultScreenChallengeSend fires at once. At 1.5 s
            // the overlay fades to black over 0.5 s, the dialog opens at 2.5 s with rematch
            // hidden, the left details come at 3.5 s and the buttons at 4.0 s. No score or winner
            // is shown, which matches the waiting text from OpenScreen.
            case GameState.GameScreen.NetworkChallengeChallenger:
                
                GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.ResultMiddle;

                if (OnResultScreenChallengeSend != null)
                    OnResultScreenChallengeSend();
                
                yield return new WaitForSeconds(1.5f);
                
                GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Multiplayer;
                
                // iTween calls FadeInOutBlackBackground by name on each update with values from
                // the current alpha up to 1.
                iTween.ValueTo(opponentBlackFadeOut.gameObject, iTween.Hash("from", opponentBlackFadeOut.color.a, "to", 1.0f, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f, "onupdate", "FadeInOutBlackBackground", "onupdatetarget", this.gameObject));
                
                yield return new WaitForSeconds(1.0f);
                
                if (OnResultScreenEndAnimation != null)
                    OnResultScreenEndAnimation();
                
                buttonDailyHighscore.SetActive(false);
                buttonRematch.SetActive(false);
                
                dialog.SetActive(true);
                
                yield return new WaitForSeconds(1.0f);
                
                if (OnResultScreenAnimatePlayerDetails != null)
                {
                    leftSidePlayerDetailInOut.AnimateIn();
                    
                    OnResultScreenAnimatePlayerDetails();
                }
                
                yield return new WaitForSeconds(0.5f);
                
                buttonsPlayerDetailInOut.AnimateIn();
                
                break;
                
            // Challenged side, also used for replays from notifications: the dialog and time
            // panels appear at 2.5 s and ShowScore runs at 3.5 s with an immediate winner event. A
            // Left win then adds a point and waits 2.5 s more, so the details come at 8.0 s
            // instead of 5.5 s, with the buttons 0.5 s later.
            case GameState.GameScreen.NetworkChallengeChallenged:
                
                // this is final position for all initial placed towers which should always be less than 0.9s
                GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Result;
                
                yield return new WaitForSeconds(1.5f);
                
                // totem will slide in -> place tower animals from net
                GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Multiplayer;
                
                yield return new WaitForSeconds(1.0f);
                
                if (OnResultScreenEndAnimation != null)
                    OnResultScreenEndAnimation();
                
                // first half will show wins in "Play against team"
                buttonDailyHighscore.SetActive(false);
                buttonRematch.SetActive(true);
                
                dialog.SetActive(true);
                
                // left half (positive value)
                leftSideTimeInOut.AnimateIn();
                
                // right half (negative value)
                rightSideTimeInOut.AnimateIn();
                
                yield return new WaitForSeconds(1.0f);
                
                ShowScore(fromScreen, sideWhoWon);
                
                yield return new WaitForSeconds(1f);
                
                if (sideWhoWon == AnimalPlayerSide.Side.Left)
                {
                    ShowLevelProgressBar(sideWhoWon, fromScreen);
                    
                    yield return new WaitForSeconds(2.5f);    
                }

                yield return new WaitForSeconds(1.0f);
                
                if (OnResultScreenAnimatePlayerDetails != null)
                {
                    leftSidePlayerDetailInOut.AnimateIn();
                    rightSidePlayerDetailInOut.AnimateIn();
                    
                    OnResultScreenAnimatePlayerDetails();    
                }

                yield return new WaitForSeconds(0.5f);
                
                buttonsPlayerDetailInOut.AnimateIn();
                
                break;
            
            // Bot and real-time games: the dialog opens at 2.5 s and ShowScore runs at 5.0 s.
            // Details come at 6.0 s, or at 8.5 s after a Left win with its added point, and the
            // buttons 0.5 s after the details.
            case GameState.GameScreen.BotGame:
            case GameState.GameScreen.NetworkRealTimeMultiplayer:
                
                GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Result;

                yield return new WaitForSeconds(1.5f);
                
                GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Multiplayer;
                
                yield return new WaitForSeconds(1.0f);
                
                if (OnResultScreenEndAnimation != null)
                    OnResultScreenEndAnimation();
                
                dialog.SetActive(true);
                // ResetDialog re-enabled the rematch button that OpenScreen greyed out, so bot
                // games grey it out again here.
                if (fromScreen == GameState.GameScreen.BotGame)
                {
                    RequestRematch();
                }
                
                yield return new WaitForSeconds(0.5f);
                
                yield return new WaitForSeconds(2.0f);
                
                ShowScore(fromScreen, sideWhoWon);
                
                yield return new WaitForSeconds(1f);

                if (sideWhoWon == AnimalPlayerSide.Side.Left)
                {
                    ShowLevelProgressBar(sideWhoWon, fromScreen);
                    
                    yield return new WaitForSeconds(2.5f);    
                }
                
                DebugController.Log("### NetworkChallengeChallenged");
                if (OnResultScreenAnimatePlayerDetails != null)
                {
                    leftSidePlayerDetailInOut.AnimateIn();
                    rightSidePlayerDetailInOut.AnimateIn();
                    
                    OnResultScreenAnimatePlayerDetails();    
                }

                yield return new WaitForSeconds(0.5f);
                
                buttonsPlayerDetailInOut.AnimateIn();
                
                break;
            default:
                Debug.LogWarning("ToDo: add animation for " + fromScreen);
                break;
        }
    }

    private void ShowScore(GameState.GameScreen fromScreen, AnimalPlayerSide.Side side, bool effectWithDelay = false)
    {
        // The top banner ad is shown only when no tutorial text is up and both the ad controller
        // and its banner exist.
        if(!DialogTutorialMask.Instance.TutorialTextIsShown() && GoogleMobileAdsController.Instance != null && GoogleMobileAdsController.Instance.BannerViewTop != null)
            GoogleMobileAdsController.Instance.BannerViewTop.Show();
        
        Tuple<int, int> progress = getGameProgressAgainstPlayer(fromScreen);

        // Overwrites whatever OpenScreen wrote with the full stored tally.
        scoreText.text = progress.First + " - " + progress.Second;
        iTween.PunchScale(scoreText.gameObject, new Vector3(2, 1, 0), 1);
        
        // The winner event runs in its own coroutine after 0 s, or 1 s with effectWithDelay, so
        // the caller's timeline keeps going meanwhile.
        if (!effectWithDelay)
        {
            StartCoroutine(StartWinnerAnimation(side, 0));
        }
        else
        {
            StartCoroutine(StartWinnerAnimation(side, 1f));
        }
    }
    
    private IEnumerator StartWinnerAnimation(AnimalPlayerSide.Side side, float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (OnResultScreenWinnerAnimation != null)
            OnResultScreenWinnerAnimation(side);
    }
    
    private void OnEnable()
    {
        // All these are static events, so OnDisable must remove the same handlers or a disabled
        // manager would still receive them.
        DefaultBoard.GameFinished += HandleGameFinished; // also called in SinglePlayer mode
        DialogManager.OnDialogOpenClosed += HandleOnDialogOpenClosed;
        BackButtonController.OnBackButtonPressed += HandleOnBackButtonPressed;
        ResultNotificationItemData.OnResultNotificationClicked += HandleOnResultNotificationClicked;
        HistoryItem.OnResultNotificationClicked += HandleOnResultNotificationClicked;
    }

    private void OnDisable()
    {
        DefaultBoard.GameFinished -= HandleGameFinished;
        DialogManager.OnDialogOpenClosed -= HandleOnDialogOpenClosed;
        BackButtonController.OnBackButtonPressed -= HandleOnBackButtonPressed;
        ResultNotificationItemData.OnResultNotificationClicked -= HandleOnResultNotificationClicked;
        HistoryItem.OnResultNotificationClicked -= HandleOnResultNotificationClicked;
    }
    
    // result package is null in single player mode
    private void HandleGameFinished(AnimalPlayerSide.Side sideWhoWon, MultiplayerResultPackage resultPackage)
    {
        // Returns before any analytics or UI work, so no result screen opens for a game that has
        // no package.
        if (resultPackage == null)
            return;
        
        // true here for a live game, against false for a replayed result in SetResultData.
        resultPlayerDetails.SetPlayerDetails(resultPackage, true);
        
        LogAnalyticsGameResult(sideWhoWon, GameState.Instance.CurrentScreen, resultPackage);
        
        LogAnalyticsTimedEvent(GameState.Instance.CurrentScreen);

        // A fresh result always counts, so a Left win adds a point during the animation.
        isResultSeenBefore = false;
        OpenScreen(sideWhoWon, GameState.Instance.CurrentScreen, resultPackage);
    }
    
    private void HandleOnDialogOpenClosed(bool isOpen)
    {
        // While the result screen is current, another dialog opening hides this one and tells
        // listeners it closed; when that dialog closes, this one shows again and the buttons slide
        // back in. Both branches also require a listener on OnResultScreenOpened, so with none
        // nothing changes.
        if (isOpen) 
        {
            if (GameState.Instance.CurrentScreen == GameState.GameScreen.Result && OnResultScreenOpened != null)
            {
                OnResultScreenOpened(false);
                dialog.SetActive(false);
            }
        } 
        else 
        {
            if (GameState.Instance.CurrentScreen == GameState.GameScreen.Result && OnResultScreenOpened != null) 
            {
                OnResultScreenOpened(true);
                dialog.SetActive(true);
                buttonsPlayerDetailInOut.AnimateIn();
            }
        }
    }

    private void HandleOnBackButtonPressed()
    {
        // Back acts only while the result screen is current.
        if (GameState.Instance.CurrentScreen == GameState.GameScreen.Result)
        {
            ActionCloseScreen();
        }
    }
    
    private void FadeInOutBlackBackground(float value)
    {
        // Its name is passed to iTween as the onupdate callback, so renaming it stops the fade.
        opponentBlackFadeOut.color = new Vector4(1, 1, 1, value);
    }
    
    private void HandleOnResultNotificationClicked(MatchResult matchResult)
    {
        // Reopens a stored turn-based result.
        SoundController.Instance.PlayTimeTowerScreenSound();

        // The seen flag is read before it is set, so only the first viewing adds a point for a
        // win.
        isResultSeenBefore = matchResult.IsResultSeen;
        matchResult.IsResultSeen = true;

        GameState.Instance.OtherPlayer = matchResult.OtherPlayer;

        AnimalPlayerSide.Side sideWhoWon;

        // Win maps to Left, Loss to Right, and any other value to a draw in the middle.
        switch (matchResult.Result)
        {
            case GameState.WinLose.Win:
                sideWhoWon = AnimalPlayerSide.Side.Left;
                break;
            case GameState.WinLose.Loss:
                sideWhoWon = AnimalPlayerSide.Side.Right;
                break;
            default:
                sideWhoWon = AnimalPlayerSide.Side.Middle;
                break;
        }

        // matchResult.OtherPlayer must be set; its team becomes the right-hand team.
        GameState.Instance.SetTeams(GameState.Instance.CurrentTeam, matchResult.OtherPlayer.CurrentTeam);
        // Opens with an empty package and the challenged mode. SetResultData runs after this, so
        // the open animation and the tower replay run side by side, and the replay's first step
        // comes 1 s in.
        OpenScreen(sideWhoWon, GameState.GameScreen.NetworkChallengeChallenged, new MultiplayerResultPackage());

        if (matchResult is MatchTBMResult)
        {
            SetResultData(((MatchTBMResult)matchResult).TBMFinalPackage);
        }
    }
    
    private void SetResultData(MultiplayerTBMFinalPackage tbmFinalPackage)
    {
        resultPlayerDetails.SetPlayerDetails(tbmFinalPackage.ResultPackage, false);
        
        // Kept in a field because BuildTowers reads it across yields.
        tbmPackage = tbmFinalPackage;
        
        StartCoroutine(BuildTowers());
    }
    
    private IEnumerator BuildTowers()
    {
        // Moves of both players and power-ups are merged into one sorted list of timestamps; each
        // timestamp becomes one playback step.
        int playbackTime = 0;

        List<int> times = new List<int>();
        foreach(Tuple<int, int> t in tbmPackage.TimeAnimalWasMovedByPlayer)
        {
            times.Add(t.First);
        }
        foreach (Tuple<int, int> t in tbmPackage.TimePowerUpUsedByPlayer)
        {
            times.Add(t.First);
        }

        foreach (Tuple<int, int> t in tbmPackage.TimeAnimalWasMovedByOtherPlayer)
        {
            times.Add(t.First);
        }

        foreach (Tuple<int, int> t in tbmPackage.TimePowerUpUsedByOtherPlayer)
        {
            times.Add(t.First);
        }

        times.Sort();

        yield return new WaitForSeconds(1f);

        // At each step, every entry at or before that time is played from the front of each list,
        // so each list must be sorted by time. For own moves at 2 and 5 and the other player's at
        // 3, the steps are 2, 3, 5, each placing one animal one second apart. Equal timestamps add
        // steps that find nothing left but still wait.
        for (int i = 0; i < times.Count; i++)
        {
            playbackTime = times[i];
            // Entries of the Player lists go to the Right side and those of the OtherPlayer lists
            // go to the Left.
            while (tbmPackage.TimeAnimalWasMovedByPlayer.Count > 0 && tbmPackage.TimeAnimalWasMovedByPlayer[0].First <= playbackTime)
            {
                // Second is an index into AnimalsManager.ResourcesAnimalsWeight; that entry's
                // SortAnimal is marked not alive before it is handed to OnPlaceTotemAnimal.
                SortAnimal otherPlayerAnimal = AnimalsManager.ResourcesAnimalsWeight[
                    tbmPackage.TimeAnimalWasMovedByPlayer[0].Second].GetComponent<SortAnimal>();
                otherPlayerAnimal.IsAlive = false;
                OnPlaceTotemAnimal(AnimalPlayerSide.Side.Right, otherPlayerAnimal);
                tbmPackage.TimeAnimalWasMovedByPlayer.RemoveAt(0);
            }

            while (tbmPackage.TimePowerUpUsedByPlayer.Count > 0 && tbmPackage.TimePowerUpUsedByPlayer[0].First <= playbackTime)
            {
                PowerUp pu = new PowerUp();
                // Power-ups are rebuilt from their stored type number; only Freeze raises
                // FreezeTotems, and every other type is removed without an effect.
                pu.PowerType = (PowerUp.PowerUpType) (tbmPackage.TimePowerUpUsedByPlayer[0].Second);
                pu.PlayerSide = AnimalPlayerSide.Side.Right;

                switch (pu.PowerType)
                {
                    case PowerUp.PowerUpType.Freeze:
                        if (FreezeTotems != null)
                            FreezeTotems.Invoke(pu);
                        break;
                }

                tbmPackage.TimePowerUpUsedByPlayer.RemoveAt(0);
            }
            

            while (tbmPackage.TimeAnimalWasMovedByOtherPlayer.Count > 0 && tbmPackage.TimeAnimalWasMovedByOtherPlayer[0].First <= playbackTime)
            {
                SortAnimal otherPlayerAnimal = AnimalsManager.ResourcesAnimalsWeight[
                    tbmPackage.TimeAnimalWasMovedByOtherPlayer[0].Second].GetComponent<SortAnimal>();
                otherPlayerAnimal.IsAlive = false;
                OnPlaceTotemAnimal(AnimalPlayerSide.Side.Left, otherPlayerAnimal);
                tbmPackage.TimeAnimalWasMovedByOtherPlayer.RemoveAt(0);
            }

            while (tbmPackage.TimePowerUpUsedByOtherPlayer.Count > 0 && tbmPackage.TimePowerUpUsedByOtherPlayer[0].First <= playbackTime)
            {
                PowerUp pu = new PowerUp();
                pu.PowerType = (PowerUp.PowerUpType) (tbmPackage.TimePowerUpUsedByOtherPlayer[0].Second);
                pu.PlayerSide = AnimalPlayerSide.Side.Left;

                switch (pu.PowerType)
                {
                    case PowerUp.PowerUpType.Freeze:
                        if (FreezeTotems != null)
                            FreezeTotems.Invoke(pu);
                        break;
                }

                tbmPackage.TimePowerUpUsedByOtherPlayer.RemoveAt(0);
            }

            // One second per step, whether or not anything was due.
            yield return new WaitForSeconds(1f);
        }
    }
    
    private void LogAnalyticsGameResult(AnimalPlayerSide.Side sideWhoWon, GameState.GameScreen fromScreen, MultiplayerResultPackage resultPackage)
    {
        // Only real-time and challenged results are logged.
        if (fromScreen != GameState.GameScreen.NetworkRealTimeMultiplayer && fromScreen != GameState.GameScreen.NetworkChallengeChallenged)
            return;
        
        if(sideWhoWon == AnimalPlayerSide.Side.Left)
        {
            AnalyticsController.Instance.LogEvent("GameResultWin","Mode", fromScreen.ToString());
        }
        
        if(sideWhoWon == AnimalPlayerSide.Side.Right)
        {
            AnalyticsController.Instance.LogEvent("GameResultLose","Mode", fromScreen.ToString());
        }
        
        if(sideWhoWon == AnimalPlayerSide.Side.Middle)
        {
            AnalyticsController.Instance.LogEvent("GameResultDraw","Mode", fromScreen.ToString());
        }
        
        // Absolute gap between the two reaction times as an integer; for example, 320 and 450 give
        // 130, logged under an event name that ends with the mode.
        int reactionTimeDifference = Convert.ToInt32(Math.Abs(resultPackage.PlayerReactionTime - resultPackage.OtherPlayerReactionTime));
        AnalyticsController.Instance.LogEvent("ReactionTimeDifference" + fromScreen, "ReactionTimeDifference", reactionTimeDifference.ToString(), false);
    }

    private void LogAnalyticsTimedEvent(GameState.GameScreen fromScreen)
    {
        // Ends the duration timer that matches the mode, and modes not listed end none.
        // HandleGameFinished is the only caller, so results reopened from notifications end no
        // timer.
        switch (fromScreen)
        {
            case GameState.GameScreen.LocalMultiplayer:
                AnalyticsController.Instance.LogEndTimedEvent("LocalMatchDuration");
                break;
            case GameState.GameScreen.NetworkRealTimeMultiplayer:
                AnalyticsController.Instance.LogEndTimedEvent("TowerMatchDuration");
                break;
            case GameState.GameScreen.NetworkChallengeChallenged:
            case GameState.GameScreen.NetworkChallengeChallenger:
                AnalyticsController.Instance.LogEndTimedEvent("TimeTowerDuration");
                break;
            case GameState.GameScreen.MatchGame:
                AnalyticsController.Instance.LogEndTimedEvent("TutorialMatchGameDuration");
                break;
            case GameState.GameScreen.SinglePlayerGame:
                AnalyticsController.Instance.LogEndTimedEvent("TutorialAIMultiplayerDuration");
                break;
            case GameState.GameScreen.WeightGame:
                AnalyticsController.Instance.LogEndTimedEvent("TutorialWeightGameDuration");
                break;
        }
    }
    
    /// <summary>
    /// Plain get/set wrappers over the three effect flags declared near the top.
    /// </summary>
    public bool SetEffectForPlayerDetails
    {
        get
        {
            return setEffectForPlayerDetails;
        }
        set
        {
            setEffectForPlayerDetails = value;
        }
    }

    public bool SetEffectForPlayerReactionTime
    {
        get
        {
            return setEffectForPlayerReactionTime;
        }
        set
        {
            setEffectForPlayerReactionTime = value;
        }
    }
    
    public bool SetEffectForPlayerAnimalCount
    {
        get
        {
            return setEffectForPlayerAnimalCount;
        }
        set
        {
            setEffectForPlayerAnimalCount = value;
        }
    }
}
