/*
 * Fills one invitation row in the history list and handles a tap on it. A row keeps the invitation
 * it was given. With no invitation it offers sharing, with an Id of "-1" it starts a quick game
 * itself, and otherwise it hands the invitation to subscribers of OnInvitationClicked.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class InviteItemData : MonoBehaviour
{
    public delegate void OnInvitationClickedAction(GP_Invite invitation);

    [SerializeField]
    Text challengerText;
    [SerializeField]
    Text typeText;
    [SerializeField]
    Image avatar;
    [SerializeField]
    Image gameSymbol;
    [SerializeField]
    Sprite timeTowerSprite;
    [SerializeField]
    Sprite towerMatchSprite;

    GP_Invite invitation;

    public static event OnInvitationClickedAction OnInvitationClicked;

    public void ParseInvitationData(GP_Invite invite)
    {
        // A null invite returns before anything is set, so the row keeps no invitation and acts
        // like the default row when clicked.
        if (invite == null)
        {
            return;
        }

        string source = string.Empty;

        if (invite.Id == "-1")
        {
            source = ScriptLocalization.Get("ScoreResult.Invited", false);
        }
        else
        {
            source = ScriptLocalization.Get("Newsfeed.ChallengeReceived", false);
        }

        // The localized text carries a <Player> placeholder that takes the inviter's display name.
        source = source.Replace("<Player>", invite.Participant.DisplayName);

        challengerText.text = source;

        // Only real time invites get the Tower Match label and sprite; turn based and any other
        // type get Time Tower.
        if (invite.InvitationType == GP_InvitationType.INVITATION_TYPE_REAL_TIME)
        {
            typeText.text = ScriptLocalization.Get("Tower Match", false);
            gameSymbol.sprite = towerMatchSprite;
        }
        else
        {
            typeText.text = ScriptLocalization.Get("Time Tower", false);
            gameSymbol.sprite = timeTowerSprite;
        }

        // Kept for InvitationClickedAction to decide what a tap does.
        invitation = invite;

        // Any team other than Maya loads the avatar with the Native fallback.
        StartCoroutine(Helpers.LoadImage(avatar, Helpers.CorrectHighResURL(invite.Participant.HiResImageUrl), GameState.Instance.CurrentTeam == GameState.Team.Maya ? GameState.Team.Maya : GameState.Team.Native));
        avatar.enabled = true;
    }

    /// <summary>
    /// Only the label is set; invitation stays null, so a click opens the share intent.
    /// </summary>
    public void InitInvitation()
    {
        typeText.text = ScriptLocalization.Get("LessPlayers", false);
    }

    public void InvitationClickedAction()
    {
        /* init shareintent action */
        if (invitation == null)
        {
            GUIManager.Instance.OpenShareIntent();
        }
        else
        {
            /* Quick game invite: start the quick game directly */
            if (invitation.Id == "-1")
            {
                GooglePlayMultiplayerManager.Instance.CreateQuickGame(invitation.Participant.playerId);
            }
            else
            {
                // The event is static, so every row raises the same event, and it is raised only
                // when something has subscribed.
                if (OnInvitationClicked != null)
                {
                    OnInvitationClicked(invitation);
                }
            }
        }
    }
}
