/*
 * Builds the newsfeed list: a captioned invitations section, a captioned challenge-results section
 * and, when yesterday's first-rank score exists and has not been shown, a daily-challenge
 * highscore item. Refresh rebuilds everything from GameState each time the screen is enabled or
 * invitations finish loading. Sections with no entries get a default placeholder item instead. The
 * shown-highscore flag comes from the loaded save game.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class NewsfeedManager : MonoBehaviour
{
  #region Public Variables

  public static NewsfeedManager Instance;

  #endregion

  #region SerializeFields

  [SerializeField]
  private GameObject content;

  [SerializeField]
  private GameObject invitationItem;

  [SerializeField]
  private GameObject defaultInvitationItem;

  [SerializeField]
  private GameObject resultNotificationItem;

  [SerializeField]
  private GameObject defaultResultNotificationItem;

  [SerializeField]
  private GameObject highscoreNotificationItem;

  [SerializeField]
  private GameObject textCaption;

  #endregion

  #region Private Variables

  /// <summary>
  /// Cached copy of the save game's flag; while it is true the highscore item is left out.
  /// </summary>
  private bool highscoreNotificationWasShown;

  #endregion

  #region Private Functions

  private void OnEnable()
  {
    BackButtonController.OnBackButtonPressed += HandleOnBackButtonPressed;
    GooglePlayInvitationManager.ActionInvitationLoaded += HandleActionInvitationLoaded;

    // Reads the flag from the save that is already loaded, because the load event may have fired
    // before this subscription.
    if (GameState.Instance != null)
      HandleOnSaveGameLoaded(GameState.Instance.CurrentSaveGame);

    GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;

    // Without GameState the feed is built later, when the invitations are loaded.
    if (GameState.Instance != null)
      Refresh();
  }

  private void OnDisable()
  {
    BackButtonController.OnBackButtonPressed -= HandleOnBackButtonPressed;
    GooglePlayInvitationManager.ActionInvitationLoaded -= HandleActionInvitationLoaded;
    GoogleSavedGames.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
  }

  /// <summary>
  /// Unloaded saves are ignored so the cached flag keeps its last value.
  /// </summary>
  private void HandleOnSaveGameLoaded(SaveGame saveGame)
  {
    if (!saveGame.IsLoaded)
      return;

    highscoreNotificationWasShown = saveGame.HighscoreNotificationWasShown;
  }

  /// <summary>
  /// Rebuild order sets the list order: invites caption, invites or placeholder, results caption,
  /// results or placeholder, then the optional highscore pair.
  /// </summary>
  private void Refresh()
  {
    // Destroy runs at the end of the frame, so the old children remain until then while the new
    // ones are added.
    foreach (Transform child in content.transform)
      Destroy(child.gameObject);

    AddTextCaption("Newsfeed.Invites.Text");

    if (GameState.Instance.PendingInvitations.Count > 0)
    {
      foreach (var invite in GameState.Instance.PendingInvitations)
        AddInviteItem(invite);
    }
    else
    {
      GameObject go = Instantiate(defaultInvitationItem);
      go.transform.SetParent(content.transform);
      // Reset after SetParent, which keeps world space by default and can change the item's scale.
      go.transform.localScale = Vector3.one;
    }

    AddTextCaption("Newsfeed.Results.Text");

    if (GameState.Instance.CurrentSaveGame.ChallengeResultNotifications.Count > 0)
    {
      // Each notification id is shown with the first match result whose MatchId equals it. An id
      // without a match adds nothing, so the section can be empty under its caption.
      foreach (var notification in GameState.Instance.CurrentSaveGame.ChallengeResultNotifications)
      {
        DebugController.Log("search match to resultNotificationId " + notification);

        foreach (var match in GameState.Instance.CurrentSaveGame.MatchResults)
        {
          if (notification.Equals(match.MatchId))
          {
            DebugController.Log("found match " + match.MatchId);
            AddResultNotificationItem(match);
            break;
          }
        }
      }
    }
    else
    {
      GameObject go = Instantiate(defaultResultNotificationItem);
      go.transform.SetParent(content.transform);
      go.transform.localScale = Vector3.one;
    }

    if (GameState.Instance != null)
      highscoreNotificationWasShown = GameState.Instance.CurrentSaveGame.HighscoreNotificationWasShown;

    // The score is requested twice; both calls must return non-null for the item to appear.
    if (LeaderboardController.Instance.GetFirstRankYesterdayScore() != null && !highscoreNotificationWasShown)
      AddHighscoreNotificationItem(LeaderboardController.Instance.GetFirstRankYesterdayScore());
  }

  private void Awake()
  {
    Instance = this;
  }

  private void HandleOnBackButtonPressed()
  {
    if (GameState.Instance.CurrentScreen == GameState.GameScreen.MenuNewsfeed)
      ActionCloseScreen();
  }

  private void ActionCloseScreen()
  {
    StopAllCoroutines();
    GUIManager.Instance.OpenMainMenu();
  }

  /// <summary>
  /// The loaded collection is ignored; Refresh reads GameState.PendingInvitations instead.
  /// </summary>
  private void HandleActionInvitationLoaded(ICollection<GP_Invite> invite)
  {
    Refresh();
  }

  private void AddTextCaption(string captionText)
  {
    GameObject captionGameObject = Instantiate(textCaption);
    captionGameObject.transform.SetParent(content.transform);
    Text caption = captionGameObject.GetComponent<Text>();
    caption.text = ScriptLocalization.Get(captionText);
    captionGameObject.transform.localScale = Vector3.one;
  }

  private void AddInviteItem(GP_Invite invite)
  {
    GameObject go = Instantiate(invitationItem);
    go.transform.SetParent(content.transform);
    go.transform.localScale = Vector3.one;
    go.GetComponent<InviteItemData>().ParseInvitationData(invite);
  }

  private void AddResultNotificationItem(MatchResult resultNotificationResult)
  {
    GameObject go = Instantiate(resultNotificationItem);
    go.transform.SetParent(content.transform);
    go.transform.localScale = Vector3.one;
    go.GetComponent<ResultNotificationItemData>().ParseResultNotificationData(resultNotificationResult);
  }

  private void AddHighscoreNotificationItem(GPScore firstRankScore)
  {
    GameObject captionGameObject = Instantiate(textCaption);
    captionGameObject.transform.SetParent(content.transform);
    Text caption = captionGameObject.GetComponent<Text>();
    caption.text = ScriptLocalization.Get("Newsfeed.DailyChallenge");
    captionGameObject.transform.localScale = Vector3.one;

    GameObject go = Instantiate(highscoreNotificationItem);
    go.transform.SetParent(content.transform);
    go.transform.localScale = Vector3.one;
    // The caption object is handed to the item along with the score.
    go.GetComponent<HighscoreNotificationItemData>().ParseHighscoreNotificationData(firstRankScore, captionGameObject);
  }

  #endregion
}
