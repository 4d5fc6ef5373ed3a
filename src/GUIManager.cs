/*
 * Switches the main menu between its screens by activating one screen object and deactivating the
 * others. Each switch is recorded in GameState's CurrentScreen and CurrentTotemPosition, so
 * listeners of GameState's events react to it. Button taps advance a highlight index kept in the
 * save game, and InitButtonAnimation pulses the button that index points to whenever the main menu
 * screen opens. Start opens the menu if a save is already loaded. Back-button presses, save loads
 * and screen changes arrive through static events subscribed in OnEnable and released in
 * OnDisable. Game modes start through GooglePlayMultiplayerManager after an analytics event is
 * logged.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIManager : MonoBehaviour {

    #region Singleton

    /// <summary>
    /// Assigned in Start rather than Awake, so it is still null for any code that reads it before
    /// this component's Start has run.
    /// </summary>
    public static GUIManager Instance;

    #endregion Singleton

    //
    // Peronal Data
    //
    #region Member

    // Main Menu
    // ------------------
    public GameObject MainMenuCanvas;
    public GameObject ScreenMultiplayer;
    public GameObject ScreenSingleplayer;
    public GameObject ScreenMainMenu;
    public GameObject ScreenDailyHighscore;
    public GameObject ScreenOptions;
    public GameObject ScreenNewsfeed;
    public GameObject ScreenChooseTribe;
    public GameObject LogoImage;
    public GameObject Teams;
    public GameObject Newsfeed;
    public GameObject PlayButton;
    public GameObject BattleButton;
    public GameObject HighscoreButton;
    /// <summary>
    /// Held as a Button rather than a GameObject so its interactable flag can be switched on when a
    /// save game loads; the animation code reaches its object through gameObject.
    /// </summary>
    public Button NetworkMultiplayerButton;

    #endregion Member

    //
    // Public Methods
    //
    #region Public Methods

    public void OpenMainMenu() {
        // The canvas must be on first, because StopButtonAnimation, reached through
        // OpenScreenMainMenu, only stops buttons that are active in the hierarchy, which they
        // cannot be while their canvas is off.
        MainMenuCanvas.SetActive(true);
        OpenScreenMainMenu();
    }

    /// <summary>
    /// Tapping Battle advances the highlight only if it currently points at BattleButton. For
    /// example, HighlightButtonIndex 1 becomes 2, so the next main menu visit pulses the highscore
    /// button.
    /// </summary>
    public void OpenScreenMultiplayer() {
        IncreaseHighlightButtonIndex((int)TapButtonIndex.BattleButton);
        GameState.Instance.CurrentScreen = GameState.GameScreen.MenuMultiplayer;
        GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.OffScreen;

        Newsfeed.SetActive(false);
        LogoImage.SetActive(false);
        Teams.SetActive(false);
        ScreenMainMenu.SetActive(false);
        ScreenChooseTribe.SetActive(false);
        ScreenOptions.SetActive(false);
        ScreenSingleplayer.SetActive(false);
        ScreenMultiplayer.SetActive(true);
    }

    /// <summary>
    /// Records the same screen state as the multiplayer screen, MenuMultiplayer, so back-button
    /// handling and GameState's banner logic treat both alike; unlike OpenScreenMultiplayer, it
    /// leaves the highlight index unchanged.
    /// </summary>
    public void OpenScreenSingleplayer() {        
        GameState.Instance.CurrentScreen = GameState.GameScreen.MenuMultiplayer;
        GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.OffScreen;

        Newsfeed.SetActive(false);
        LogoImage.SetActive(false);
        Teams.SetActive(false);
        ScreenMainMenu.SetActive(false);
        ScreenChooseTribe.SetActive(false);
        ScreenOptions.SetActive(false);
        ScreenMultiplayer.SetActive(false);
        ScreenSingleplayer.SetActive(true);
    }

    public void OpenScreenMainMenu() {

        // The totem stays in its loading position until a save game exists and reports IsLoaded.
        if (GameState.Instance.CurrentSaveGame == null || !GameState.Instance.CurrentSaveGame.IsLoaded) {
            GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.MenuLoading;
        } else {
            GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Menu;
        }

        // A loaded save without a chosen tribe diverts to tribe selection and returns early, so
        // the main menu screen and the button animation are skipped until a tribe is picked.
        if (GameState.Instance.CurrentSaveGame != null && GameState.Instance.CurrentSaveGame.IsLoaded && !GameState.Instance.CurrentSaveGame.IsTribeChoosen) {
            OpenChooseTribe();
            return;
        }

        GameState.Instance.CurrentScreen = GameState.GameScreen.Menu;

        LogoImage.SetActive(true);
        Teams.SetActive(false);
        ScreenMultiplayer.SetActive(false);
        ScreenNewsfeed.SetActive(false);
        ScreenDailyHighscore.SetActive(false);
        ScreenChooseTribe.SetActive(false);
        ScreenOptions.SetActive(false);
        ScreenSingleplayer.SetActive(false);
        ScreenMainMenu.SetActive(true);

        // Runs after ScreenMainMenu is activated so that the buttons inside it are active in the
        // hierarchy when StopButtonAnimation checks them.
        InitButtonAnimation();
    }

    /// <summary>
    /// Restarts the highlight pulse: every active button is stopped first, then only the button
    /// named by HighlightButtonIndex starts, so at most one button pulses at a time.
    /// </summary>
    void InitButtonAnimation() {
        // Without a save game it returns before stopping anything, so any animation already
        // running keeps running.
        if (GameState.Instance.CurrentSaveGame == null) {
            return;
        }

        StopButtonAnimation();

        // While IsPlayerConnected is false, every button is left stopped.
        if (!GooglePlayMultiplayerManager.Instance.IsPlayerConnected) {
            return;
        }

        // Once all four buttons have been tapped in order, the index moves past
        // NetworkMultiplayerButton (3) to 4, which matches no case, so nothing pulses.
        switch (GameState.Instance.CurrentSaveGame.HighlightButtonIndex) {
            case (int)TapButtonIndex.PlayButton:
                PlayButton.GetComponent<ButtonScaleAnimation>().StartInitTweenType();
                break;

            case (int)TapButtonIndex.BattleButton:
                BattleButton.GetComponent<ButtonScaleAnimation>().StartInitTweenType();
                break;

            case (int)TapButtonIndex.HighscoreButton:
                // The highscore button pulses only while the save's ChallengeDone is false.
                if (!GameState.Instance.CurrentSaveGame.ChallengeDone) {
                    HighscoreButton.GetComponent<ButtonScaleAnimation>().StartInitTweenType();
                }
                break;

            case (int)TapButtonIndex.NetworkMultiplayerButton:
                NetworkMultiplayerButton.gameObject.GetComponent<ButtonScaleAnimation>().StartInitTweenType();
                break;
        }
    }

    /// <summary>
    /// Only buttons active in the hierarchy are stopped. Each button object must carry a
    /// ButtonScaleAnimation component, or GetComponent returns null and the call throws.
    /// </summary>
    void StopButtonAnimation() {
        if (PlayButton.activeInHierarchy) {
            PlayButton.GetComponent<ButtonScaleAnimation>().StopButtonScale();
        }

        if (BattleButton.activeInHierarchy) {
            BattleButton.GetComponent<ButtonScaleAnimation>().StopButtonScale();
        }

        if (HighscoreButton.activeInHierarchy) {
            HighscoreButton.GetComponent<ButtonScaleAnimation>().StopButtonScale();
        }

        if (NetworkMultiplayerButton.gameObject.activeInHierarchy) {
            NetworkMultiplayerButton.gameObject.GetComponent<ButtonScaleAnimation>().StopButtonScale();
        }
    }

    /// <summary>
    /// Adds one to the save game's HighlightButtonIndex only when it equals the given index, so the
    /// highlight walks the TapButtonIndex order and out-of-order taps do nothing. For example,
    /// index 0 followed by a Battle tap (1) stays 0. The change is made on the in-memory save only;
    /// this method does not save it.
    /// </summary>
    public void IncreaseHighlightButtonIndex(int index) {
        if (GameState.Instance.CurrentSaveGame != null && GameState.Instance.CurrentSaveGame.HighlightButtonIndex == index) {
            GameState.Instance.CurrentSaveGame.HighlightButtonIndex++;
        }
    }

    public void OpenDailyHighscore(bool fromNewsfeed = false) {
        // From the newsfeed the leaderboard shows yesterday's scores; from anywhere else it shows
        // today's.
        if (fromNewsfeed) {
            LeaderboardController.Instance.CurrentLeaderboardTimeSpan = LeaderboardController.LeaderboardTimeSpan.Yesterday;
        } else {
            LeaderboardController.Instance.CurrentLeaderboardTimeSpan = LeaderboardController.LeaderboardTimeSpan.Today;
        }

        GameState.Instance.CurrentScreen = GameState.GameScreen.MenuDailyHighscore;
        GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.ChallengeMultiplayer;

        LogoImage.SetActive(false);
        ScreenMainMenu.SetActive(false);
        Newsfeed.SetActive(false);
        // Opened from a newsfeed row, the newsfeed screen is still on and must go too.
        ScreenNewsfeed.SetActive(false);
        ScreenOptions.SetActive(false);
        ScreenSingleplayer.SetActive(false);
        ScreenDailyHighscore.SetActive(true);
    }

    /// <summary>
    /// Hides every menu screen and the logo but leaves MainMenuCanvas, Newsfeed and
    /// ScreenDailyHighscore as they are; OpenQuickMatch calls it before starting a game.
    /// </summary>
    public void CloseMainMenu() {
        LogoImage.SetActive(false);
        Teams.SetActive(false);
        ScreenMainMenu.SetActive(false);
        ScreenMultiplayer.SetActive(false);
        ScreenChooseTribe.SetActive(false);
        ScreenNewsfeed.SetActive(false);
        ScreenSingleplayer.SetActive(false);
        ScreenOptions.SetActive(false);
    }

    public void OpenNewsfeed() {
        GameState.Instance.CurrentScreen = GameState.GameScreen.MenuNewsfeed;
        GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.OffScreen;

        Teams.SetActive(false);
        LogoImage.SetActive(false);
        ScreenMainMenu.SetActive(false);
        ScreenMultiplayer.SetActive(false);
        ScreenDailyHighscore.SetActive(false);
        ScreenChooseTribe.SetActive(false);
        ScreenNewsfeed.SetActive(true);
        ScreenSingleplayer.SetActive(false);
        ScreenOptions.SetActive(false);
    }

    public void OpenChooseTribe() {
        GameState.Instance.CurrentScreen = GameState.GameScreen.ChooseTribe;
        // Menu is the same totem position the main menu uses once a save is loaded, so the totem
        // stays put when OpenScreenMainMenu diverts here.
        GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Menu;

        Teams.SetActive(false);
        LogoImage.SetActive(false);
        ScreenMainMenu.SetActive(false);
        ScreenMultiplayer.SetActive(false);
        ScreenDailyHighscore.SetActive(false);
        ScreenNewsfeed.SetActive(false);
        ScreenOptions.SetActive(false);
        ScreenSingleplayer.SetActive(false);
        ScreenChooseTribe.SetActive(true);
    }

    public void OpenOptions() {
        GameState.Instance.CurrentScreen = GameState.GameScreen.MenuOption;
        GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.OffScreen;

        Teams.SetActive(false);
        LogoImage.SetActive(false);
        ScreenMainMenu.SetActive(false);
        ScreenMultiplayer.SetActive(false);
        ScreenDailyHighscore.SetActive(false);
        ScreenChooseTribe.SetActive(false);
        ScreenNewsfeed.SetActive(false);
        ScreenSingleplayer.SetActive(false);
        ScreenOptions.SetActive(true);
    }

    public void OpenQuickMatch() {
        // Advances the highlight if it points at PlayButton, hides the menu screens, then asks
        // GooglePlayMultiplayerManager for a quick game with an empty string argument.
        IncreaseHighlightButtonIndex((int)TapButtonIndex.PlayButton);
        CloseMainMenu();
        GooglePlayMultiplayerManager.Instance.CreateQuickGame(string.Empty);
    }

    public void OpenShareIntent() {
        IncreaseHighlightButtonIndex((int)TapButtonIndex.NetworkMultiplayerButton);
        // The invitation's title and description come from the localization keys Invitation.Title
        // and Invitation.Description, and its payload is the player's JSON, URL-escaped.
        // GameState.Instance.Player must be set, or GetJSON is called on null.
        AN_GMSRTMProxy.shareApplicationGoogleInvite(I2.Loc.ScriptLocalization.Get("Invitation.Title", false), I2.Loc.ScriptLocalization.Get("Invitation.Description", false), WWW.EscapeURL(GameState.Instance.Player.GetJSON().ToString()));
        // The enum name of the current screen is sent along with the share event.
        AnalyticsController.Instance.LogEvent("ShareGame", "Menu", GameState.Instance.CurrentScreen.ToString(), true);
    }

    public void ExitGame() {
        // Local notifications are scheduled before Application.Quit, and only when
        // EnableNotification is set.
        if (LocalNotificationController.EnableNotification) {
            LocalNotificationController.Instance.SetLocalNotifications();
        }

        Application.Quit();
    }

    #endregion Public Methods

    #region MonoBehaviour

    void Start() {
        // The menu opens here only when the save has already loaded by the time Start runs.
        Instance = this;

        if (GameState.Instance.CurrentSaveGame != null && GameState.Instance.CurrentSaveGame.IsLoaded) {
            OpenMainMenu();
        }
    }

    void OnEnable() {
        // These events are static, so the matching removals in OnDisable stop them from calling
        // into a disabled or destroyed manager.
        GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        BackButtonController.OnBackButtonPressed += HandleOnBackButtonPressed;
        GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
    }

    void OnDisable() {
        GoogleSavedGames.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        BackButtonController.OnBackButtonPressed -= HandleOnBackButtonPressed;
        GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
    }

    void HandleOnBackButtonPressed() {
        // On the main menu, back asks to exit. On a Menu or MenuMultiplayer screen state (which
        // the singleplayer screen also sets), it returns to the main menu. On any other screen
        // this handler ignores the press.
        if (ScreenMainMenu.activeInHierarchy) {
            DialogManager.Instance.OpenExitDialog();
            return;
        }

        if (GameState.Instance.CurrentScreen == GameState.GameScreen.Menu || GameState.Instance.CurrentScreen == GameState.GameScreen.MenuMultiplayer) {
            OpenMainMenu();
        }
    }


    #endregion MonoBehaviour

    #region Event Handlers

    void HandleOnSaveGameLoaded(SaveGame saveGame) {
        // The network multiplayer button becomes tappable once any save game has loaded; the
        // loaded save itself is not read.
        NetworkMultiplayerButton.interactable = true;
    }

    void HandleOnGameScreenChanged(GameState.GameScreen currentScreen) {
        // When a game, waiting, challenge or result screen begins, the menu visuals are hidden;
        // the canvas, newsfeed, options, daily highscore and tribe screens are left as they are.
        if (currentScreen == GameState.GameScreen.LocalMultiplayer ||
            currentScreen == GameState.GameScreen.WaitingScreen ||
            currentScreen == GameState.GameScreen.NetworkRealTimeMultiplayer ||
            currentScreen == GameState.GameScreen.Challenge ||
            currentScreen == GameState.GameScreen.NetworkChallengeChallenger ||
            currentScreen == GameState.GameScreen.NetworkChallengeChallenged ||
            currentScreen == GameState.GameScreen.Result ||
            currentScreen == GameState.GameScreen.MatchGame ||
            currentScreen == GameState.GameScreen.WeightGame) {
            LogoImage.SetActive(false);
            Teams.SetActive(false);
            ScreenSingleplayer.SetActive(false);
            ScreenMainMenu.SetActive(false);
            ScreenMultiplayer.SetActive(false);
        }
    }

    #endregion Event Handlers

    public void ActionStartLocalMultiplayer() {
        // Each Action method logs the mode start before handing off to
        // GooglePlayMultiplayerManager, so the timed Duration event begins before the game does.
        LogAnalyticsGameModeStart("LocalMatch");
        GooglePlayMultiplayerManager.Instance.CreateLocalMultiplayer();
    }

    public void ActionStartAIMultiplayerEasy() {
        LogAnalyticsGameModeStart("TutorialAIMultiplayerEasy");
        // The AI modes differ only in the number passed to CreateAIMultiplayer: 1, 3 and 6 for
        // easy, medium and hard.
        GooglePlayMultiplayerManager.Instance.CreateAIMultiplayer(1);
    }

    public void ActionStartAIMultiplayerMedium() {
        LogAnalyticsGameModeStart("TutorialAIMultiplayerMedium");
        GooglePlayMultiplayerManager.Instance.CreateAIMultiplayer(3);
    }

    public void ActionStartAIMultiplayerHard() {
        LogAnalyticsGameModeStart("TutorialAIMultiplayerHard");
        GooglePlayMultiplayerManager.Instance.CreateAIMultiplayer(6);
    }

    public void ActionStartMatchGame() {
        LogAnalyticsGameModeStart("TutorialMatchGame");
        GooglePlayMultiplayerManager.Instance.StartMatchGame();
    }

    public void ActionStartWeightGame() {
        LogAnalyticsGameModeStart("TutorialWeightGame");
        GooglePlayMultiplayerManager.Instance.StartWeightGame();
    }

    #region Helpers

    /// <summary>
    /// Starts a timed event named after the mode plus Duration, e.g. LocalMatchDuration. The first
    /// mode a save ever plays is logged as FirstGameMode and PlayedFirstGameMode is set, so every
    /// later start logs as GameMode. Requires a non-null CurrentSaveGame.
    /// </summary>
    void LogAnalyticsGameModeStart(string gameMode) {
        AnalyticsController.Instance.LogTimedEvent(gameMode + "Duration");
        if (!GameState.Instance.CurrentSaveGame.PlayedFirstGameMode) {
            AnalyticsController.Instance.LogEvent("FirstGameMode", "Mode", gameMode, true);
            GameState.Instance.CurrentSaveGame.PlayedFirstGameMode = true;
        } else {
            AnalyticsController.Instance.LogEvent("GameMode", "Mode", gameMode, true);
        }
    }

    #endregion Helpers

    /// <summary>
    /// The numeric order is the order the highlight moves through the buttons, 0 Play, 1 Battle, 2
    /// Highscore, 3 NetworkMultiplayer, because HighlightButtonIndex stores plain ints compared
    /// against these values.
    /// </summary>
    public enum TapButtonIndex {
        PlayButton, BattleButton, HighscoreButton, NetworkMultiplayerButton
    }
}
