/*
 * Holds the state that menus and games share: the current save game and the values read through
 * it, the current screen and totem position, the two sides and both players' multiplayer packages.
 * Setters return early on an unchanged value; changed values fire static events. Team, level and
 * point changes also go through UpdateGameState, which writes the save through GoogleSavedGames
 * and raises OnGameStateChanged. Changing CurrentScreen also hides and shows
 * GoogleMobileAdsController's top and bottom banners. Awake creates an initial save that is
 * replaced when GoogleSavedGames reports a loaded one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using I2.Loc;
using System.Linq;

public class GameState : MonoBehaviour {

    #region Singleton

    public static GameState Instance;

    /// <summary>
    /// Set in Awake: true in developer builds and in the editor, false otherwise.
    /// </summary>
    public static bool IsDebuggingEnabled;

    #endregion Singleton

    //
    // Public Member
    //
    #region Member

    // Application
    public int BundleVersion;

    // Gamestate
    public SaveGame CurrentSaveGame;
    public GP_TBM_Match CurrentTBMMatch;
    /// <summary>
    /// Created empty in Awake, so it is never null after that.
    /// </summary>
    public List<GP_Invite> PendingInvitations;
    public static bool IsPowerUpEnabled = true;

    // New Game Model
    public int CurrentGamesPlayedInThisRound;

    // User Actions
    public static event GameStateChangedAction OnGameStateChanged;
    public static event PointsChangedAction OnPointsChanged;
    public static event GameScreenChangedAction OnGameScreenChanged;
    public static event SidesChangedAction OnSidesChanged;
    public static event MoveTotemAction OnMoveTotem;
    public static event NewPlayerArrivedAction OnNewPlayerArrived;
    public static event OtherPlayerUpdatedAction OnOtherPlayerUpdated;

    #endregion Member

    //
    // Private Member
    //
    #region Member

    private Team leftTeam;
    private Team rightTeam;
    /// <summary>
    /// Backing field for CurrentScreen. It starts at the enum's first value, Menu, so a first
    /// assignment of Menu returns early and fires no event.
    /// </summary>
    private GameScreen currentScreen;
    /// <summary>
    /// Starts at MenuLoading, the enum's first value, for the same reason.
    /// </summary>
    private TotemPosition currentTotemPosition;
    // How Many Points Every Player needs
    private int PointsNeededToRankUp = 10;
    /// <summary>
    /// Profile of the opponent; cleared when the screen returns to Menu.
    /// </summary>
    MultiplayerInitPackage multiplayerInitPackageOtherPlayer;
    MultiplayerInitPackage multiplayerInitPackagePlayer;

    /// <summary>
    /// Starts at 0 and 0 in Awake.
    /// </summary>
    public Tuple<int, int> WinLoseBattleLocal;

    #endregion Member

    //
    // Public Methods
    //
    #region Public Methods

    // Settings Screen Front
    public GameScreen CurrentScreen {
        get {
            return currentScreen;
        }
        set {
            // Assigning the current screen again returns at once, so no event fires and the
            // banners stay as they are.
            if (currentScreen == value) {
                return;
            }

            // The top banner of the result and waiting screens is hidden when they are left.
            if (currentScreen == GameScreen.Result || currentScreen == GameScreen.WaitingScreen) {
                if (GoogleMobileAdsController.Instance != null && GoogleMobileAdsController.Instance.BannerViewTop != null) {
                    GoogleMobileAdsController.Instance.BannerViewTop.Hide();
                }
            }

            // Leaving any of the four menu screens hides the bottom banner; if the new screen is
            // also one of them, the bottom banner is shown again further down.
            if (currentScreen == GameScreen.MenuDailyHighscore || currentScreen == GameScreen.MenuMultiplayer || currentScreen == GameScreen.MenuNewsfeed || currentScreen == GameScreen.MenuOption) {
                if (GoogleMobileAdsController.Instance != null && GoogleMobileAdsController.Instance.BannerViewBottom != null) {
                    GoogleMobileAdsController.Instance.BannerViewBottom.Hide();
                }
            }

            // The field is updated before OnGameScreenChanged fires, so handlers that read
            // CurrentScreen see the new value.
            currentScreen = value;

            if (OnGameScreenChanged != null) {
                OnGameScreenChanged(currentScreen);
            }

            if (currentScreen == GameScreen.MenuDailyHighscore) {
                if (GoogleMobileAdsController.Instance != null && GoogleMobileAdsController.Instance.BannerViewBottom != null) {
                    GoogleMobileAdsController.Instance.BannerViewBottom.Show();
                }
            }

            if (currentScreen == GameScreen.MenuMultiplayer) {
                if (GoogleMobileAdsController.Instance != null && GoogleMobileAdsController.Instance.BannerViewBottom != null) {
                    GoogleMobileAdsController.Instance.BannerViewBottom.Show();
                }
            }

            if (currentScreen == GameScreen.WaitingScreen) {
                // The top banner appears on the waiting screen only when a DialogTutorialMask
                // exists and its tutorial text is not showing.
                if (DialogTutorialMask.Instance != null && !DialogTutorialMask.Instance.TutorialTextIsShown()) {
                    if (GoogleMobileAdsController.Instance != null && GoogleMobileAdsController.Instance.BannerViewTop != null) {
                        GoogleMobileAdsController.Instance.BannerViewTop.Show();
                    }
                }
            }

            // The net effect is that the bottom banner is visible on the daily highscore,
            // multiplayer, newsfeed and options screens and hidden after leaving them.
            if (currentScreen == GameScreen.MenuDailyHighscore || currentScreen == GameScreen.MenuMultiplayer || currentScreen == GameScreen.MenuNewsfeed || currentScreen == GameScreen.MenuOption) {
                if (GoogleMobileAdsController.Instance != null && GoogleMobileAdsController.Instance.BannerViewBottom != null) {
                    GoogleMobileAdsController.Instance.BannerViewBottom.Show();
                }
            }
        }
    }

    public Team CurrentTeam {
        get {
            // Reads and writes go straight to CurrentSaveGame, which Awake makes non-null.
            return CurrentSaveGame.CurrentTeam;
        }
        set {
            if (CurrentSaveGame.CurrentTeam == value) {
                return;
            }
            CurrentSaveGame.CurrentTeam = value;
            // The player's profile, set when the save loaded, carries the chosen tribe too.
            if (multiplayerInitPackagePlayer != null)
                multiplayerInitPackagePlayer.CurrentTeam = value;
            // Saves and notifies unless the new team is None.
            UpdateGameState();
        }
    }

    public int CurrentLevel {
        get {
            return CurrentSaveGame.CurrentLevel;
        }
        set {
            if (CurrentSaveGame.CurrentLevel == value) {
                return;
            }
            CurrentSaveGame.CurrentLevel = value;
            UpdateGameState();
        }
    }

    public int CurrentPointsInThisRound {
        get {
            return CurrentSaveGame.CurrentPointsInThisRound;
        }
        set {
            if (CurrentSaveGame.CurrentPointsInThisRound == value) {
                return;
            }

            CurrentSaveGame.CurrentPointsInThisRound = value;

            // Listeners receive the value before any rank-up reset, e.g. 20 rather than 0 when the
            // twentieth point at level 2 is reached.
            if (OnPointsChanged != null) {
                OnPointsChanged(CurrentSaveGame.CurrentPointsInThisRound);
            }

            // Ranks up if amount of points is reached
            if (CurrentSaveGame.CurrentPointsInThisRound >= GetPointsNeededToRankUp()) {
                // Example: at level 2 the threshold is 20, so going from 19 to 20 points sets
                // level 3 and points 0. The level is written on the save directly, so the
                // CurrentLevel setter and its own save do not run; the single UpdateGameState
                // below covers both changes.
                CurrentSaveGame.CurrentLevel += 1;
                CurrentSaveGame.CurrentPointsInThisRound = 0;

                // The achievement unlocked is the entry PlayerTitles lists at the new level's
                // index.
                SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(PlayerTitles.PlayerTitleAchievements[CurrentSaveGame.CurrentLevel]);
                SoundController.Instance.PlayAchievementUnlockSound();
            }

            UpdateGameState();
        }
    }

    public TotemPosition CurrentTotemPosition {
        get {
            return currentTotemPosition;
        }
        set {
            if (currentTotemPosition == value) {
                return;
            }
            currentTotemPosition = value;

            if (OnMoveTotem != null) {
                // Listeners are told only about real moves, since equal values return above.
                OnMoveTotem(currentTotemPosition);
            }
        }
    }

    /// <summary>
    /// Writes the save as JSON through GoogleSavedGames, then raises OnGameStateChanged. Before a
    /// tribe is chosen (team None), or without a GoogleSavedGames instance, it returns without
    /// saving or notifying.
    /// </summary>
    public void UpdateGameState() {
        if (CurrentSaveGame.CurrentTeam == Team.None) {
            return;
        }

        if (GoogleSavedGames.Instance == null) {
            return;
        }

        // Update Saved Game
        GoogleSavedGames.Instance.SaveGame(CurrentSaveGame.SerializeJSON());

        if (OnGameStateChanged != null) {
            OnGameStateChanged(CurrentSaveGame);
        }
    }

    public void SetTeams(Team newLeftTeam, Team newRightTeam) {
        // Stores both sides and always raises OnSidesChanged, even when the teams are unchanged.
        leftTeam = newLeftTeam;
        rightTeam = newRightTeam;

        if (OnSidesChanged != null) {
            OnSidesChanged(leftTeam, rightTeam);
        }
    }

    public Team LeftTeam {
        get {
            return leftTeam;
        }
    }

    public Team RightTeam {
        get {
            return rightTeam;
        }
    }

    public MultiplayerInitPackage OtherPlayer {
        get {
            return multiplayerInitPackageOtherPlayer;
        }
        // Stores without raising events; use SetOtherPlayer to store and notify.
        set {
            multiplayerInitPackageOtherPlayer = value;
        }
    }

    /// <summary>
    /// OnOtherPlayerUpdated fires for every package, OnNewPlayerArrived only for packages whose
    /// CurrentLevel is not -1. data must not be null, because its CurrentLevel is read after the
    /// first event.
    /// </summary>
    public void SetOtherPlayer(MultiplayerInitPackage data) {
        multiplayerInitPackageOtherPlayer = data;
        if (OnOtherPlayerUpdated != null) {
            OnOtherPlayerUpdated(data);
        }

        if (data.CurrentLevel == -1) { // Not a Network Player
            return;
        }

        if (OnNewPlayerArrived != null) {
            OnNewPlayerArrived(multiplayerInitPackageOtherPlayer);
        }
    }

    public MultiplayerInitPackage Player {
        get {
            return multiplayerInitPackagePlayer;
        }
    }

    public void SetPlayer(MultiplayerInitPackage data) {
        // Stores without raising any event; the CurrentTeam setter later keeps this package's team
        // in step with the save.
        multiplayerInitPackagePlayer = data;
    }

    // TBM Version
    public void UpdateWinLossProgress(GameType currentGameType, WinLose myResult, MultiplayerInitPackage theMultiplayerInitPackage, string matchId, long timestamp, MultiplayerTBMFinalPackage multiplayerTBMFinalPackage, bool init = false) {
        // The save game records the result first; UpdateGameState then writes and announces it.
        CurrentSaveGame.UpdateWinLossProgress(currentGameType, myResult, theMultiplayerInitPackage, matchId, timestamp, multiplayerTBMFinalPackage, init);
        UpdateGameState();
    }

    public void UpdateWinLossProgress(GameType currentGameType, WinLose myResult, MultiplayerInitPackage theMultiplayerInitPackage, string matchId, long timestamp, bool init = false) {
        // Same as the overload above, but without a final package.
        CurrentSaveGame.UpdateWinLossProgress(currentGameType, myResult, theMultiplayerInitPackage, matchId, timestamp, init);
        UpdateGameState();
    }

    public void AddChallengeNotification(string matchId) {
        // Each match id is stored once; a repeated id returns before anything is saved.
        if (CurrentSaveGame.ChallengeResultNotifications.Contains(matchId)) {
            return;
        }

        CurrentSaveGame.ChallengeResultNotifications.Add(matchId);
        UpdateGameState();
    }

    #endregion Public Methods

    #region Helpers

    public int GetPointsNeededToRankUp() {
        // Points needed at the current level: 1 at level 0, ten times the level for levels 1 to 6
        // (e.g. 30 at level 3), and 100 for level 7 and above or any level not listed.
        switch (CurrentLevel) {
            case 0:
                return 1;
            case 1:
                return 10;
            case 2:
                return 20;
            case 3:
                return 30;
            case 4:
                return 40;
            case 5:
                return 50;
            case 6:
                return 60;
            default:
                return 100;
        }
    }

    #endregion Helpers

    #region Monobehaviour

    void Awake() {
        Instance = this;
        IsDebuggingEnabled = Application.installMode == ApplicationInstallMode.DeveloperBuild || Application.installMode == ApplicationInstallMode.Editor;
        // An initial SaveGame, built with false, keeps CurrentSaveGame non-null before
        // GoogleSavedGames reports a loaded one.
        CurrentSaveGame = new SaveGame(false);

        PendingInvitations = new List<GP_Invite>();

        WinLoseBattleLocal = new Tuple<int, int>(0, 0);
    }

    void OnEnable() {
        GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        // GameState also listens to its own static OnGameScreenChanged event.
        OnGameScreenChanged += HandleOnGameScreenChanged;
    }

    void OnDisable() {
        GoogleSavedGames.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        OnGameScreenChanged -= HandleOnGameScreenChanged;
    }

    #endregion Monobehaviour

    #region Event Handlers

    void HandleOnSaveGameLoaded(SaveGame saveGame) {
        CurrentSaveGame = saveGame;
    }

    void HandleOnGameScreenChanged(GameScreen currentScreen) {
        // Clear Data after Back to Menu
        if (currentScreen == GameScreen.Menu) {
            multiplayerInitPackageOtherPlayer = null;
        }
        // Each screen is logged as Screen plus its enum name, e.g. ScreenMenuOption, so renaming a
        // GameScreen value changes the logged name.
        AnalyticsController.Instance.LogScreen("Screen" + currentScreen);
    }

    #endregion Event Handlers

    //
    // Enumeration
    //
    #region Enumeration

    public enum Team {
        None, Maya, Native
    };

    public enum TotemPosition {
        MenuLoading, Challenge, Multiplayer, Result, ResultMiddle, ChallengeMultiplayer, MultiplayerWaitingRoom, OffScreen, Menu
    };

    public enum GameScreen {
        Menu, LocalMultiplayer, NetworkRealTimeMultiplayer, Challenge, NetworkChallengeChallenger, WaitingScreen, MenuMultiplayer, Result, MenuChallenge, MenuBattle, MenuDailyHighscore, MenuNewsfeed, NetworkChallengeChallenged, MatchGame, WeightGame, TutorialResult, SinglePlayerGame, ChooseTribe, BotGame, MenuOption, None
    }

    public enum GameType {
        /// <summary>
        /// None is -1, so Challenge is 0, Battle 1 and Tutorial 2.
        /// </summary>
        None = -1, Challenge, Battle, Tutorial
    }

    public enum WinLose {
        Win, Loss, Tie
    }

    #endregion Enumeration

    #region Delegates

    public delegate void GameStateChangedAction(SaveGame saveGame);

    public delegate void PointsChangedAction(int points);

    public delegate void GameScreenChangedAction(GameScreen currentScreen);

    public delegate void SidesChangedAction(Team leftTeam, Team rightTeam);

    public delegate void MoveTotemAction(TotemPosition totemPosition);

    public delegate void NewPlayerArrivedAction(MultiplayerInitPackage data);

    public delegate void OtherPlayerUpdatedAction(MultiplayerInitPackage data);

    #endregion Delegates
}
