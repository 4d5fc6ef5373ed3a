/*
 * Drives the game's mode switching and its online play. Start creates four board prefabs, and the
 * public mode methods set GameState screen, totem position and teams before activating the
 * matching board. OnEnable subscribes to connection, invitation, real-time room, turn-based match,
 * dialog and UI events, and OnDisable removes the same handlers. An accepted invitation, an
 * initiated match or a deep link that arrives before the save game is loaded is parked in a tmp
 * field and replayed by HandleOnSaveGameLoaded. In real-time play the first message from the
 * opponent is their player package, and later messages are command buffers; round-bound ones run
 * at once or wait in PackageBuffer.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;

public class GooglePlayMultiplayerManager : MonoBehaviour {
	/// <summary>
	/// Assigned in Start, so it stays null until this component's Start has run; other classes
	/// reach the manager through it.
	/// </summary>
	public static GooglePlayMultiplayerManager Instance;

	/// <summary>
	/// Set true by OnPlayerConnected and false by OnPlayerDisconnected. OnApplicationPause only
	/// toggles listeners while it is true, and HandleOnBackButtonPressed disconnects only while it
	/// is false.
	/// </summary>
	public bool IsPlayerConnected;

	public delegate void ConnectedAction ();

	/// <summary>
	/// Raised by HandleOnSaveGameLoaded after the local player package has been stored in
	/// GameState.
	/// </summary>
	public static event ConnectedAction OnConnected;

	public delegate void ResetTotemsAction ();

	/// <summary>
	/// Raised before an online challenge, a quick game or the invitation screen starts, so
	/// listeners reset totems ahead of the new match.
	/// </summary>
	public static event ResetTotemsAction OnResetTotems;

	public delegate void ShowTotemMaskAction ();

	/// <summary>
	/// Raised by CreateAIMultiplayer just before the waiting room opens for the AI opponent.
	/// </summary>
	public static event ShowTotemMaskAction OnShowTotemMask;

	public delegate void DisconnectedAction ();

	/// <summary>
	/// Raised by ShowOfflineMode, which runs 5 seconds after a disconnect unless OnPlayerConnected
	/// cancels it first.
	/// </summary>
	public static event DisconnectedAction OnDisconnected;
    
    

	/// <summary>
	/// Sort board instance used for local, AI, bot and real-time games; its SortBordManager
	/// receives the play mode and, online, the player id. The four boards are created in Start, so
	/// the mode methods must run after Start.
	/// </summary>
	private GameObject Board;
	private GameObject ChallengeBoard;
	private GameObject MatchGameBoard;
	private GameObject WeightGameBoard;

	public void OpenMainMenu () {
		// A missing or unloaded save puts the totem in its loading pose; otherwise it takes the
		// normal menu pose.
		if (GameState.Instance.CurrentSaveGame == null || !GameState.Instance.CurrentSaveGame.IsLoaded)
			GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.MenuLoading;
		else GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Menu;
		// Passing the player's team for both sides makes both totems show the player's own team
		// while in menus.
		GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, GameState.Instance.CurrentTeam);
		if (GUIManager.Instance != null)
			GUIManager.Instance.OpenMainMenu ();
		if (GameState.Instance != null)
			GameState.Instance.UpdateGameState ();
		// Only sets a once-only flag; later calls return at once.
		FillWithDummyData ();
	}

	public void OpenDailyHighscore () {
		GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, GameState.Instance.CurrentTeam);
		// Both online boards are hidden while the highscore view is shown.
		ChallengeBoard.SetActive (false);
		Board.SetActive (false);
		if (GameState.Instance != null)
			GameState.Instance.UpdateGameState ();
		FillWithDummyData ();
	}

	public void StartMatchGame () {
		// The tutorial mask is optional; when it exists its tutorial starts before the match board
		// appears.
		if (DialogTutorialMask.Instance != null)
			DialogTutorialMask.Instance.StartTutorial ();
		GameState.Instance.CurrentScreen = GameState.GameScreen.MatchGame;
		GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, GameState.Instance.CurrentTeam);
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.OffScreen;
        MatchGameBoard.SetActive (true);
        AnalyticsController.Instance.LogEvent("StartTutorialMatchGame");
	}

	public void StartWeightGame () {
		GameState.Instance.CurrentScreen = GameState.GameScreen.WeightGame;
		GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, GameState.Instance.CurrentTeam);
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Challenge;
		WeightGameBoard.SetActive (true);
        AnalyticsController.Instance.LogEvent("StartTutorialWeightGame");
	}

	/// <summary>
	/// Puts the challenge board into daily-challenge mode, shows it, then SetChallengeToDone marks
	/// today's challenge as used and sets when the next one appears.
	/// </summary>
	public void CreateChallenge () {
		GameState.Instance.CurrentScreen = GameState.GameScreen.Challenge;
		GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, GameState.Instance.CurrentTeam);
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Challenge;
		ChallengeBoard.GetComponent<ChallengeBordManager> ().CurrentPlayMode = ChallengeBordManager.PlayMode.DailyChallenge;
		ChallengeBoard.SetActive (true);
		SetChallengeToDone ();
	}

    public void CreateLocalMultiplayer () {
		GameState.Instance.CurrentScreen = GameState.GameScreen.LocalMultiplayer;
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Multiplayer;
		// Builds the second local player as the opposite team: id "0", the localized team name,
		// that team's avatar icon and level -1. Example: current team Maya gives an opponent named
		// after Native with "iconAvatarNative" and team Native.
		MultiplayerInitPackage packageAi = new MultiplayerInitPackage ("0", I2.Loc.ScriptLocalization.Get (((GameState.Instance.CurrentTeam == GameState.Team.Maya) ? GameState.Team.Native : GameState.Team.Maya).ToString (), false), (GameState.Instance.CurrentTeam == GameState.Team.Maya) ? "iconAvatarNative" : "iconAvatarMaya", -1, (GameState.Instance.CurrentTeam == GameState.Team.Maya) ? GameState.Team.Native : GameState.Team.Maya);
		GameState.Instance.SetOtherPlayer (packageAi);
		Board.GetComponent<SortBordManager> ().CurrentPlayMode = SortBordManager.PlayMode.LocalMultiplayer;
        Board.SetActive (true);
		// Teams are set last: left is the player's team and right is the opposite one, matching
		// the package built above.
		GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, (GameState.Instance.CurrentTeam == GameState.Team.Maya) ? GameState.Team.Native : GameState.Team.Maya);
	}

	public void CreateAIMultiplayer (int aiLevel = 1) {
		// Teams are set first so that RightTeam, read into the AI package on the next line,
		// already holds the opposite team.
		GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, (GameState.Instance.CurrentTeam == GameState.Team.Maya) ? GameState.Team.Native : GameState.Team.Maya);
		MultiplayerInitPackage packageAi = new MultiplayerInitPackage ("0", "TotemMask", "default", aiLevel, GameState.Instance.RightTeam);
		// The AI level is stored both in the package and in the static SortBordManager.AILevel
		// that the board reads.
		SortBordManager.AILevel = aiLevel;
		GameState.Instance.OtherPlayer = packageAi;
		if (OnShowTotemMask != null)
			OnShowTotemMask ();
		// Only the waiting room opens here, as a Tutorial game with the AI package; the board
		// itself is not activated by this method.
		MultiplayerWaitingRoomManager.Instance.OpenDialogMultiplayerWaitingRoom (GameState.GameType.Tutorial, packageAi, false);
	}

	public void StartTutorialMultiplayer (int aiLevel = 1) {
		GameState.Instance.CurrentScreen = GameState.GameScreen.SinglePlayerGame;
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Multiplayer;
		Board.GetComponent<SortBordManager> ().CurrentPlayMode = SortBordManager.PlayMode.AgainstAI;
		// Overwrites the static level, so the latest call decides the AI strength for the board.
		SortBordManager.AILevel = aiLevel;
		Board.SetActive (true);
        AnalyticsController.Instance.LogEvent("StartTutorialMultiplayer");
	}

	public void StartBotMultiplayer () {
		GameState.Instance.CurrentScreen = GameState.GameScreen.BotGame;
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Multiplayer;
		Board.GetComponent<SortBordManager> ().CurrentPlayMode = SortBordManager.PlayMode.AgainstAI;
		// Random.Range with integers excludes the upper bound, so the bot level is 1, 2, 3 or 4.
		SortBordManager.AILevel = UnityEngine.Random.Range (1, 5);
		Board.SetActive (true);
	}

	public void CreateChallengePlayerGame () {
		if (OnResetTotems != null)
			OnResetTotems ();
		// Opens the turn-based opponent picker, then shows the challenge waiting room while the
		// choice is made.
		GooglePlayTBM.instance.StartSelectOpponentsView (1, 1, true);
		MultiplayerWaitingRoomManager.Instance.OpenDialogMultiplayerWaitingRoom (GameState.GameType.Challenge, false);
	}

	public void CreateChallengeQuickPlayerGame () {
		if (OnResetTotems != null)
			OnResetTotems ();
		// Creates a turn-based match with no invited players, and the challenge waiting room opens
		// right away.
		GooglePlayTBM.instance.CreateMatch (1, 1, null);
		MultiplayerWaitingRoomManager.Instance.OpenDialogMultiplayerWaitingRoom (GameState.GameType.Challenge, false);
	}

	public void ShowInbox () {
		GooglePlayTBM.instance.ShowInbox ();
	}

    public void ShowDailyHighscore () {
        GUIManager.Instance.OpenDailyHighscore (false);
    }

	/// <summary>
	/// Id of the most recent invitation passed to OnInvite; the accept and reject handlers act on
	/// this id, so a newer invite replaces the target of a dialog still open.
	/// </summary>
	private string inviteId;

	public void CreateQuickGame (string playerIdToInvite = "") {
		if (OnResetTotems != null)
			OnResetTotems ();
		// Clearing the opponent and rtmInitMessageSend lets OnRoomUpdated send this player's init
		// package again once the new room becomes active.
		GameState.Instance.OtherPlayer = null;
		rtmInitMessageSend = false;
		// An empty id means auto-match, so the waiting room opens now. With an id the named player
		// is invited, and the waiting room opens later when OnRoomUpdated sees the inviting
		// status.
		if (string.IsNullOrEmpty (playerIdToInvite)) {
			GooglePlayRTM.instance.FindMatch (1, 1);
			MultiplayerWaitingRoomManager.Instance.OpenDialogMultiplayerWaitingRoom (GameState.GameType.Battle, false);
		} else {
			GooglePlayRTM.instance.InviteMatch (0, 0, new string[]{ playerIdToInvite });
		}
	}

	public void CreateWithInvitationScreen () {
		if (OnResetTotems != null)
			OnResetTotems ();
		// Reset so the next active room sends the init package again.
		rtmInitMessageSend = false;
		GooglePlayRTM.instance.OpenInvitationBoxUI (1, 1);
	}

	public void LeaveRoom () {
		GooglePlayRTM.instance.LeaveRoom ();
		// The flag makes the next OnRoomUpdated call LeaveRoom once more and then clear it.
		isLeavingRoom = true;
	}

	/// <summary>
	/// Sets the screen and network play mode; player ids and the opponent were already set by
	/// OnRoomUpdated and OnGCDataReceived.
	/// </summary>
	public void StartRTMGame () {
        GameState.Instance.CurrentScreen = GameState.GameScreen.NetworkRealTimeMultiplayer;
		Board.GetComponent<SortBordManager> ().CurrentPlayMode = SortBordManager.PlayMode.NetworkMultiplayer;
        Board.SetActive (true);
	}

	public void StartTBMGame () {
		// The screen follows the play mode chosen by the StartTBMGame coroutine; any other play
		// mode leaves CurrentScreen unchanged.
		if (ChallengeBoard.GetComponent<ChallengeBordManager> ().CurrentPlayMode == ChallengeBordManager.PlayMode.ChallengedByOtherPlayer)
			GameState.Instance.CurrentScreen = GameState.GameScreen.NetworkChallengeChallenged;
		if (ChallengeBoard.GetComponent<ChallengeBordManager> ().CurrentPlayMode == ChallengeBordManager.PlayMode.ChallengePlayer)
			GameState.Instance.CurrentScreen = GameState.GameScreen.NetworkChallengeChallenger;
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.ChallengeMultiplayer;
		ChallengeBoard.SetActive (true);
	}

	/// <summary>
	/// Count of real-time messages received since the room became active. While it is 0, the next
	/// message is read as the opponent's player package.
	/// </summary>
	private int messageCnt;
	/// <summary>
	/// Count of round-bound commands (ids up to 100, 200 and 201) received in this room. It is
	/// compared with the board's round count and used as the PackageBuffer key.
	/// </summary>
	private int gameRoundCnt;

	void Start () {
		Instance = this;
		// Each prefab is loaded from Resources and instantiated once, so the boards persist for
		// the life of this component.
		Board = Instantiate (Resources.Load ("Prefabs/SortBoard") as GameObject);
		ChallengeBoard = Instantiate (Resources.Load ("Prefabs/ChallengeBoard") as GameObject);
		MatchGameBoard = Instantiate (Resources.Load ("Prefabs/MatchGameBoard") as GameObject);
		WeightGameBoard = Instantiate (Resources.Load ("Prefabs/WeightGameBoard") as GameObject);
	}

	/// <summary>
	/// Every subscription here has a matching removal in OnDisable, so no handler is left on a
	/// static event after this object is disabled.
	/// </summary>
	void OnEnable () {
		GooglePlayInvitationManager.ActionInvitationReceived += OnInvite;
		InviteItemData.OnInvitationClicked += OnInvite;
		GooglePlayInvitationManager.ActionInvitationAccepted += OnInvitationAccepted;
		GooglePlayInvitationManager.ActionInvitationRemoved += HandleOnInvitationRemoved;
		GooglePlayInvitationManager.ActionInvitationLoaded += HandleOnInvitationLoaded;
		GooglePlayRTM.ActionInvitationBoxUIClosed += HandleOnInvitationInboxClosed;
		GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
		GooglePlayRTM.ActionRoomUpdated += OnRoomUpdated;
		GooglePlayRTM.ActionRoomCreated += OnRoomCreated;
		GooglePlayRTM.ActionRoomConnected += OnRoomConnected;
		GooglePlayRTM.ActionJoinedRoom += OnJoinedRoom;
		GooglePlayRTM.ActionPeerDeclined += OnPeerDeclined;
		GooglePlayTBM.ActionMatchCreationCanceled += ActionMatchCreationCanceled;
		GooglePlayTBM.ActionMatchInitiated += ActionMatchInitiated;
		GooglePlayTBM.ActionMatchUpdated += ActionMatchUpdated;
		GooglePlayTBM.ActionMatchesResultLoaded += HandleActionMatchesResultLoaded;
		GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
		GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
		GooglePlayConnection.ActionConnectionStateChanged += HandleOnActionConnectionStateChanged;
		GooglePlayManager.ActionAppInstalled += HandleActionAppInstalled;
		GooglePlayRTM.ActionDataRecieved += OnGCDataReceived;
		BackButtonController.OnBackButtonPressed += HandleOnBackButtonPressed;
		GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;
		GooglePlayManager.ActionFriendsListLoaded += OnFriendListLoaded;
		DialogManager.OnChallengeMultiplayerInviteAccepted += HandleOnChallengeMultiplayerInviteAccepted;
		DialogManager.OnRealTimeMultiplayerInviteAccepted += HandleOnRealTimeMultiplayerInviteAccepted;
		DialogManager.OnChallengeMultiplayerInviteRejected += HandleOnChallengeMultiplayerInviteRejected;
		DialogManager.OnRealTimeMultiplayerInviteRejected += HandleOnRealTimeMultiplayerInviteRejected;
		MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomChanged += HandleOnMultiplayerWaitingRoomChanged;
		ResultScreenManager.OnResultScreenOpened += HandleOnResultScreenOpened;
		OptionController.OnOptionsLoaded += HandleOnOptionsLoaded;
		GooglePlayManager.ActionAvailableDeviceAccountsLoaded += HandleActionAvailableDeviceAccountsLoaded;
	}

	void OnDisable () {
		GooglePlayInvitationManager.ActionInvitationReceived -= OnInvite;
		InviteItemData.OnInvitationClicked -= OnInvite;
		GooglePlayInvitationManager.ActionInvitationAccepted -= OnInvitationAccepted;
		GooglePlayInvitationManager.ActionInvitationRemoved -= HandleOnInvitationRemoved;
		GooglePlayInvitationManager.ActionInvitationLoaded -= HandleOnInvitationLoaded;
		GooglePlayRTM.ActionInvitationBoxUIClosed -= HandleOnInvitationInboxClosed;
		GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
		GooglePlayRTM.ActionRoomUpdated -= OnRoomUpdated;
		GooglePlayRTM.ActionRoomCreated -= OnRoomCreated;
		GooglePlayRTM.ActionRoomConnected -= OnRoomConnected;
		GooglePlayRTM.ActionJoinedRoom -= OnJoinedRoom;
		GooglePlayRTM.ActionPeerDeclined -= OnPeerDeclined;
		GooglePlayTBM.ActionMatchCreationCanceled -= ActionMatchCreationCanceled;
		GooglePlayTBM.ActionMatchInitiated -= ActionMatchInitiated;
		GooglePlayTBM.ActionMatchUpdated -= ActionMatchUpdated;
		GooglePlayTBM.ActionMatchesResultLoaded -= HandleActionMatchesResultLoaded;
		GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
		GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
		GooglePlayConnection.ActionConnectionStateChanged -= HandleOnActionConnectionStateChanged;
		GooglePlayRTM.ActionDataRecieved -= OnGCDataReceived;
		GooglePlayManager.ActionAppInstalled -= HandleActionAppInstalled;
		BackButtonController.OnBackButtonPressed -= HandleOnBackButtonPressed;
		GoogleSavedGames.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
		GooglePlayManager.ActionFriendsListLoaded -= OnFriendListLoaded;
		DialogManager.OnChallengeMultiplayerInviteAccepted -= HandleOnChallengeMultiplayerInviteAccepted;
		DialogManager.OnRealTimeMultiplayerInviteAccepted -= HandleOnRealTimeMultiplayerInviteAccepted;
		DialogManager.OnChallengeMultiplayerInviteRejected -= HandleOnChallengeMultiplayerInviteRejected;
		DialogManager.OnRealTimeMultiplayerInviteRejected -= HandleOnRealTimeMultiplayerInviteRejected;
		MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomChanged -= HandleOnMultiplayerWaitingRoomChanged;
		OptionController.OnOptionsLoaded -= HandleOnOptionsLoaded;
		ResultScreenManager.OnResultScreenOpened -= HandleOnResultScreenOpened;
		GooglePlayManager.ActionAvailableDeviceAccountsLoaded -= HandleActionAvailableDeviceAccountsLoaded;
	}

	private void HandleOnOptionsLoaded () {
		// Loaded options start the connection attempt; nothing earlier in this class connects.
		StartCoroutine (ConnectToGooglePlayServices ());
	}

	private IEnumerator ConnectToGooglePlayServices () {
		// With no network the game goes straight to the disconnected path, which switches to
		// offline mode after 5 seconds.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			OnPlayerDisconnected ();
			yield break;
		}
		DebugController.Log ("ConnectToGooglePlayServices in 60 frames");
		// Waits 60 end-of-frame steps before asking for the device accounts; the connection
		// continues in HandleActionAvailableDeviceAccountsLoaded.
		for (int i = 0; i < 60; i++)
			yield return new WaitForEndOfFrame ();
		DebugController.Log ("Try to ConnectToGooglePlayServices");
		GooglePlayManager.instance.RetrieveDeviceGoogleAccounts ();
	}

	private void HandleActionAvailableDeviceAccountsLoaded (List<string> accounts) {
		// The loop connects once if at least one account exists and the break stops further calls;
		// an empty list connects nothing.
		foreach (string account in accounts) {
			GooglePlayConnection.instance.connectSimple ();
			break;
		}
	}

	private void HandleOnResultScreenOpened (bool isOpen) {
		// Leaving the room when the result screen closes ends the real-time session for this
		// device.
		if (!isOpen)
			GooglePlayRTM.instance.LeaveRoom ();
	}

	private void HandleActionAppInstalled (string deepLink) {
		DebugController.Log ("HandleActionAppInstalled: " + deepLink);
		// An empty link is ignored. Before the save is loaded the link is kept in tmpDeepLink and
		// replayed by HandleOnSaveGameLoaded.
		if (string.IsNullOrEmpty (deepLink))
			return;
		if (GameState.Instance.CurrentSaveGame == null || !GameState.Instance.CurrentSaveGame.IsLoaded) {
			tmpDeepLink = deepLink;
			return;
		}
		tmpDeepLink = null;
		// The fixed prefix is stripped and the rest is URL-unescaped and parsed as JSON into the
		// inviter's package.
		deepLink = deepLink.Replace ("http://invite.example?data=", string.Empty);
		MultiplayerInitPackage inviter = new MultiplayerInitPackage ();
		inviter.ParseJSON (new JSONObject (WWW.UnEscapeURL (deepLink)));
		DebugController.Log ("invited by " + inviter.PlayerName + " " + inviter.AvatarUrl);
		// The inviter is recorded as a Battle tie with match id "-1" and score 0 before any game
		// is played.
		GameState.Instance.UpdateWinLossProgress (GameState.GameType.Battle, GameState.WinLose.Tie, inviter, "-1", 0, true);
		List<GP_Invite> invites = GameState.Instance.PendingInvitations;
		GP_Invite invite = new GP_Invite ();
		invite.Id = "-1";
		invite.InvitationType = GP_InvitationType.INVITATION_TYPE_REAL_TIME;
		invite.CreationTimestamp = 0;
		invite.Variant = 0;
		invite.Participant = new GP_Participant (inviter.PlayerId, inviter.PlayerId, "0", inviter.AvatarUrl, inviter.AvatarUrl, inviter.PlayerName);
		invites.Add (invite);
		GooglePlayInvitationManager.instance.TriggerActionInvitationLoaded (invites);
		// Kept so that HandleOnInvitationLoaded can put this invite back when a later reload of
		// invitations does not contain it.
		tmpInvitedByPlayer = invite;
        AnalyticsController.Instance.LogEvent("ShareGameCompleted");
        AnalyticsController.Instance.LogEvent("OpenWithShareGameEmail");
	}

	private void HandleOnMultiplayerWaitingRoomChanged (bool isOpen) {
		// Closing the waiting room does the same as the back button: it stops coroutines and
		// pending Invoke calls.
		if (!isOpen)
			HandleOnBackButtonPressed ();
	}

	private void HandleOnSaveGameLoaded (SaveGame saveGame) {
		DebugController.Log ("GooglePlayerMultiplayerManager HandleOnSaveGameLoaded " + saveGame.IsLoaded);
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.OffScreen; //Not nice but we need to update the line renderer
		// Builds the local player package from the signed-in player and the save's level and team;
		// an empty avatar URL is replaced by a default one.
		if (GooglePlayManager.instance.player != null) {
			string avatarUrl = Helpers.CorrectHighResURL (GooglePlayManager.instance.player.hiResImageUrl);
			if (string.IsNullOrEmpty (avatarUrl))
				avatarUrl = "http://avatars.example/default/s96-ns/";
			MultiplayerInitPackage packageMe = new MultiplayerInitPackage (GooglePlayManager.instance.player.playerId, GooglePlayManager.instance.player.name, avatarUrl, GameState.Instance.CurrentSaveGame.CurrentLevel, GameState.Instance.CurrentSaveGame.CurrentTeam);
			GameState.Instance.SetPlayer (packageMe);
		}
		if (OnConnected != null)
			OnConnected ();
		AN_GMSRTMProxy.isAppInstalled ();
		GooglePlayInvitationManager.instance.LoadAllInvitations ();
		// Deferred events are replayed in this order: initiated match, accepted invitation, then
		// deep link. Each handler runs only if the save now reports loaded, and then clears its
		// own tmp field.
		if (tmpMatchInitiatedResult != null)
			ActionMatchInitiated (tmpMatchInitiatedResult);
		if (tmpInvitation != null)
			OnInvitationAccepted (tmpInvitation);
		if (!string.IsNullOrEmpty (tmpDeepLink))
			HandleActionAppInstalled (tmpDeepLink);
		GooglePlayTBM.instance.LoadAllMatchesInfo (GP_TBM_MatchesSortOrder.SORT_ORDER_MOST_RECENT_FIRST);
		// The menu opens one second later through Invoke, so a back press or waiting-room close
		// within that second cancels it.
		Invoke ("OpenMainMenu", 1f);
	}

	private void OnRoomUpdated (GP_RTM_Room room) {
		// A pending leave request is repeated on the next room update and then cleared.
		if (isLeavingRoom) {
			GooglePlayRTM.instance.LeaveRoom ();
			isLeavingRoom = false;
		}
		DebugController.Log ("ActionRoomUpdated " + room.status.ToString ());
		string me = string.Empty;
		string othersDisplayName = string.Empty;
		string othersIconImageURL = string.Empty;
		string othersUserID = string.Empty;

		// Finds this device's participant id by matching player ids. Any other participant's name,
		// image and id are copied, so with several others the last one wins.
		for (int i = 0; i < room.participants.Count; i++) {
			if (GooglePlayManager.instance.player != null) {
				if (GooglePlayRTM.instance.currentRoom.participants [i].playerId == GooglePlayManager.instance.player.playerId) {
					me = room.participants [i].id;
				} else {
					othersDisplayName = room.participants [i].DisplayName;
					othersIconImageURL = room.participants [i].HiResImageUrl;
					othersUserID = room.participants [i].playerId;
				}
			}
		}

		// While invites are pending, the known opponent is stored and the waiting room opens in
		// inviting mode.
		if (room.status == GP_RTM_RoomStatus.ROOM_STATUS_INVITING) {
			MultiplayerInitPackage opponent = new MultiplayerInitPackage (othersUserID, othersDisplayName, othersIconImageURL, -1, GameState.Team.None);
			GameState.Instance.SetOtherPlayer (opponent);
			MultiplayerWaitingRoomManager.Instance.OpenDialogMultiplayerWaitingRoom (GameState.GameType.Battle, opponent, true);
		}
		if (room.status == GP_RTM_RoomStatus.ROOM_STATUS_ACTIVE) {
			// The init package is sent only once per room; later active updates return here until
			// a new game or accepted invite resets the flag.
			if (rtmInitMessageSend)
				return;
			rtmInitMessageSend = true;
			messageCnt = 0;
			gameRoundCnt = 0;
			// The participant list is sorted before the first entry is compared with this device's
			// id: a match makes this device PlayerId.One, otherwise it is Two.
			GooglePlayRTM.instance.currentRoom.participants.Sort ();
			if (room.participants [0].id == me)
				Board.GetComponent<SortBordManager> ().CurrentPlayerId = SortBordManager.PlayerId.One;
			else
				Board.GetComponent<SortBordManager> ().CurrentPlayerId = SortBordManager.PlayerId.Two;
			if (GooglePlayManager.instance.player != null) {
				DebugController.Log ("iconImageURL: " + GooglePlayManager.instance.player.iconImageUrl);
				DebugController.Log ("hiResImageURL: " + GooglePlayManager.instance.player.hiResImageUrl);
				DebugController.Log ("MyUserID: " + GooglePlayManager.instance.player.playerId);
			}
			// Random.Next excludes its upper bound, so RandomHash is between 1 and 19999; it
			// travels inside the serialized player package sent next.
			System.Random rnd = new System.Random ((int)DateTime.Now.Ticks);
			GameState.Instance.Player.RandomHash = rnd.Next (1, 20000);
			GooglePlayRTM.instance.SendDataToAll (GameState.Instance.Player.SerializeJSON (), GP_RTM_PackageType.RELIABLE);
		}
	}

	private void OnRoomCreated (GP_GamesStatusCodes code) {
		DebugController.Log ("OnRoomCreated " + code.ToString ());
	}

	private void OnRoomConnected (GP_GamesStatusCodes code) {
	}

	private void OnJoinedRoom (GP_GamesStatusCodes code) {
	}
    
	private void OnGCDataReceived (GP_RTM_Network_Package package) {
		// The first message after the room became active is the opponent's package, which supplies
		// the right team and the other player.
		if (messageCnt == 0) {
			DebugController.Log ("init message from: " + package.participantId);
			MultiplayerInitPackage opponent = new MultiplayerInitPackage ();
			opponent.DeserializeJSON (package.buffer);
			DebugController.Log (opponent.ToString ());
			GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, opponent.CurrentTeam);
			GameState.Instance.SetOtherPlayer (opponent);
			messageCnt++;
			return;
		}
		DebugController.Log ("OnGCDataReceived");
		messageCnt++;
		byte[] buffer = package.buffer;
		// The message is counted before short buffers are dropped, so a short second message still
		// moves messageCnt past the init step.
		if (buffer == null || buffer.Length < 4)
			return;
		// The first four bytes are the command id in the machine's byte order, the same layout
		// ApplyPackageBuffer reads.
		int cmdID = BitConverter.ToInt32 (buffer, 0);
        
		// Animal hits are round-bound. They run only if the board is on the round this counter
		// expects; otherwise the buffer is stored under the counter. Example: board at round 2
		// with gameRoundCnt 3 stores the buffer at key 3 and the counter becomes 4.
		if (cmdID <= 100) {
			if (SortBordManager.Instance.CurrentRoundCnt == gameRoundCnt)
				ApplyPackageBuffer (package.buffer);
			else {
                UnityEngine.Debug.Log("OnGCDataReceived 100, add to packagebuffer "+SortBordManager.Instance.CurrentRoundCnt+" "+gameRoundCnt);
				PackageBuffer [gameRoundCnt] = package.buffer;
            }
			gameRoundCnt++;
			return;
		}
        
		// Commands 101 to 103 act on totems and trash; they ignore rounds and run at once.
		if (cmdID == 101) {
			ApplyPackageBuffer (package.buffer);
			return;
		}
		if (cmdID == 102) {
			ApplyPackageBuffer (package.buffer);
			return;
		}
        if (cmdID == 103)
		{
            ApplyPackageBuffer(package.buffer);
            return;
		}
		// Commands 200 and 201 decide who placed the totem; like hits, they are round-bound and
		// share the same counter.
		if (cmdID == 200) {
			if (SortBordManager.Instance.CurrentRoundCnt == gameRoundCnt)
				ApplyPackageBuffer (package.buffer);
			else {
                UnityEngine.Debug.Log("OnGCDataReceived 200, add to packagebuffer " + SortBordManager.Instance.CurrentRoundCnt + " " + gameRoundCnt);
				PackageBuffer [gameRoundCnt] = package.buffer;
            }
			gameRoundCnt++;
			return;
		}
		if (cmdID == 201) {
			if (SortBordManager.Instance.CurrentRoundCnt == gameRoundCnt)
				ApplyPackageBuffer (package.buffer);
			else {
                UnityEngine.Debug.Log("OnGCDataReceived 201, add to packagebuffer " + SortBordManager.Instance.CurrentRoundCnt + " " + gameRoundCnt);
                PackageBuffer[gameRoundCnt] = package.buffer;
            }
			gameRoundCnt++;
			return;
		}
		// Game end, power-up, rematch and disconnect commands run at once.
		if (cmdID == 300) {
			ApplyPackageBuffer (package.buffer);
		}
		if (cmdID == 400) {
			ApplyPackageBuffer (package.buffer);
		}
		if (cmdID == 500) {
			ApplyPackageBuffer (package.buffer);
		}
		if (cmdID == 600) {
			ApplyPackageBuffer (package.buffer);
		}
	}
    
	/// <summary>
	/// Holds round-bound buffers that arrived before the board reached their round, keyed by
	/// gameRoundCnt at arrival. Writing the same key twice keeps only the later buffer.
	/// </summary>
	public Dictionary<int, byte[]> PackageBuffer = new Dictionary<int, byte[]> (); 

	/// <summary>
	/// Decodes one command buffer and runs it on the board. Buffers shorter than each layout needs
	/// are dropped without effect. Layouts: ids up to 100 are id plus Int64 (12 bytes), 200/201 and
	/// 400 are id plus Int32 (8 bytes), 300 is id, Int32 totem count, Double reaction time (16 bytes).
	/// </summary>
	public void ApplyPackageBuffer (byte[] packageBuffer) {
		if (packageBuffer == null || packageBuffer.Length < 4)
			return;
		int cmdId = BitConverter.ToInt32 (packageBuffer, 0);
        UnityEngine.Debug.Log("OnGCDataReceived ApplyPackageBuffer "+cmdId);

		// For ids up to 100 the id is the animal id itself. Example: a 12-byte buffer with id 7
		// and ticks 5000 calls HitAnimalById(7, 5000).
		if (cmdId <= 100) {
			if (packageBuffer.Length < 12)
				return;
			long ticksNeededByOtherPlayer = BitConverter.ToInt64 (packageBuffer, 4);
			DebugController.Log ("OnRealTimeMessageReceived: " + cmdId + " " + ticksNeededByOtherPlayer);
			SortBordManager.Instance.HitAnimalById (cmdId, ticksNeededByOtherPlayer);
			return;
		}
        
		// Commands 101 to 103 carry no payload, so four bytes are enough.
		if (cmdId == 101) {
			SortBordManager.Instance.DoActionAddToLeftTotem ();
			return;
		}
		if (cmdId == 102) {
			SortBordManager.Instance.DoActionAddToRightTotem ();
			return;
		}
        if (cmdId == 103)
		{
            // The trash command always targets the right side, which is the opponent's side on
            // this device.
            SortBordManager.Instance.DoActionAddToTrash(AnimalPlayerSide.Side.Right, true);
            return;
		}
		if (cmdId == 200) {
			if (packageBuffer.Length < 8)
				return;
			int subCmd = BitConverter.ToInt32 (packageBuffer, 4);
			// Set before SetHitAnimalById so the board treats this hit as a totem-placement
			// choice; 201 (the other device was faster) leaves the flag off.
			SortBordManager.Instance.IsChooseWhereTotemGoes = true;
			SortBordManager.Instance.SetHitAnimalById (subCmd);
			return;
		}
		if (cmdId == 201) {
			if (packageBuffer.Length < 8)
				return;
			int subCmd = BitConverter.ToInt32 (packageBuffer, 4);
			// The second argument is false, so this hit does not count as this player's placement
			// choice.
			SortBordManager.Instance.SetHitAnimalById (subCmd, false);
			return;
		}
		if (cmdId == 300) {
			if (packageBuffer.Length < 16)
				return;
			int otherPlayerTotemCount = BitConverter.ToInt32 (packageBuffer, 4);
			double otherPlayerReactionTime = BitConverter.ToDouble (packageBuffer, 8);
			// The opponent's totem count and reaction time end the game with a result on this
			// device.
			SortBordManager.Instance.ExitGameWithResult (otherPlayerTotemCount, otherPlayerReactionTime);
		}
		if (cmdId == 400) {
			if (packageBuffer.Length < 8)
				return;
			// The payload integer is cast straight to the power-up enum and passed on as the
			// opponent's power-up.
			PowerUp.PowerUpType powerUp = (PowerUp.PowerUpType)BitConverter.ToInt32 (packageBuffer, 4);
			TotemPower.Instance.OtherPlayerUsePowerUp (powerUp);
		}
		if (cmdId == 500) {
			ResultScreenManager.Instance.RequestRematch ();
		}
		if (cmdId == 600) {
			// A disconnect command goes through the same board handler as a platform peer
			// disconnect, with null for the peer list.
			SortBordManager.Instance.HandleActionPeersDisconnected (null);
		}
	}

	private void OnInvite (GP_Invite invitation) {
		DebugController.Log ("OnInvite: " + invitation.ToString ());
		// Reloads the pending invitations and remembers this id for the accept and reject dialogs.
		GooglePlayInvitationManager.instance.LoadAllInvitations ();
		inviteId = invitation.Id;
		// A waiting room for a Battle auto-match that is not in inviting mode is closed so the
		// player can answer the invite.
		if (GameState.Instance.CurrentScreen == GameState.GameScreen.WaitingScreen && MultiplayerWaitingRoomManager.Instance.CurrentWaitingRoomType == GameState.GameType.Battle && !MultiplayerWaitingRoomManager.Instance.IsInviting)
			MultiplayerWaitingRoomManager.Instance.CloseDialogMultiplayerWaitingRoom (true);
		// The invite dialog appears only on screens outside games, waiting rooms, tutorial results
		// and the daily highscore. Real-time invites open a Battle dialog, turn-based ones a
		// Challenge dialog, and other types open none.
		if (GameState.Instance.CurrentScreen != GameState.GameScreen.NetworkChallengeChallenger &&
		    GameState.Instance.CurrentScreen != GameState.GameScreen.NetworkChallengeChallenged && 
		    GameState.Instance.CurrentScreen != GameState.GameScreen.NetworkRealTimeMultiplayer && 
		    GameState.Instance.CurrentScreen != GameState.GameScreen.LocalMultiplayer && 
		    GameState.Instance.CurrentScreen != GameState.GameScreen.SinglePlayerGame && 
		    GameState.Instance.CurrentScreen != GameState.GameScreen.BotGame &&
		    GameState.Instance.CurrentScreen != GameState.GameScreen.MatchGame &&
		    GameState.Instance.CurrentScreen != GameState.GameScreen.WeightGame &&
		    GameState.Instance.CurrentScreen != GameState.GameScreen.WaitingScreen &&
		    GameState.Instance.CurrentScreen != GameState.GameScreen.TutorialResult &&
        GameState.Instance.CurrentScreen != GameState.GameScreen.MenuDailyHighscore) {
			MultiplayerInitPackage packageOther = new MultiplayerInitPackage (invitation.Participant.playerId, invitation.Participant.DisplayName, invitation.Participant.HiResImageUrl, -1, GameState.Team.None);
			if (invitation.InvitationType == GP_InvitationType.INVITATION_TYPE_REAL_TIME) {
				MatchResult match = new MatchResult (GameState.GameType.Battle, packageOther, "-1", GameState.WinLose.Tie, 0);
				DialogManager.Instance.OpenInviteDialog (DialogType.RealTimeMatchReceive, match, invitation);
			} else if (invitation.InvitationType == GP_InvitationType.INVITATION_TYPE_TURN_BASED) {
				MatchResult match = new MatchResult (GameState.GameType.Challenge, packageOther, "-1", GameState.WinLose.Tie, 0);
				DialogManager.Instance.OpenInviteDialog (DialogType.ChallengeReceive, match, invitation);
			}
		}
	}

	private void HandleOnActionConnectionStateChanged (GPConnectionState connectionState) {
		DebugController.Log (connectionState.ToString ());
	}


	private void HandleOnChallengeMultiplayerInviteAccepted () {
        AnalyticsController.Instance.LogEvent("MultiplayerInvitationAccepted", "Mode", "TurnBasedMultiplayer", true);
		// Cleared so OnRoomUpdated sends the init package again when the next room becomes active.
		rtmInitMessageSend = false;
		GooglePlayTBM.instance.AcceptInvitation (inviteId);
		GooglePlayInvitationManager.instance.LoadAllInvitations ();
		MultiplayerWaitingRoomManager.Instance.OpenDialogMultiplayerWaitingRoom (GameState.GameType.Challenge, false);
	}

	private void HandleOnRealTimeMultiplayerInviteAccepted () {
        AnalyticsController.Instance.LogEvent("MultiplayerInvitationAccepted", "Mode", "RealtimeMultiplayer", true);
		rtmInitMessageSend = false;
		// Accepts the invite held in inviteId, reloads the list and opens the Battle waiting room
		// in inviting mode.
		GooglePlayRTM.instance.AcceptInvitation (inviteId);
		GooglePlayInvitationManager.instance.LoadAllInvitations ();
		MultiplayerWaitingRoomManager.Instance.OpenDialogMultiplayerWaitingRoom (GameState.GameType.Battle, true);
	}

	private void HandleOnChallengeMultiplayerInviteRejected () {
        AnalyticsController.Instance.LogEvent("MultiplayerInvitationRejected", "Mode", "TurnBasedMultiplayer", true);
		// Declines the invite held in inviteId; reloading the invitations updates the pending list
		// in GameState.
		GooglePlayTBM.instance.DeclineInvitation (inviteId);
		GooglePlayInvitationManager.instance.LoadAllInvitations ();
	}

	private void HandleOnRealTimeMultiplayerInviteRejected () {
        AnalyticsController.Instance.LogEvent("MultiplayerInvitationRejected", "Mode", "RealtimeMultiplayer", true);
		GooglePlayRTM.instance.DeclineInvitation (inviteId);
		GooglePlayInvitationManager.instance.LoadAllInvitations ();
	}

	private void HandleOnInvitationInboxClosed (AndroidActivityResult result) {
		DebugController.Log ("HandleOnInvitationInboxClosed " + result.code);
		// Only a confirmed result from the invitation inbox opens the Battle waiting room; a
		// cancel leaves the current screen.
		if (result.code == AdroidActivityResultCodes.RESULT_OK)
			MultiplayerWaitingRoomManager.Instance.OpenDialogMultiplayerWaitingRoom (GameState.GameType.Battle, true);
	}

	/// <summary>
	/// Accepted invitation waiting for the save game; HandleOnSaveGameLoaded replays it.
	/// </summary>
	private GP_Invite tmpInvitation;

	private void OnInvitationAccepted (GP_Invite invitation) {
		// Before the save is loaded the invite is only stored, with no acceptance and no
		// analytics.
		if (GameState.Instance.CurrentSaveGame == null || !GameState.Instance.CurrentSaveGame.IsLoaded) {
			tmpInvitation = invitation;    
			return;
		}
		tmpInvitation = null;
		DebugController.Log ("OnInvitationAccepted " + invitation.Id + " " + invitation.Variant);
		// Real-time invites log two analytics events and are accepted through the real-time
		// service; turn-based invites are accepted through the turn-based service without logging.
		// Any other type only reloads the list.
		if (invitation.InvitationType == GP_InvitationType.INVITATION_TYPE_REAL_TIME) {
            AnalyticsController.Instance.LogEvent("OpenWithInviteNotification", "Mode", "RealtimeMultiplayer", true);
			AnalyticsController.Instance.LogEvent ("MultiplayerInvitationAccepted", "Mode", "RealtimeMultiplayer", true);
			GooglePlayRTM.instance.AcceptInvitation (invitation.Id);
		} else if (invitation.InvitationType == GP_InvitationType.INVITATION_TYPE_TURN_BASED)
			GooglePlayTBM.instance.AcceptInvitation (invitation.Id);
		GooglePlayInvitationManager.instance.LoadAllInvitations ();
	}

	private void ActionConnectionResultReceived (GooglePlayConnectionResult result) {
	}

	private void ActionMatchCreationCanceled (AndroidActivityResult result) {
	}

	/// <summary>
	/// Match result waiting for the save game; it is replayed and then cleared by
	/// ActionMatchInitiated.
	/// </summary>
	private GP_TBM_MatchInitiatedResult tmpMatchInitiatedResult;
	/// <summary>
	/// Deep link waiting for the save game; HandleActionAppInstalled clears it once it runs.
	/// </summary>
	private string tmpDeepLink;

	private void ActionMatchInitiated (GP_TBM_MatchInitiatedResult result) {
		if (GameState.Instance.CurrentSaveGame == null || !GameState.Instance.CurrentSaveGame.IsLoaded) {
			// Analytics are logged only on this deferred path, not when the result is replayed
			// later.
			tmpMatchInitiatedResult = result;            
            AnalyticsController.Instance.LogEvent("OpenWithInviteNotification", "Mode", "TurnBasedMultiplayer", true);
			return;
		}
		tmpMatchInitiatedResult = null;
		// A failed initiation shows a localized message with the raw status code and stops.
		if (!result.isSuccess) {
			AndroidMessage.Create (I2.Loc.ScriptLocalization.Get ("Message.MatchInitFailed", false), "Status code: " + result.response);
			return;
		}
		DebugController.Log ("### ActionMatchInitiated: " + result.Match);
		GP_TBM_Match match = result.Match;
		// The game starts only for an active match where it is this player's turn. ProcessTBMMatch
		// still runs for every successful result, so completed matches are recorded.
		bool isMyTurn = match.Status == GP_TBM_MatchStatus.MATCH_STATUS_ACTIVE && match.TurnStatus == GP_TBM_MatchTurnStatus.MATCH_TURN_STATUS_MY_TURN;
		if (isMyTurn) // match creation was pressed from notification
			StartCoroutine (StartTBMGame (match));
		ProcessTBMMatch (match);
	}

	private void HandleActionMatchesResultLoaded (GP_TBM_LoadMatchesResult matchesResult) {
		// Every loaded match goes through ProcessTBMMatch, whatever its status.
		foreach (KeyValuePair<string, GP_TBM_Match> pair in matchesResult.LoadedMatches)
			ProcessTBMMatch (pair.Value);
	}

	private IEnumerator StartTBMGame (GP_TBM_Match match) {
		// The one-second wait delays the board setup; a back press or waiting-room close in that
		// time stops the coroutine.
		yield return new WaitForSeconds (1f);
		// Match data means another player has already played: their seed, team, player package,
		// timing queues and score are loaded so this player answers the same board.
		if (match.Data != null && match.Data.Length > 0) {
            DebugController.Log("ChallengedByOtherPlayer, " + match.Id);
            AnalyticsController.Instance.LogEvent("MultiplayerInvitationAccepted", "Mode", "TurnBasedMultiplayer", true);
			MultiplayerTBMInitPackage matchData = new MultiplayerTBMInitPackage ();
			matchData.DeserializeJSON (match.Data);
			DebugController.Log ("matchData: " + matchData.ToString ());
			ChallengeBoard.GetComponent<ChallengeBordManager> ().CurrentPlayMode = ChallengeBordManager.PlayMode.ChallengedByOtherPlayer;
			ChallengeBoard.GetComponent<ChallengeBordManager> ().CurrentTurnBasedMatch = match;
			DefaultBoard.Seed = matchData.Seed;
			GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, matchData.PlayerData.CurrentTeam);
			GameState.Instance.SetOtherPlayer (matchData.PlayerData);
			GameState.Instance.CurrentScreen = GameState.GameScreen.NetworkChallengeChallenged;
			ChallengeBordManager.TimePowerUpUsedByOtherPlayerQueue = matchData.TimePowerUpUsedByPlayer;
			ChallengeBordManager.TimeAnimalWasMovedByOtherPlayerQueue = matchData.TimeAnimalWasMovedByPlayer;
			ChallengeBordManager.ChallengerTimerScoreFromOtherPlayer = matchData.ChallengerTimerScoreFromOtherPlayer;
			DebugController.Log ("TimeAnimalWasMovedByPlayer " + ChallengeBordManager.TimeAnimalWasMovedByOtherPlayerQueue.Count);
			DebugController.Log ("ChallengedByOtherPlayer, Seed " + DefaultBoard.Seed + ", " + ChallengeBordManager.ChallengerTimerScoreFromOtherPlayer);
		} else {
			// With no data this player is the challenger. The placeholder opponent is replaced by
			// any participant whose id differs from the local player's; with several, the last one
			// wins.
			GP_Participant otherParticipant = new GP_Participant ("0", "0", "0", string.Empty, string.Empty, "Random Player");
			for (int i = 0; i < match.Participants.Count; i++)
				if (GooglePlayManager.instance.player != null)
					if (match.Participants [i].playerId != GooglePlayManager.instance.player.playerId)
						otherParticipant = match.Participants [i];
			MultiplayerInitPackage packageInit = new MultiplayerInitPackage (otherParticipant.playerId, otherParticipant.DisplayName, otherParticipant.HiResImageUrl, 1, GameState.Team.None);
			GameState.Instance.SetOtherPlayer (packageInit);
			// The opponent gets the opposite team, because the match carries no team data yet.
			GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, (GameState.Instance.CurrentTeam == GameState.Team.Maya) ? GameState.Team.Native : GameState.Team.Maya);
			ChallengeBoard.GetComponent<ChallengeBordManager> ().CurrentPlayMode = ChallengeBordManager.PlayMode.ChallengePlayer;
			ChallengeBoard.GetComponent<ChallengeBordManager> ().CurrentTurnBasedMatch = match;
		}
	}

	private void ProcessTBMMatch (GP_TBM_Match match) {
		// A null match is logged and ignored.
		if (match == null) {
			DebugController.Log ("### ProcessTBMMatch match is null");
			return;
		}
		DebugController.Log ("check challenge " + match.Id);
		// Only completed matches are handled here; active ones change nothing.
		if (match.Status == GP_TBM_MatchStatus.MATCH_STATUS_COMPLETE) {
			DebugController.Log ("Challenge completed " + match.Id);
			// A result already marked as seen is not recorded twice.
			if (GameState.Instance.CurrentSaveGame.IsMatchResultSeen (match.Id)) {
				DebugController.Log ("Match Result already seen " + match.Id);
				return;
			}
			MultiplayerTBMFinalPackage finalPackage = new MultiplayerTBMFinalPackage ();
            
			finalPackage.DeserializeJSON (match.Data);
			// The final package holds the data of the player who submitted it; when that is the
			// local player it is this player's own submission and is skipped.
			if (GooglePlayManager.instance.player != null)
				if (finalPackage.PlayerData.PlayerId == GooglePlayManager.instance.player.playerId) {
					DebugController.Log ("Challenge contains my player id!");
					return;
				}
			DebugController.Log ("Challenge completed data: " + finalPackage.ToString ());
			// The result is inverted: the package holds the submitter's outcome, so their Loss is
			// recorded as this player's Win, their Win as a Loss, and a Tie stays a Tie.
			if (finalPackage.WinLoseResult == GameState.WinLose.Loss)
				GameState.Instance.UpdateWinLossProgress (GameState.GameType.Challenge, GameState.WinLose.Win, finalPackage.PlayerData, match.Id, match.LastUpdatedTimestamp, finalPackage, false);
			if (finalPackage.WinLoseResult == GameState.WinLose.Win)
				GameState.Instance.UpdateWinLossProgress (GameState.GameType.Challenge, GameState.WinLose.Loss, finalPackage.PlayerData, match.Id, match.LastUpdatedTimestamp, finalPackage, false);
			if (finalPackage.WinLoseResult == GameState.WinLose.Tie)
				GameState.Instance.UpdateWinLossProgress (GameState.GameType.Challenge, GameState.WinLose.Tie, finalPackage.PlayerData, match.Id, match.LastUpdatedTimestamp, finalPackage, false);
			// Adds a challenge notification for the match after the result has been recorded.
			GameState.Instance.AddChallengeNotification (match.Id);

		}
	}

	private void ActionMatchUpdated (GP_TBM_UpdateMatchResult result) {
		ProcessTBMMatch (result.Match);
	}

	private void OnPlayerConnected () {
		// Cancels a pending switch to offline mode if the connection comes back within its 5
		// seconds.
		CancelInvoke ("ShowOfflineMode");
		DebugController.Log ("OnPlayerConnected");
		IsPlayerConnected = true;
		// Once connected, this loads players, registers invitation and match listeners, and loads
		// saved games, which leads to HandleOnSaveGameLoaded.
		GooglePlayManager.instance.loadConnectedPlayers ();
		GooglePlayInvitationManager.instance.RegisterInvitationListener ();
		GooglePlaySavedGamesManager.instance.LoadAvailableSavedGames ();
        GooglePlayTBM.instance.RegisterMatchUpdateListener();
	}

	private void OnPlayerDisconnected () {
		DebugController.Log ("OnPlayerDisconnected");
		IsPlayerConnected = false;
		// Offline mode follows 5 seconds later unless OnPlayerConnected cancels it first.
		Invoke ("ShowOfflineMode", 5f);
	}

	private void ShowOfflineMode () {
		if (OnDisconnected != null)
			OnDisconnected ();
		// Hides the totem, then opens the main menu one second later.
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.OffScreen;
		Invoke ("OpenMainMenu", 1f);
	}

	private void OnPeerDeclined (string[] results) {
		// Shows a localized declined message and closes the waiting room.
		AndroidMessage.Create (I2.Loc.ScriptLocalization.Get ("Message.Declined", false), I2.Loc.ScriptLocalization.Get ("Message.Declined.Text", false));
		MultiplayerWaitingRoomManager.Instance.CloseDialogMultiplayerWaitingRoom (true);
	}

	private void OnFriendListLoaded (GooglePlayResult result) {
		// Removes itself on its first call, so only one friends-list load per enable is logged;
		// OnEnable adds it again.
		GooglePlayManager.ActionFriendsListLoaded -= OnFriendListLoaded;
		if (result.isSuccess) {
			AnalyticsController.Instance.LogEvent ("FriendsCount", "Count", GooglePlayManager.instance.friendsList.Count.ToString (), false);
		}
	}

	private void HandleOnInvitationRemoved (string invitation) {
		// Reloads the invitations, tells the player the invite was revoked and closes any open
		// match dialog.
		GooglePlayInvitationManager.instance.LoadAllInvitations ();
		AndroidMessage.Create (I2.Loc.ScriptLocalization.Get ("Message.RevokeInvite", false), I2.Loc.ScriptLocalization.Get ("Message.RevokeInvite.Text", false));
		DialogManager.Instance.ActionCloseMatchDialog ();
	}

	private void HandleOnInvitationLoaded (List<GP_Invite> invitations) {
		bool isIn = false;
		// Null entries are skipped in the check but stay in the list stored next.
		for (int i = 0; i < invitations.Count; i++) {
			if (invitations [i] == null)
				continue;
			if (tmpInvitedByPlayer != null)
				if (invitations [i].Id == tmpInvitedByPlayer.Id)
					isIn = true;
			DebugController.Log ("PendingInvitation " + invitations [i].Id);
		}
		GameState.Instance.PendingInvitations = invitations;
		// The deep-link invite is appended when the reloaded list lacks its id, so it survives
		// every reload.
		if (tmpInvitedByPlayer != null)
			if (!isIn)
				GameState.Instance.PendingInvitations.Add (tmpInvitedByPlayer);
	}

	private GP_Invite tmpInvitedByPlayer;

	private bool isDummyDataLoaded;

	private void OnApplicationPause (bool pauseStatus) {
		DebugController.Log ("OnApplicationPause " + pauseStatus);
		// Listener changes are skipped while offline, because the listeners were never registered.
		if (!IsPlayerConnected)
			return;
		// Pausing removes the invitation and match listeners, and resuming registers them again.
		if (pauseStatus) {
			GooglePlayInvitationManager.instance.UnregisterInvitationListener ();
            GooglePlayTBM.instance.UnregisterMatchUpdateListener();
		} else {
			GooglePlayInvitationManager.instance.RegisterInvitationListener ();
            GooglePlayTBM.instance.RegisterMatchUpdateListener();
		}
	}

	private void SetChallengeToDone () {
		// The next challenge appears at midnight after the current server PST day. Example: a
		// server time of 15:30 becomes 00:00 of the following day.
		DateTime dt = TimeController.Instance.CurrentServerPSTTime;
		DateTime dtNextDay = new DateTime (dt.Year, dt.Month, dt.Day, 0, 0, 0);
		dtNextDay = dtNextDay.Add (new TimeSpan (1, 0, 0, 0));
		// The first game mode ever played is logged as FirstGameMode and the save flag is set;
		// later plays log GameMode.
		if (!GameState.Instance.CurrentSaveGame.PlayedFirstGameMode) {
            AnalyticsController.Instance.LogEvent("FirstGameMode", "Mode", "DailyChallenge", true);
			GameState.Instance.CurrentSaveGame.PlayedFirstGameMode = true;
		} else
            AnalyticsController.Instance.LogEvent("GameMode", "Mode", "DailyChallenge", true);
		GameState.Instance.CurrentSaveGame.ChallengeDone = true;
		GameState.Instance.CurrentSaveGame.TimeNextChallengeAppears = dtNextDay;
		GameState.Instance.UpdateGameState ();
	}

	private void HandleOnBackButtonPressed () {
		// In offline mode the back button also disconnects from the service, ending a connection
		// attempt still under way.
		if (!IsPlayerConnected) //Player is in offline mode
			GooglePlayConnection.instance.disconnect ();
		// Stops all coroutines and cancels every pending Invoke of this component, including
		// delayed menu openings, offline switches and the turn-based game setup.
		StopAllCoroutines ();
		CancelInvoke ();
	}

	private void FillWithDummyData () {
		if (isDummyDataLoaded)
			return;
		isDummyDataLoaded = true;
	}

	/// <summary>
	/// True once this device has sent its init package in the current room; reset by the create and
	/// accept methods.
	/// </summary>
	private bool rtmInitMessageSend;

	/// <summary>
	/// Set by LeaveRoom so that OnRoomUpdated repeats the leave request once.
	/// </summary>
	private bool isLeavingRoom;

	private void SendDummyRTMRoom () {
	}

	private void SendDummyRTMOpponent () {
	}
}
