/*
 * Drives the daily leaderboard screen. It asks GooglePlayManager for the top ten scores of the
 * board chosen for a weekday, then fills a list with one row per score when the reply event
 * arrives. A day offset (zero for today, negative for earlier days back to the week's Sunday) and
 * a friends-or-global choice decide what is requested; the day and tab buttons change them and
 * reload. A counter of requests in flight makes only the newest reply get shown. High enough
 * scores are unpacked into totem animals and sent through static events, with the local player on
 * the left and a rival on the right.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

public class HighscoreManager : MonoBehaviour
{
	public delegate void PlaceTotemAnimalAction(AnimalPlayerSide.Side side, SortAnimal animalToPlace, bool freeze = false);

	public delegate void ClearTotemAction(AnimalPlayerSide.Side side);

	public delegate void SetTotemTeamAction(GameState.Team team, AnimalPlayerSide.Side side);

	public delegate void SetTotemAvatarAction(string avatarUrl, AnimalPlayerSide.Side side);

	public delegate void SetTotemAvatarBackgroundAction(GameState.Team team, AnimalPlayerSide.Side side);

	/// <summary>
	/// Raised once per totem slot, so up to six times per totem, each time after OnClearTotem for
	/// that side.
	/// </summary>
	public static event HighscoreManager.PlaceTotemAnimalAction PlaceTotemAnimal;

	public static event HighscoreManager.SetTotemTeamAction OnSetTotemTeam;

	public static event HighscoreManager.SetTotemAvatarAction OnSetTotemAvatar;

	public static event HighscoreManager.SetTotemAvatarBackgroundAction OnSetTotemAvatarBackground;

	public static event HighscoreManager.ClearTotemAction OnClearTotem;

	/// <summary>
	/// Parent of every list row; ClearHighscoreList destroys all of its children, so nothing else
	/// should live under it.
	/// </summary>
	[SerializeField]
	private GameObject HighscoreContent;

	[SerializeField]
	private GameObject DailyHighscoreItem;

	[SerializeField]
	private Image LocalHighScoreBackground;

	[SerializeField]
	private Image LocalHighScoreIcon;

	[SerializeField]
	private Image GlobalHighScoreBackground;

	[SerializeField]
	private Image GlobalHighScoreIcon;

	/// <summary>
	/// Active and inactive sprite pairs that SetHighscoreButtons swaps to mark which tab, friends
	/// or global, is selected.
	/// </summary>
	[SerializeField]
	private Sprite HighScoreBackgroundActiveTexture;

	[SerializeField]
	private Sprite HighScoreBackgroundInActiveTexture;

	[SerializeField]
	private Sprite LocalHighScoreBackgroundIconActiveTexture;

	[SerializeField]
	private Sprite LocalHighScoreBackgroundIconInActiveTexture;

	[SerializeField]
	private Sprite GlobalHighScoreBackgroundIconActiveTexture;

	[SerializeField]
	private Sprite GlobalHighScoreBackgroundIconInActiveTexture;

	/// <summary>
	/// Cloned as a last row when the loop listed fewer than five scores.
	/// </summary>
	[SerializeField]
	private GameObject DefaultInviteItem;

	[SerializeField]
	private GameObject prevDayButton;

	[SerializeField]
	private GameObject nextDayButton;

	[SerializeField]
	private Text dayText;

	[SerializeField]
	private GameObject waitingSpinner;

	private GPLeaderBoard loadedLeaderBoard;

	private GPCollectionType displayCollection;

	/// <summary>
	/// Only ever set here, so every request and every lookup in the loaded board uses the weekly
	/// span.
	/// </summary>
	private GPBoardTimeSpan displayTime = GPBoardTimeSpan.WEEK;

	/// <summary>
	/// Rows are drawn from rank 1 on, matching the count of 10 passed to LoadTopScores.
	/// </summary>
	private int amountOfDailyHighscoreItems = 10;

	/// <summary>
	/// Makes LoadScore do nothing while set; callers that must reload clear it first, and a shown
	/// reply clears it.
	/// </summary>
	private bool requestIsPending;

	/// <summary>
	/// Set once a reply is drawn; any later reply is ignored until a new load clears it.
	/// </summary>
	private bool highscoreIsUpToDate;

	/// <summary>
	/// Days relative to the server time: 0 is today, -1 yesterday. The day buttons keep it between
	/// 0 and the offset that lands on Sunday.
	/// </summary>
	private int actualLeaderboardDayIncrement;

	/// <summary>
	/// Raised by each request and lowered by each handled reply; only the reply that brings it to
	/// zero is displayed.
	/// </summary>
	private int requestsInFlight;

	/// <summary>
	/// Keeps the current day offset, so switching between friends and global stays on the same day.
	/// </summary>
	public void LoadScore(GPCollectionType collectionType)
	{
		if (!this.requestIsPending)
		{
			this.requestIsPending = true;
			this.highscoreIsUpToDate = false;
			this.displayCollection = collectionType;
			this.ClearHighscoreList();
			this.waitingSpinner.SetActive(true);
			DateTime currentServerPSTTime = TimeController.Instance.CurrentServerPSTTime;
			// The day offset is zero or negative; AddDays turns it into the weekday it lands on.
			string leaderboardIdByDay = LeaderboardController.Instance.GetLeaderboardIdByDay(currentServerPSTTime.AddDays(this.actualLeaderboardDayIncrement).DayOfWeek);
			this.requestsInFlight++;
			GooglePlayManager.instance.LoadTopScores(leaderboardIdByDay, this.displayTime, collectionType, 10);
		}
	}

	/// <summary>
	/// Friends-only load used on opening. If the controller's time span is anything but Today, it
	/// loads yesterday's board once and sets the span back to Today, so later calls land on today.
	/// </summary>
	public void LoadScore()
	{
		if (!this.requestIsPending)
		{
			this.requestIsPending = true;
			this.highscoreIsUpToDate = false;
			this.displayCollection = GPCollectionType.FRIENDS;
			DateTime currentServerPSTTime = TimeController.Instance.CurrentServerPSTTime;
			string leaderboardIdByDay = string.Empty;
			if (LeaderboardController.Instance.CurrentLeaderboardTimeSpan == LeaderboardController.LeaderboardTimeSpan.Today)
			{
				leaderboardIdByDay = LeaderboardController.Instance.GetLeaderboardIdByDay(currentServerPSTTime.DayOfWeek);
				this.actualLeaderboardDayIncrement = 0;
			}
			else
			{
				// On Sunday this gives Saturday.
				leaderboardIdByDay = LeaderboardController.Instance.GetLeaderboardIdByDay(currentServerPSTTime.AddDays(-1.0).DayOfWeek);
				this.actualLeaderboardDayIncrement = -1;
				LeaderboardController.Instance.CurrentLeaderboardTimeSpan = LeaderboardController.LeaderboardTimeSpan.Today;
			}
			this.waitingSpinner.SetActive(true);
			this.requestsInFlight++;
			GooglePlayManager.instance.LoadTopScores(leaderboardIdByDay, this.displayTime, this.displayCollection, 10);
		}
	}

	/// <summary>
	/// Clears both flags before LoadScore, which would otherwise return early while an older
	/// request is pending.
	/// </summary>
	private void ShowLocalHighscore()
	{
		this.HideTitleUI();
		this.SetHighscoreButtons(GPCollectionType.FRIENDS);
		this.ClearHighscoreList();
		this.requestIsPending = false;
		this.highscoreIsUpToDate = false;
		this.LoadScore();
	}

	public void ActionShowLocalHighscore()
	{
		this.ResetUiAndGetNewList(GPCollectionType.FRIENDS);
	}

	public void ActionShowGlobalHighscore()
	{
		this.ResetUiAndGetNewList(GPCollectionType.GLOBAL);
	}

	/// <summary>
	/// Stops once the shown day is Sunday, so stepping back stays in the current week. Example: on
	/// a Wednesday the offset goes to -1, -2 and -3 (Sunday), and a fourth tap does nothing.
	/// </summary>
	public void OnPrevDayButtonClickHandler()
	{
		if (TimeController.Instance.CurrentServerPSTTime.AddDays(this.actualLeaderboardDayIncrement).DayOfWeek == DayOfWeek.Sunday)
		{
			return;
		}
		this.actualLeaderboardDayIncrement--;
		this.LoadNewLeaderboard();
	}

	public void OnNextDayButtonClickHandler()
	{
		if (this.actualLeaderboardDayIncrement == 0)
		{
			return;
		}
		this.actualLeaderboardDayIncrement++;
		this.LoadNewLeaderboard();
	}

	/// <summary>
	/// Reload after a day change. Both totems are cleared because they showed the old day. The
	/// pending flag is cleared but not checked, so rapid taps each send a request, and the
	/// in-flight counter decides which reply is drawn.
	/// </summary>
	private void LoadNewLeaderboard()
	{
		this.requestIsPending = false;
		this.highscoreIsUpToDate = false;
		if (HighscoreManager.OnClearTotem != null)
		{
			HighscoreManager.OnClearTotem(AnimalPlayerSide.Side.Left);
			HighscoreManager.OnClearTotem(AnimalPlayerSide.Side.Right);
		}
		this.ClearHighscoreList();
		this.waitingSpinner.SetActive(true);
		DebugController.Log(" ### actualLeaderboardDayIncrement: " + this.actualLeaderboardDayIncrement);
		// The offset is turned into a weekday through AddDays, so a negative offset lands on a
		// valid day.
		string leaderboardIdByDay = LeaderboardController.Instance.GetLeaderboardIdByDay(TimeController.Instance.CurrentServerPSTTime.AddDays(this.actualLeaderboardDayIncrement).DayOfWeek);
		this.requestsInFlight++;
		GooglePlayManager.instance.LoadTopScores(leaderboardIdByDay, this.displayTime, this.displayCollection, 10);
	}

	/// <summary>
	/// Shows the day navigation after a list is drawn. Today shows the countdown; earlier days show
	/// the DayOfWeek enum name, such as Tuesday.
	/// </summary>
	private void SetTitleUI()
	{
		this.prevDayButton.SetActive(TimeController.Instance.CurrentServerPSTTime.AddDays(this.actualLeaderboardDayIncrement).DayOfWeek != DayOfWeek.Sunday);
		this.dayText.gameObject.SetActive(true);
		if (this.actualLeaderboardDayIncrement == 0)
		{
			this.nextDayButton.SetActive(false);
			this.dayText.text = string.Empty;
			base.StopCoroutine("SetTimer");
			base.StartCoroutine("SetTimer");
		}
		else
		{
			base.StopCoroutine("SetTimer");
			this.nextDayButton.SetActive(true);
			this.dayText.text = TimeController.Instance.CurrentServerPSTTime.AddDays(this.actualLeaderboardDayIncrement).DayOfWeek.ToString();
		}
	}

	/// <summary>
	/// Refreshes the countdown every fixed step while today's title is on screen.
	/// </summary>
	private void FixedUpdate()
	{
		if (this.dayText.gameObject.activeSelf && this.actualLeaderboardDayIncrement == 0)
		{
			this.SetTimer();
		}
	}

	/// <summary>
	/// Example: at 21:30:15 the next server midnight is 2:29:45 away. That span is added to
	/// DateTime.Today only so it can be formatted as HH:mm:ss, giving 02:29:45.
	/// </summary>
	private void SetTimer()
	{
		DateTime now = TimeController.Instance.CurrentServerPSTTime;
		DateTime nextMidnight = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
		nextMidnight = nextMidnight.Add(new TimeSpan(1, 0, 0, 0));
		DateTime timeLeft = DateTime.Today + nextMidnight.Subtract(now);
		this.dayText.text = ScriptLocalization.Get("Time.Today") + Environment.NewLine + ScriptLocalization.Get("Time.Active") + ": " + timeLeft.ToString("HH:mm:ss");
	}

	/// <summary>
	/// Hides the day navigation while a list loads; SetTitleUI shows it again after the reply is
	/// drawn.
	/// </summary>
	private void HideTitleUI()
	{
		base.StopCoroutine("SetTimer");
		this.prevDayButton.SetActive(false);
		this.nextDayButton.SetActive(false);
		this.dayText.gameObject.SetActive(false);
	}

	private void UpdateScoresDisplay()
	{
		this.ClearHighscoreList();
		this.waitingSpinner.SetActive(false);
		if (this.loadedLeaderBoard != null)
		{
			GPScore currentPlayerScore = this.loadedLeaderBoard.GetCurrentPlayerScore(this.displayTime, this.displayCollection);
			int startRank;
			if (currentPlayerScore == null)
			{
				startRank = 1;
			}
			else
			{
				startRank = Mathf.Clamp(currentPlayerScore.rank - 5, 1, currentPlayerScore.rank);
				while (this.loadedLeaderBoard.GetScore(startRank, this.displayTime, this.displayCollection) == null)
				{
					startRank++;
				}
			}
			DebugController.Log("Start Display at rank: " + startRank);
			int rank = 1;
			int itemCount = 0;
			bool playerIsListed = false;
			bool rivalTotemIsSet = false;
			// Walks ranks from 1 and stops at the first rank with no score, or after ten rows.
			for (int i = 0; i < this.amountOfDailyHighscoreItems; i++)
			{
				GPScore score = this.loadedLeaderBoard.GetScore(rank, this.displayTime, this.displayCollection);
				if (score != null)
				{
					if (score.playerId == GooglePlayManager.instance.player.playerId)
					{
						playerIsListed = true;
					}
					this.AddHighScoreItem(GooglePlayManager.instance.GetPlayerById(score.playerId), score);
					itemCount++;
					// The right totem is filled only once today's challenge is done or when a past
					// day is shown. The left totem and row clicks follow the same rule.
					if (GameState.Instance.CurrentSaveGame.ChallengeDone || (!GameState.Instance.CurrentSaveGame.ChallengeDone && this.actualLeaderboardDayIncrement != 0))
					{
						// Picks the top listed player unless that is the local player, in which
						// case rank 2 is used; the flag stops rank 2 from replacing a rank 1
						// rival.
						if ((i == 0 && score.playerId != GooglePlayManager.instance.player.playerId) || (i == 1 && !rivalTotemIsSet))
						{
							rivalTotemIsSet = true;
							if (HighscoreManager.OnSetTotemAvatar != null)
							{
								HighscoreManager.OnSetTotemAvatar(Helpers.CorrectHighResURL(GooglePlayManager.instance.GetPlayerById(score.playerId).hiResImageUrl), AnimalPlayerSide.Side.Right);
							}
							if (HighscoreManager.OnSetTotemAvatarBackground != null)
							{
								HighscoreManager.OnSetTotemAvatarBackground((GameState.Team)Helpers.GetTeamOfHighscore(score.score / 10L), AnimalPlayerSide.Side.Right);
							}
							this.SetTotemByGivenHighscore(score.score, AnimalPlayerSide.Side.Right);
						}
					}
				}
				else
				{
					break;
				}
				rank++;
			}
			// If the local player is not among the rows drawn, their own score is added as one
			// extra row at the end.
			if (!playerIsListed)
			{
				GPScore ownScore = this.loadedLeaderBoard.GetCurrentPlayerScore(this.displayTime, this.displayCollection);
				if (ownScore != null)
				{
					this.AddHighScoreItem(GooglePlayManager.instance.GetPlayerById(GooglePlayManager.instance.player.playerId), ownScore);
				}
			}
			// Counts only the rows from the loop, not the added own row.
			if (itemCount < 5)
			{
				GameObject inviteItem = UnityEngine.Object.Instantiate<GameObject>(this.DefaultInviteItem);
				inviteItem.transform.SetParent(this.HighscoreContent.transform);
				inviteItem.transform.localScale = Vector3.one;
				inviteItem.GetComponent<InviteItemData>().InitInvitation();
			}
		}
		this.SetTitleUI();
	}

	/// <summary>
	/// The scale is reset because SetParent keeps the world transform by default, which can leave
	/// the clone scaled by the parent.
	/// </summary>
	private void AddHighScoreItem(GooglePlayerTemplate player, GPScore score)
	{
		DebugController.Log(player.hiResImageUrl);
		HighscoreItemData dailyHighscoreItemData = new HighscoreItemData(score.rank, score.score, player.name, player.hiResImageUrl);
		GameObject highscoreItem = UnityEngine.Object.Instantiate<GameObject>(this.DailyHighscoreItem);
		highscoreItem.transform.SetParent(this.HighscoreContent.transform);
		highscoreItem.transform.localScale = Vector3.one;
		highscoreItem.GetComponent<DailyHighscoreFiledsHolder>().ParseHighscoreData(dailyHighscoreItemData, this);
	}

	/// <summary>
	/// Subscriptions here are paired with the ones removed in OnDisable. Zeroing the counter
	/// discards requests whose replies went unheard while the screen was disabled; then today's
	/// friends board is loaded.
	/// </summary>
	private void OnEnable()
	{
		GooglePlayManager.ActionScoreRequestReceived += this.ActionScoreRequestReceived;
		BackButtonController.OnBackButtonPressed += this.HandleOnBackButtonPressed;
		this.HideTitleUI();
		this.actualLeaderboardDayIncrement = 0;
		this.requestIsPending = false;
		this.requestsInFlight = 0;
		this.displayCollection = GPCollectionType.FRIENDS;
		this.ShowLocalHighscore();
	}

	/// <summary>
	/// Left totem for the local player: avatar and team frame come from GameState, and the animals
	/// only when the player has a score on this board.
	/// </summary>
	private void ShowAnimalsAtTotem(GPScore score)
	{
		if (HighscoreManager.OnSetTotemAvatar != null)
		{
			HighscoreManager.OnSetTotemAvatar(GameState.Instance.Player.AvatarUrl, AnimalPlayerSide.Side.Left);
		}
		if (HighscoreManager.OnSetTotemAvatarBackground != null)
		{
			HighscoreManager.OnSetTotemAvatarBackground(GameState.Instance.CurrentTeam, AnimalPlayerSide.Side.Left);
		}
		if (score != null)
		{
			this.SetTotemByGivenHighscore(score.score, AnimalPlayerSide.Side.Left);
		}
	}

	/// <summary>
	/// Puts a tapped row on the right totem; ignored while today's challenge is not done and today
	/// is shown.
	/// </summary>
	public void OnClickOnHighscoreItem(HighscoreItemData highscoreItemData)
	{
		if (!GameState.Instance.CurrentSaveGame.ChallengeDone && this.actualLeaderboardDayIncrement == 0)
		{
			return;
		}
		if (HighscoreManager.OnSetTotemAvatar != null)
		{
			HighscoreManager.OnSetTotemAvatar(highscoreItemData.AvatarURL, AnimalPlayerSide.Side.Right);
		}
		if (HighscoreManager.OnSetTotemAvatarBackground != null)
		{
			HighscoreManager.OnSetTotemAvatarBackground((GameState.Team)Helpers.GetTeamOfHighscore(highscoreItemData.Score / 10L), AnimalPlayerSide.Side.Right);
		}
		this.SetTotemByGivenHighscore(highscoreItemData.Score, AnimalPlayerSide.Side.Right);
	}

	/// <summary>
	/// Only scores of at least 100000 are unpacked; smaller ones leave the totem as it was. The
	/// side is cleared first, so a null lookup or an out-of-range code leaves it empty or partly
	/// built. Example: 1234567 gives 12345 for the totem lookup and 123456 for the team.
	/// </summary>
	private void SetTotemByGivenHighscore(long highscoreInformation, AnimalPlayerSide.Side side)
	{
		if (highscoreInformation >= 100000L)
		{
			if (HighscoreManager.OnClearTotem != null)
			{
				HighscoreManager.OnClearTotem(side);
			}
			long highscore = highscoreInformation / 100L;
			int[] totemInformationOfHighscore = Helpers.GetTotemInformationOfHighscore(highscore);
			if (totemInformationOfHighscore == null)
			{
				return;
			}
			if (HighscoreManager.OnSetTotemTeam != null)
			{
				HighscoreManager.OnSetTotemTeam((GameState.Team)Helpers.GetTeamOfHighscore(highscoreInformation / 10L), side);
			}
			SortAnimal[] totemAnimals = new SortAnimal[6];
			// Reads six codes, one per slot, so the lookup result needs at least six entries.
			for (int i = 0; i < 6; i++)
			{
				bool freeze = false;
				int animalIndex = totemInformationOfHighscore[i];
				// Codes from 20 up mark a frozen animal; subtracting 20 gives the animal index, e.g.
				// 23 is animal 3, frozen, and 20 is animal 0, frozen.
				if (animalIndex >= 20)
				{
					animalIndex -= 20;
					freeze = true;
				}
				// After the frozen offset, valid indices run from 0 to 17; a larger one stops
				// placing, and the slots already placed stay.
				if (animalIndex > 17)
				{
					return;
				}
				totemAnimals[i] = AnimalsManager.ResourcesAnimalsWeight[animalIndex].GetComponent<SortAnimal>();
				if (totemAnimals[i] != null)
				{
					HighscoreManager.PlaceTotemAnimal(side, totemAnimals[i], freeze);
				}
			}
		}
	}

	private void OnDisable()
	{
		this.ClearHighscoreList();
		BackButtonController.OnBackButtonPressed -= this.HandleOnBackButtonPressed;
		GooglePlayManager.ActionScoreRequestReceived -= this.ActionScoreRequestReceived;
	}

	/// <summary>
	/// Shared by every request. After these checks it looks up the board, redraws the list and
	/// marks the result current. The left totem follows the same challenge rule as the right one.
	/// </summary>
	private void ActionScoreRequestReceived(GooglePlayResult result)
	{
		if (this.highscoreIsUpToDate)
		{
			return;
		}
		// A reply while a newer request is still out belongs to a request that was replaced (a
		// day button tapped again before the reply came), so only the last reply is shown.
		if (--this.requestsInFlight > 0)
		{
			return;
		}
		DebugController.Log("### ActionScoreRequestReceived in HighscoreManager");
		DateTime currentServerPSTTime = TimeController.Instance.CurrentServerPSTTime;
		DebugController.Log("###  day of week as int: " + (int)currentServerPSTTime.AddDays(this.actualLeaderboardDayIncrement).DayOfWeek);
		// Works out the board id again from the day offset, which is the newest request's, since
		// the replies to the requests it replaced were skipped above.
		string leaderboardIdByDay = LeaderboardController.Instance.GetLeaderboardIdByDay(currentServerPSTTime.AddDays(this.actualLeaderboardDayIncrement).DayOfWeek);
		DebugController.Log("### leaderboardId: " + leaderboardIdByDay);
		this.loadedLeaderBoard = GooglePlayManager.instance.GetLeaderBoard(leaderboardIdByDay);
		// With no board, the list stays empty and the spinner stays on.
		if (this.loadedLeaderBoard == null)
		{
			DebugController.Log("No Leaderboard found");
			return;
		}
		foreach (GPScore score in this.loadedLeaderBoard.GetScoresList(this.displayTime, this.displayCollection))
		{
			DebugController.Log("OnScoreUpdated " + score.rank + " " + score.playerId + " " + Helpers.GetChallengeTimeOfHighscore(score.score));
		}
		GPScore currentPlayerScore = this.loadedLeaderBoard.GetCurrentPlayerScore(this.displayTime, this.displayCollection);
		if (currentPlayerScore != null)
		{
			DebugController.Log("currentPlayerScore: " + Helpers.GetChallengeTimeOfHighscore(currentPlayerScore.score) + " rank:" + currentPlayerScore.rank);
		}
		this.UpdateScoresDisplay();
		this.requestIsPending = false;
		this.highscoreIsUpToDate = true;
		if (GameState.Instance.CurrentSaveGame.ChallengeDone || (!GameState.Instance.CurrentSaveGame.ChallengeDone && this.actualLeaderboardDayIncrement != 0))
		{
			this.ShowAnimalsAtTotem(currentPlayerScore);
		}
	}

	/// <summary>
	/// Destroy is deferred to the end of the frame, so old rows are still children while new ones
	/// are added in the same call chain.
	/// </summary>
	private void ClearHighscoreList()
	{
		foreach (Transform child in this.HighscoreContent.transform)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Shared by both tab buttons: marks the chosen tab and forces a new request for that
	/// collection at the current day offset.
	/// </summary>
	private void ResetUiAndGetNewList(GPCollectionType collectionType)
	{
		this.HideTitleUI();
		this.SetHighscoreButtons(collectionType);
		this.ClearHighscoreList();
		this.requestIsPending = false;
		this.highscoreIsUpToDate = false;
		this.LoadScore(collectionType);
	}

	private void SetHighscoreButtons(GPCollectionType collectionType)
	{
		if (collectionType == GPCollectionType.FRIENDS)
		{
			this.LocalHighScoreBackground.sprite = this.HighScoreBackgroundActiveTexture;
			this.GlobalHighScoreBackground.sprite = this.HighScoreBackgroundInActiveTexture;
			this.LocalHighScoreIcon.sprite = this.LocalHighScoreBackgroundIconActiveTexture;
			this.GlobalHighScoreIcon.sprite = this.GlobalHighScoreBackgroundIconInActiveTexture;
		}
		else
		{
			this.LocalHighScoreBackground.sprite = this.HighScoreBackgroundInActiveTexture;
			this.GlobalHighScoreBackground.sprite = this.HighScoreBackgroundActiveTexture;
			this.LocalHighScoreIcon.sprite = this.LocalHighScoreBackgroundIconInActiveTexture;
			this.GlobalHighScoreIcon.sprite = this.GlobalHighScoreBackgroundIconActiveTexture;
		}
	}

	/// <summary>
	/// The back-button event is global, so this acts only when this screen is the current one.
	/// </summary>
	private void HandleOnBackButtonPressed()
	{
		if (GameState.Instance.CurrentScreen == GameState.GameScreen.MenuDailyHighscore)
		{
			this.ActionCloseScreen();
		}
	}

	private void ActionCloseScreen()
	{
		base.StopAllCoroutines();
		GUIManager.Instance.OpenMainMenu();
	}
}
