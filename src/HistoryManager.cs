/*
 * Builds a scrollable list under content that shows either past match results or pending
 * invitations, switched by two tab buttons. The open tab is recorded only by its button being
 * non-interactable, and RefreshInvitationList and SetFilter read that to decide which list to
 * rebuild. Each rebuild clears content, then instantiates one prefab per entry, or a single
 * default item when nothing was added. A badge shows the pending invitation count and is hidden
 * when the invitations tab opens. An optional game type filter narrows both lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using I2.Loc;

public class HistoryManager : MonoBehaviour
{
    [SerializeField]
    GameObject resultItem;
    [SerializeField]
    GameObject inviteItem;
    [SerializeField]
    GameObject defaultInviteItem;
    [SerializeField]
    GameObject content;
    [SerializeField]
    Button ButtonResults;
    [SerializeField]
    Text TextButtonResults;
    [SerializeField]
    Image ImageButtonResults;
    [SerializeField]
    Button ButtonInvites;
    [SerializeField]
    Text TextButtonInvites;
    [SerializeField]
    Image ImageButtonInvites;
    [SerializeField]
    Text TextBadge;
    [SerializeField]
    GameObject Badge;
    [SerializeField]
    Color ButtonImageActiveColor;
    [SerializeField]
    Color ButtonImageInactiveColor;
    [SerializeField]
    Color ButtonTextActiveColor;
    [SerializeField]
    Color ButtonTextInactiveColor;

    /// <summary>
    /// None shows every match type; Battle or Challenge limits both lists.
    /// </summary>
    GameState.GameType gameTypeFilter = GameState.GameType.None;
		int lastInviteCount;

    /// <summary>
    /// Subscribes first, then builds the results tab, then sets the badge from the invitations
    /// GameState already holds, so invitations loaded before enable still show a count.
    /// </summary>
    void OnEnable()
    {
        DialogManager.OnRealTimeMultiplayerInviteRejected += RefreshInvitationList;
        DialogManager.OnChallengeMultiplayerInviteRejected += RefreshInvitationList;

        GooglePlayInvitationManager.ActionInvitationLoaded += HandleActionInvitationLoaded;
        ActionShowResults();
        HandleActionInvitationLoaded(GameState.Instance.PendingInvitations);
    }

    /// <summary>
    /// Removes the same three handlers, so static events do not rebuild a disabled panel.
    /// </summary>
    void OnDisable()
    {
        GooglePlayInvitationManager.ActionInvitationLoaded -= HandleActionInvitationLoaded;

        DialogManager.OnRealTimeMultiplayerInviteRejected -= RefreshInvitationList;
        DialogManager.OnChallengeMultiplayerInviteRejected -= RefreshInvitationList;
    }

    /// <summary>
    /// Runs after an invitation is rejected and only rebuilds when the invitations tab is open.
    /// Invoke finds the method by its name string after a quarter second, so the string must stay
    /// equal to the method name.
    /// </summary>
    void RefreshInvitationList()
    {
        if (ButtonInvites.interactable == false)
        {
            Invoke("ActionShowInvites", 0.25f);
        }
    }

    /// <summary>
    /// The badge is shown when GameState holds any pending invitation, but its number comes from
    /// the list passed in; OnEnable passes the GameState list itself, so there both agree.
    /// </summary>
    void HandleActionInvitationLoaded(List<GP_Invite> invites)
    {
        // in initializing phase, we should disable member reference or return from here.
        if (GameState.Instance == null)
            return;

        if (GameState.Instance.PendingInvitations.Count > 0)
        {
            Badge.SetActive(true);
            TextBadge.text = invites.Count.ToString();
        }
        else
        {
            Badge.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the results tab. The saved results are copied into a new list, so reversing it
    /// leaves the saved order alone and the last saved entries are shown first.
    /// </summary>
    void CreateResultHistory()
    {
        ClearHistory();

        List<MatchResult> results = new List<MatchResult>();
        results.AddRange(GameState.Instance.CurrentSaveGame.MatchResults);
        results.Reverse();

        // The first loop counts every result once, and the second loop counts each duplicate once
        // more. itemCount is therefore zero only when the save holds no results, so a filter that
        // hides everything leaves the list empty without the default item.
        int itemCount = 0;

        // Each set starts with every opponent seen, whatever the match type. The second loop
        // removes an opponent on first use, so only the newest Battle and the newest Challenge
        // result per opponent are shown.
        List<string> usedIDsBattle = new List<string>();
        List<string> usedIDsChallenge = new List<string>();

        foreach (MatchResult item in results)
        {
            if (!usedIDsBattle.Contains(item.OtherPlayer.PlayerId))
            {
                usedIDsBattle.Add(item.OtherPlayer.PlayerId);
            }

            if (!usedIDsChallenge.Contains(item.OtherPlayer.PlayerId))
            {
                usedIDsChallenge.Add(item.OtherPlayer.PlayerId);
            }

            itemCount++;
        }

        // Example, saved oldest first: A Battle, A Battle, A Challenge. After reversing, A
        // Challenge is shown and A leaves the Challenge set. The next A Battle is shown and A
        // leaves the Battle set. The oldest A Battle finds A in neither set and falls to the else
        // branch.
        foreach (MatchResult item in results)
        {
            if (gameTypeFilter != GameState.GameType.None && item.MatchType != gameTypeFilter)
                continue;

            if (usedIDsBattle.Contains(item.OtherPlayer.PlayerId) && item.MatchType == GameState.GameType.Battle)
            {
                AddHistoryItem(item);
                usedIDsBattle.Remove(item.OtherPlayer.PlayerId);
            }
            else if (usedIDsChallenge.Contains(item.OtherPlayer.PlayerId) && item.MatchType == GameState.GameType.Challenge)
            {
                AddHistoryItem(item);
                usedIDsChallenge.Remove(item.OtherPlayer.PlayerId);
            }
            else
            {
                itemCount++;
            }
				}

				if (itemCount == 0)
				{
				    AddDefaultInvitationItem();
				}
    }

    /// <summary>
    /// Rebuilds the invitations tab from GameState's pending invitations in their stored order,
    /// adding the default item when the filter leaves none.
    /// </summary>
    void CreateInviteHistory()
    {
        ClearHistory();

        int numberOfInvitesAdded = 0;

        // Real time invites belong to the Battle filter and turn based invites to the Challenge
        // filter; any other invitation type passes every filter.
        foreach (GP_Invite invitation in GameState.Instance.PendingInvitations)
        {
            if (gameTypeFilter != GameState.GameType.None)
            {
                if (invitation.InvitationType == GP_InvitationType.INVITATION_TYPE_REAL_TIME && gameTypeFilter != GameState.GameType.Battle)
                    continue;

                if (invitation.InvitationType == GP_InvitationType.INVITATION_TYPE_TURN_BASED && gameTypeFilter != GameState.GameType.Challenge)
                    continue;
            }

            AddInviteItem(invitation);
            numberOfInvitesAdded++;
        }

        if (numberOfInvitesAdded < 1)
        {
            AddDefaultInvitationItem();
        }
    }

    /// <summary>
    /// Adds one result row and decides whether it carries a new-entry mark.
    /// </summary>
    void AddHistoryItem(MatchResult currentItem)
    {
        GameObject currentObject = GameObject.Instantiate(resultItem);
        // SetParent keeps the world transform by default, which can change the local scale under a
        // scaled canvas; resetting it to one keeps the prefab's own size.
        currentObject.transform.SetParent(content.transform);
        currentObject.transform.localScale = Vector3.one;

        HistoryItem historyItem = currentObject.GetComponent<HistoryItem>();

        bool hasNewEntry = false;

        // For each notification string, the first saved result whose MatchId appears inside that
        // string is taken, and the search for that notification stops there. The row is marked
        // when that result has the same opponent and match type, so a notification for any match
        // against that opponent in that mode marks the shown row.
        foreach (string matchId in GameState.Instance.CurrentSaveGame.ChallengeResultNotifications)
        {
            foreach (MatchResult match in GameState.Instance.CurrentSaveGame.MatchResults)
            {
                if (matchId.Contains(match.MatchId))
                {
                    if (currentItem.OtherPlayer.PlayerId == match.OtherPlayer.PlayerId && currentItem.MatchType == match.MatchType)
                    {
                        hasNewEntry = true;
                    }
                    break;
                }
            }
        }

        historyItem.ParseMatchData(currentItem, hasNewEntry);
    }

    void AddInviteItem(GP_Invite invite)
    {
        GameObject currentObject = GameObject.Instantiate(inviteItem);
        currentObject.transform.SetParent(content.transform);
        currentObject.transform.localScale = Vector3.one;

        currentObject.GetComponent<InviteItemData>().ParseInvitationData(invite);
    }

    /// <summary>
    /// The default row gets no invitation, so clicking it opens the share intent in
    /// InviteItemData.InvitationClickedAction.
    /// </summary>
    void AddDefaultInvitationItem()
    {
        GameObject currentObject = GameObject.Instantiate(defaultInviteItem);
        currentObject.transform.SetParent(content.transform);
        currentObject.transform.localScale = Vector3.one;

        currentObject.GetComponent<InviteItemData>().InitInvitation();
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so removing children while iterating the
    /// transform is allowed. The old rows still exist during that frame beside the new ones added
    /// after.
    /// </summary>
    void ClearHistory()
    {
        foreach (Transform currentItem in content.transform)
        {
            GameObject.Destroy(currentItem.gameObject);
        }
    }

    /// <summary>
    /// Making the results button non-interactable marks the results tab as the open one for
    /// SetFilter and RefreshInvitationList.
    /// </summary>
    public void ActionShowResults()
    {
        CreateResultHistory();

        ButtonResults.interactable = false;
        ImageButtonResults.color = ButtonImageActiveColor;
        TextButtonResults.color = ButtonTextActiveColor;

        ButtonInvites.interactable = true;
        ImageButtonInvites.color = ButtonImageInactiveColor;
        TextButtonInvites.color = ButtonTextInactiveColor;
    }

    /// <summary>
    /// The badge is shown again on the next invitation load while the pending list is not empty.
    /// </summary>
    public void ActionShowInvites()
    {
        Badge.SetActive(false);

        CreateInviteHistory();

        ButtonResults.interactable = true;
        ImageButtonResults.color = ButtonImageInactiveColor;
        TextButtonResults.color = ButtonTextInactiveColor;

        ButtonInvites.interactable = false;
        ImageButtonInvites.color = ButtonImageActiveColor;
        TextButtonInvites.color = ButtonTextActiveColor;
    }

    /// <summary>
    /// Only the open tab is rebuilt now; the closed one uses the new filter when it is next opened.
    /// </summary>
    public void SetFilter(GameState.GameType newGameTypeFilter)
    {
        gameTypeFilter = newGameTypeFilter;

        if (ButtonResults.interactable == false)
        {
            CreateResultHistory();
        }

        if (ButtonInvites.interactable == false)
        {
            CreateInviteHistory();
        }
    }
}
