/*
 * Runs three pop-up dialogs for match invites, having no friends to play with, and exiting the
 * game. Each dialog grows in and shrinks out with iTween over 0.5 s, and static events tell
 * listeners when a dialog opens or closes and when an invite is accepted or rejected. A match
 * dialog is filled from a MatchResult and styled by team, and its dialog type and result are
 * stored. The accept and decline buttons later branch on that stored state.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using UnityEngine.UI;

public class DialogManager : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so it stays null until this component has woken, and the last instance to wake
	/// replaces any earlier one.
	/// </summary>
	public static DialogManager Instance;

	#region DELEGATES
	public delegate void DialogOpenClosedAction(bool isOpen);
	public static event DialogOpenClosedAction OnDialogOpenClosed;

	public delegate void ChallengeMultiplayerInviteAcceptedAction();
	public static event ChallengeMultiplayerInviteAcceptedAction OnChallengeMultiplayerInviteAccepted;

	public delegate void RealTimeMultiplayerInviteAcceptedAction();
	public static event RealTimeMultiplayerInviteAcceptedAction OnRealTimeMultiplayerInviteAccepted;

	public delegate void ChallengeMultiplayerInviteRejectedAction();
	public static event ChallengeMultiplayerInviteRejectedAction OnChallengeMultiplayerInviteRejected;

	public delegate void RealTimeMultiplayerInviteRejectedAction();
	public static event RealTimeMultiplayerInviteRejectedAction OnRealTimeMultiplayerInviteRejected;
	#endregion DELEGATES

	#region MONOBEHAVIOUR
	void Awake() {
		Instance = this;
	}
	#endregion MONOBEHAVIOUR

	#region VARIABLES
	[SerializeField]
	private GameObject dialogMatch;

	[SerializeField]
	private GameObject dialogNoFriends;

	[SerializeField]
	private GameObject dialogExit;

	[SerializeField]
	private GameObject dialogTweenObject;

	[SerializeField]
	private GameObject dialogNoFriendsTweenObject;

	[SerializeField]
	private GameObject dialogExitTweenObject;

	[SerializeField]
	private Text textPlayerName;

	[SerializeField]
	private Text textPlayerLevel;

	[SerializeField]
	private Text textGameMode;

	[SerializeField]
	private Text textDescription;

	[SerializeField]
	private Image imagePlayerAvatar;

	[SerializeField]
	private Image imageBackground;

	[SerializeField]
	private Image imageBackgroundAvatar;

	[SerializeField]
	private Outline[] Outlines;

	[SerializeField]
	private Sprite spriteBgMaya;

	[SerializeField]
	private Sprite spriteBgNative;

	[SerializeField]
	private Sprite spriteBgAvatarMaya;

	[SerializeField]
	private Sprite spriteBgAvatarNative;

	/// <summary>
	/// Set each time a match dialog opens, and read by ActionAcceptMatch and ActionDeclineMatch to
	/// pick the button's effect.
	/// </summary>
	private DialogType currentDialogType;

	private MatchResult matchResult;

	/// <summary>
	/// Only ever replaced by a non-null invitation, so it can still hold one from an earlier
	/// dialog.
	/// </summary>
	private GP_Invite currentInvitation;
	#endregion VARIABLES

	#region PUBLIC_METHODS
	/// <summary>
	/// A null invitation leaves the previously stored one in place, and a decline would then remove
	/// that older one.
	/// </summary>
	public void OpenInviteDialog(DialogType dialogType, MatchResult result, GP_Invite invitation) {
		if (invitation != null) {
			currentInvitation = invitation;
		}
		OpenMatchDialog(dialogType, result);
	}

	public void OpenMatchDialog(DialogType dialogType, MatchResult result) {
		currentDialogType = dialogType;
		matchResult = result;
		textPlayerName.text = result.OtherPlayer.PlayerName;
		// A level of zero or below shows a dash, e.g. 7 gives the localized "Level" plus " 7",
		// while 0 gives "Level -".
		if (result.OtherPlayer.CurrentLevel > 0) {
			textPlayerLevel.text = ScriptLocalization.Get("Level") + " " + result.OtherPlayer.CurrentLevel;
		} else {
			textPlayerLevel.text = ScriptLocalization.Get("Level") + " -";
		}
		// Match types other than Battle and Challenge leave the game-mode text as it was from the
		// last dialog.
		switch (result.MatchType) {
			case GameState.GameType.Battle:
				textGameMode.text = ScriptLocalization.Get("Tower Match");
				break;
			case GameState.GameType.Challenge:
				textGameMode.text = ScriptLocalization.Get("Time Tower");
				break;
		}
		switch (currentDialogType) {
			case DialogType.ChallengeSend:
			case DialogType.RealTimeMatchSend:
				textDescription.text = ScriptLocalization.Get("Dialog.ChallengeTo");
				break;
			case DialogType.ChallengeReceive:
			case DialogType.RealTimeMatchReceive:
				textDescription.text = ScriptLocalization.Get("Dialog.ChallengedYou");
				break;
		}
		// An opponent with no team takes the local player's team style instead.
		if (result.OtherPlayer.CurrentTeam == GameState.Team.None) {
			if (GameState.Instance.CurrentTeam == GameState.Team.Maya) {
				ChangeStyle(GameState.Team.Maya);
			}
			else {
				ChangeStyle(GameState.Team.Native);
			}
		}
		else {
			ChangeStyle(result.OtherPlayer.CurrentTeam);
		}
		// The team passed in is the opposite of the local player's: Maya becomes Native, and any
		// other team becomes Maya.
		StartCoroutine(Helpers.LoadImage(imagePlayerAvatar, result.OtherPlayer.AvatarUrl, (GameState.Instance.CurrentTeam == GameState.Team.Maya ? GameState.Team.Native : GameState.Team.Maya)));
		ShowDialog();
	}

	/// <summary>
	/// Any team other than Maya, None included, gets the Native sprites and outline colour.
	/// </summary>
	private void ChangeStyle(GameState.Team team) {
		if (team == GameState.Team.Maya) {
			Color color = new Color(0.2f, 0.15f, 0.110f, 1);
			imageBackground.sprite = spriteBgMaya;
			imageBackgroundAvatar.sprite = spriteBgAvatarMaya;
			for (int i = 0; i < Outlines.Length; i++)
				Outlines [i].effectColor = color;
		}
		else {
			Color color = new Color(0.41f, 0.08f, 0f, 1);
			imageBackground.sprite = spriteBgNative;
			imageBackgroundAvatar.sprite = spriteBgAvatarNative;
			for (int i = 0; i < Outlines.Length; i++)
				Outlines [i].effectColor = color;
		}

	}

	/// <summary>
	/// StopCoroutine by name only finds coroutines started by name, which is why
	/// ActionCloseMatchDialog starts CloseDialog with a string.
	/// </summary>
	private void ShowDialog() {
		// A close still pending from the last dialog would hide this one, so it is stopped.
		StopCoroutine("CloseDialog");
		dialogMatch.SetActive(true);
		if (OnDialogOpenClosed != null) {
			OnDialogOpenClosed(true);
		}
		// Stopping first cancels a shrink tween still running, so the grow tween is not fought by
		// it.
		iTween.Stop(dialogTweenObject);
		iTween.ScaleTo(dialogTweenObject, iTween.Hash("scale", Vector3.one, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
	}

	public void OpenExitDialog() {
		// The dialog stays active during its 0.5 s close, so calls made while it shrinks are
		// ignored rather than reopening it.
		if (dialogExit.activeSelf)
			return;
		dialogExit.SetActive(true);
		if (OnDialogOpenClosed != null) {
			OnDialogOpenClosed(true);
		}
		iTween.Stop(dialogExitTweenObject);
		iTween.ScaleTo(dialogExitTweenObject, iTween.Hash("scale", Vector3.one, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
	}
	public void ActionCloseExitDialog() {
		StartCoroutine(CloseExitDialog());
	}
	/// <summary>
	/// ExitGame is called right away and does not wait for the close coroutine to finish.
	/// </summary>
	public void ActionQuit() {
		StartCoroutine(CloseExitDialog());
		GUIManager.Instance.ExitGame();
	}
	/// <summary>
	/// Shrinks to 0.001 rather than zero, then waits the same 0.5 s as the tween before
	/// deactivating and firing the closed event.
	/// </summary>
	private IEnumerator CloseExitDialog() {
		iTween.Stop(dialogExitTweenObject);
		iTween.ScaleTo(dialogExitTweenObject, iTween.Hash("scale", Vector3.one * 0.001f, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
		yield return new WaitForSeconds(0.5f);
		dialogExit.SetActive(false);
		if (OnDialogOpenClosed != null) {
			OnDialogOpenClosed(false);
		}
	}
	/// <summary>
	/// Unlike the exit dialog there is no guard, so a reopen stops a pending close and grows the
	/// same object back.
	/// </summary>
	public void OpenNoFriendsDialog() {
		StopCoroutine("CloseNoFriendsDialog");
		dialogNoFriends.SetActive(true);
		if (OnDialogOpenClosed != null) {
			OnDialogOpenClosed(true);
		}
		iTween.Stop(dialogNoFriendsTweenObject);
		iTween.ScaleTo(dialogNoFriendsTweenObject, iTween.Hash("scale", Vector3.one, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
	}

	private IEnumerator CloseNoFriendsDialog() {
		iTween.Stop(dialogNoFriendsTweenObject);
		iTween.ScaleTo(dialogNoFriendsTweenObject, iTween.Hash("scale", Vector3.one * 0.001f, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
		yield return new WaitForSeconds(0.5f);
		dialogNoFriends.SetActive(false);
		if (OnDialogOpenClosed != null) {
			OnDialogOpenClosed(false);
		}
	}

	public void ActionCloseNoFriends() {
		// Started by name so that OpenNoFriendsDialog's StopCoroutine can cancel it.
		StartCoroutine("CloseNoFriendsDialog");
	}

	public void ActionPlayNow() {
		// Passes an empty id, whereas the match dialog's real-time send path passes the opponent's
		// player id.
		GooglePlayMultiplayerManager.Instance.CreateQuickGame(string.Empty);
		AnalyticsController.Instance.LogEvent("NoFriendsDialog", "Button", "PlayNow", true);
		StartCoroutine("CloseNoFriendsDialog");
	}

	public void ActionInvite() {
		AnalyticsController.Instance.LogEvent("NoFriendsDialog", "Button", "Invite", true);
		GUIManager.Instance.OpenShareIntent();
		StartCoroutine("CloseNoFriendsDialog");
	}
	#endregion PUBLIC_METHODS

	#region PRIVATE_METHODS
	/// <summary>
	/// Hides the match dialog. It has the same shrink-wait-deactivate order as the other close
	/// coroutines, and ShowDialog can cancel it.
	/// </summary>
	private IEnumerator CloseDialog() {
		iTween.Stop(dialogTweenObject);
		iTween.ScaleTo(dialogTweenObject, iTween.Hash("scale", Vector3.one * 0.001f, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
		yield return new WaitForSeconds(0.5f);
		dialogMatch.SetActive(false);
		if (OnDialogOpenClosed != null) {
			OnDialogOpenClosed(false);
		}
	}

	public void ActionCloseMatchDialog() {
		StartCoroutine("CloseDialog");
	}

	/// <summary>
	/// The receive types only raise events for listeners. The send types start the match
	/// themselves, but only when a result is stored. Every branch then closes the dialog.
	/// </summary>
	public void ActionAcceptMatch() {
		switch (currentDialogType) {
			case DialogType.ChallengeReceive:
				if (OnChallengeMultiplayerInviteAccepted != null) {
					OnChallengeMultiplayerInviteAccepted();
				}
				break;
			case DialogType.RealTimeMatchReceive:
				if (OnRealTimeMultiplayerInviteAccepted != null) {
					OnRealTimeMultiplayerInviteAccepted();
				}
				break;
			case DialogType.ChallengeSend:
				if (matchResult != null) {
					// Creates a turn-based match with the opponent's id, then shows the waiting
					// room for a Challenge game.
					SA_Singleton<GooglePlayTBM>.instance.CreateMatch(1, 1, new string[] { matchResult.OtherPlayer.PlayerId });
					MultiplayerWaitingRoomManager.Instance.OpenDialogMultiplayerWaitingRoom(GameState.GameType.Challenge, false);
				}
				break;
			case DialogType.RealTimeMatchSend:
				if (matchResult != null) {
					GooglePlayMultiplayerManager.Instance.CreateQuickGame(matchResult.OtherPlayer.PlayerId);
				}
				break;
		}
		ActionCloseMatchDialog();
	}

	/// <summary>
	/// The send types only close the dialog.
	/// </summary>
	public void ActionDeclineMatch() {
		switch (currentDialogType) {
			case DialogType.ChallengeReceive:
				if (OnChallengeMultiplayerInviteRejected != null) {
					// The invitation is removed from pending only when the matching rejected event
					// has a subscriber; with none, it stays pending and only the dialog closes.
					if (currentInvitation != null) {
						GameState.Instance.PendingInvitations.Remove(currentInvitation);
					}
					OnChallengeMultiplayerInviteRejected();
				}
				break;
			case DialogType.RealTimeMatchReceive:
				if (OnRealTimeMultiplayerInviteRejected != null) {
					if (currentInvitation != null) {
						GameState.Instance.PendingInvitations.Remove(currentInvitation);
					}
					OnRealTimeMultiplayerInviteRejected();
				}
				break;
			case DialogType.ChallengeSend:
				break;
			case DialogType.RealTimeMatchSend:
				break;
		}
		ActionCloseMatchDialog();
	}
	#endregion PRIVATE_METHODS
}
