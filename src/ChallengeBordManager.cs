/*
 * Runs a timed sorting round: the player taps the animal that matches its counterpart, sends it to
 * a totem, and races a clock that counts up to 600 seconds. OnEnable resets state, seeds the
 * randomizer and subscribes to totem, power-up and navigation events. Each board is dealt by
 * InitAnimalsAndStartGame, and taps flow from Update through HandleTouch to HitAnimal. A correct
 * hit waits for a side button or is placed by a five-second counter, and each placement deals a
 * new board. A finished totem reaches HandleOnTotemFinishedAction, which packs a score and calls
 * FinishGame. FinishGame then submits to a daily leaderboard, sends a turn with the recorded
 * moves, or judges the result against a replayed opponent, depending on CurrentPlayMode, before
 * ExitGame tears the board down.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ChallengeBordManager : DefaultBoard
{
    // Variables
    public int MaxTouch = 10;

    /// <summary>
    /// Opponent's final time in seconds; FinishGame compares it with challengeTimerValue, and the
    /// lower time wins.
    /// </summary>
    public static int ChallengerTimerScoreFromOtherPlayer;
    /// <summary>
    /// Opponent's (seconds, animal weight) entries. StartChallengeTimerTask removes them from the
    /// front once their second is reached and stops at the first later entry, so they must be in
    /// ascending time order.
    /// </summary>
    public static List<Tuple<int, int>> TimeAnimalWasMovedByOtherPlayerQueue;
    /// <summary>
    /// Opponent's (seconds, power-up type) entries, drained like the animal queue; only Freeze
    /// entries have an effect when replayed.
    /// </summary>
    public static List<Tuple<int, int>> TimePowerUpUsedByOtherPlayerQueue;
    /// <summary>
    /// Full copy of the opponent's moves made in OnEnable, so the record survives while the static
    /// queue is drained; it goes into the final package.
    /// </summary>
    public List<Tuple<int, int>> TimeAnimalWasMovedByOtherPlayer;
    /// <summary>
    /// This player's (seconds, animal weight) for each totem placement; recreated in OnEnable and
    /// sent with the turn or the final package.
    /// </summary>
    public List<Tuple<int, int>> TimeAnimalWasMovedByPlayer;
    public List<Tuple<int, int>> TimePowerUpUsedByOtherPlayer;
    /// <summary>
    /// This player's (seconds, PowerUpType as int) for each power-up used.
    /// </summary>
    public List<Tuple<int, int>> TimePowerUpUsedByPlayer;

    /// <summary>
    /// Chooses the ending path in FinishGame, whether OnEnable reseeds, and whether the clock
    /// replays opponent moves.
    /// </summary>
    public PlayMode CurrentPlayMode;
    /// <summary>
    /// Supplies the match id, stored data and participants for the turn-based calls in FinishGame.
    /// </summary>
    public GP_TBM_Match CurrentTurnBasedMatch;

    /// <summary>
    /// Packed score sent to the daily leaderboard; started in HandleOnTotemFinishedAction and
    /// completed with the time in FinishGame.
    /// </summary>
    long highscoreInformation;
    /// <summary>
    /// Place value for the next field packed into highscoreInformation; it is multiplied as each
    /// field is added.
    /// </summary>
    long highscoreInformationIncrement = 10;

    public GameObject Board;

    public GameObject Side;
    /// <summary>
    /// Choice buttons shown after a correct hit and hidden again once a choice is made.
    /// </summary>
    public GameObject[] SideButtons;

    public Text ChallengeTimerText;
    public Text Counter;

    /// <summary>
    /// True while the five-second counter may still place the hit animal; InitNewBoard clears it.
    /// </summary>
    public bool IsChooseWhereTotemGoes = false;

    /// <summary>
    /// Base duration in seconds of the board drop. ShowBoard delays the drop by twice this, and
    /// PlayBoardLandAnimation waits about three times this.
    /// </summary>
    float boardInitAnimation = 0.3f;

    [SerializeField]
    GameObject backgrounds;

    // Delegates
    public delegate void ChallengeTimerFinishedAction();

    // Events
    public static event ChallengeTimerFinishedAction OnChallengeTimerFinished;

    // Methods
    public void ActionAddToLeftTotem()
    {
        // Reached from the left side button or from the counter running out; hiding the side
        // buttons afterwards prevents a second choice for the same animal.
        DoActionAddToLeftTotem();
        SetSideButtons(ref SideButtons, false);
    }
    public void DoActionAddToLeftTotem()
    {
        // Stops the five-second counter so it cannot place the same animal again when it expires.
        StopCoroutine(StartCounterTaskEnumerator);

        // Save time for chanllenge with other player
        TimeAnimalWasMovedByPlayer.Add(new Tuple<int, int>(challengeTimerValue, CurrentSortAnimal.GetComponent<AnimalWeight>().Weight));

        // The animal goes to the totem first; then a new board is dealt without the drop
        // animation.
        OnPlaceTotemAnimal(AnimalPlayerSide.Side.Left, CurrentSortAnimal);
        InitNewBoard(false);
    }
    public void ActionAddToTrash()
    {
        // Trash counterpart of ActionAddToLeftTotem; the side buttons are hidden the same way.
        DoActionAddToTrash(AnimalPlayerSide.Side.Left, true);
        SetSideButtons(ref SideButtons, false);
    }
    private void SetSideButtons(ref GameObject[] buttons, bool active)
    {
        foreach (GameObject button in buttons)
        {
            button.SetActive(active);
        }
    }

    // Power Ups
    protected override void UsePowerUp(PowerUp powerUp, bool send)
    {
        // A power-up instance already in ActivePowerUps is ignored, so repeated events for the
        // same object are neither recorded nor applied twice.
        if (ActivePowerUps.Contains(powerUp))
        {
            return;
        }

        // Save time for chanllenge with other player
        if (powerUp.PlayerSide == AnimalPlayerSide.Side.Left)
        {
            // Left is this player; any other side is recorded as the opponent's use, unless it is
            // the opponent's replayed record, which OnEnable has already copied.
            TimePowerUpUsedByPlayer.Add(new Tuple<int, int>(challengeTimerValue, (int)(powerUp.PowerType)));
        }
        else if (CurrentPlayMode != PlayMode.ChallengedByOtherPlayer)
        {
            TimePowerUpUsedByOtherPlayer.Add(new Tuple<int, int>(challengeTimerValue, (int)(powerUp.PowerType)));
        }

        // Listed before the effect runs, so StartPowerUps sees it on later boards.
        ActivePowerUps.Add(powerUp);

        // Freeze and Transform act at once; Plopp runs as a coroutine stored under its PowerUp so
        // StartPowerUps can stop and restart it for each new board. Other types are only recorded
        // and listed.
        switch (powerUp.PowerType)
        {
            case PowerUp.PowerUpType.Freeze:
                PowerUpFreeze(powerUp);
                break;
            case PowerUp.PowerUpType.Transform:
                PowerUpTransform(powerUp);
                break;
            case PowerUp.PowerUpType.Plopp:
                IEnumerator enumerator = PowerUpPlopp(powerUp);
                PowerUpTasks.Add(powerUp, enumerator);
                StartCoroutine(enumerator);
                break;
        }
    }
    protected override void StartPowerUps()
    {
        if (ActivePowerUps.Count == 0)
        {
            return;
        }

        foreach (PowerUp powerUp in ActivePowerUps)
        {
            // Spent power-ups stay in the list but are skipped. Each new board uses up one round,
            // so a Plopp with RoundsActive 2 is restarted on the next two boards and left alone
            // from the third.
            if (powerUp.RoundsActive <= 0)
            {
                continue;
            }

            powerUp.RoundsActive--;

            switch (powerUp.PowerType)
            {
                case PowerUp.PowerUpType.Plopp:
                    // Only a Plopp started through UsePowerUp has an entry; its old coroutine is
                    // stopped before a fresh one walks the new board's animals.
                    if (PowerUpTasks.ContainsKey(powerUp))
                    {
                        StopCoroutine(PowerUpTasks[powerUp]);
                        IEnumerator enumerator = PowerUpPlopp(powerUp);
                        PowerUpTasks[powerUp] = enumerator;
                        StartCoroutine(enumerator);
                    }
                    break;
            }
        }
    }
    protected override IEnumerator PowerUpPlopp(PowerUp powerUp)
    {
        // Hides each non-matching animal in Animals order, one per second. With 16 animals, two of
        // them matches, this takes up to 14 seconds unless a new board restarts it.
        foreach (SortAnimal anAnimal in Animals)
        {
            if (anAnimal.IsMatch == false)
            {
                anAnimal.Hide(false);

                yield return new WaitForSeconds(1.0f);
            }
        }
    }
    protected override void PowerUpTransform(PowerUp powerUp)
    {
        // Ends on the last IsMatch animal in Animals; when both matches are present, that is the
        // right-side copy dealt last.
        SortAnimal match = null;
        foreach (SortAnimal sortAnimal in Animals)
        {
            if (sortAnimal.IsMatch)
            {
                match = sortAnimal;
            }
        }

        GameObject animalCopyResource = AnimalsManager.ResourcesAnimalsWeight[match.GetComponent<AnimalWeight>().Weight];
        for (int i = 0; i < Animals.Count; i++)
        {
            // Each non-match is hidden and replaced at its position by a fresh instance of the
            // match's animal that carries the match's Id. A tap on such a copy goes through
            // HitAnimalById to the Animals entry with that Id, so it counts as a correct hit. The
            // copies are kept in PowerUpAnimals, not in Animals.
            if (Animals[i].IsMatch == false)
            {
                GameObject newAnimalsObj = Instantiate(animalCopyResource);
                newAnimalsObj.transform.position = Animals[i].transform.position;
                newAnimalsObj.GetComponent<AnimalPlayerSide>().CurrentSide = AnimalPlayerSide.Side.Left;
                Animals[i].Hide(false);
                SortAnimal newAnimal = newAnimalsObj.GetComponent<SortAnimal>();
                newAnimal.Id = match.Id;
                newAnimal.SetIsPowerUpCopy();
                PowerUpAnimals.Add(newAnimal);
            }
        }
    }

    // Functionality
    protected override void FinishGame(bool isCancelled = false, bool fromOtherPlayer = false)
    {
        // The clock is stopped first so it cannot raise OnChallengeTimerFinished or replay moves
        // after the game has ended.
        if (StartChallengeTimerTaskEnumerator != null)
        {
            StopCoroutine(StartChallengeTimerTaskEnumerator);
        }

        HideBoard();
        Side.SetActive(false);

        chooseWhereToMove = false;

        HideAllAnimals(Animals);

        // Cancelled or timed-out games score 600 with no winner, and the packed value drops the
        // totem fields. Example: level 3, team 2 gives 3 + 20 + 600·10^14.
        if (isCancelled || challengeTimerValue >= 600)
        {
            challengeTimerValue = 600;

            highscoreInformation = GameState.Instance.CurrentLevel + ((int)(GameState.Instance.Player.CurrentTeam) * 10) + ((long)Math.Pow(10, 14)) * challengeTimerValue;

            SideWhoDidWon = AnimalPlayerSide.Side.None;
        }
        else
        {
            // Uses the increment HandleOnTotemFinishedAction just left behind; with time 45 and
            // increment 10^14 this adds 45·10^14.
            highscoreInformation += challengeTimerValue * highscoreInformationIncrement;
        }

        // Filled per mode below and handed to ExitGame in every case.
        MultiplayerResultPackage packageToExit = new MultiplayerResultPackage();

        // Reaction time is computed before any package reads it.
        CalcReactionTime();

        if (CurrentPlayMode == PlayMode.DailyChallenge)
        {
            DebugController.Log(" ### highscore - information: " + highscoreInformation);

            packageToExit.PlayerTime = challengeTimerValue;
            packageToExit.PlayerTotemCount = TotemCount;
            packageToExit.PlayerReactionTime = ReactionTime;

            DateTime date = TimeController.Instance.CurrentServerPSTTime;
            // The leaderboard is picked by the server day of week, so each weekday has its own
            // board.
            SA_Singleton<GooglePlayManager>.instance.SubmitScoreById(LeaderboardController.Instance.GetLeaderboardIdByDay(date.DayOfWeek), highscoreInformation);
            TeamHighscoreManager.IncreaseTeamHighscoreBy(totemCountFinished, GameState.Instance.CurrentTeam);
        }

        // A cancelled ChallengePlayer game sends no turn.
        if (CurrentPlayMode == PlayMode.ChallengePlayer && !isCancelled)
        {
            packageToExit.PlayerTime = challengeTimerValue;
            packageToExit.OtherPlayerTime = ChallengerTimerScoreFromOtherPlayer;
            packageToExit.PlayerTotemCount = TotemCount;
            packageToExit.PlayerReactionTime = ReactionTime;

            // The seed travels with the recorded moves and power-ups, so the receiving side gets
            // the seed this board was dealt from.
            MultiplayerTBMInitPackage initPackage = new MultiplayerTBMInitPackage(GameState.Instance.Player, packageToExit, challengeTimerValue, TimeAnimalWasMovedByPlayer, TimePowerUpUsedByPlayer, Seed);
            byte[] data = initPackage.SerializeJSON();
            DebugController.Log("send matchdata: " + initPackage.ToString());
            // The turn passes to the participant chosen by DecideWhoIsNextTwoPlayer, with no
            // participant results yet.
            SA_Singleton<GooglePlayTBM>.instance.TakeTrun(CurrentTurnBasedMatch.Id, data, DecideWhoIsNextTwoPlayer(CurrentTurnBasedMatch), new GP_ParticipantResult[0]);
        }

        if (CurrentPlayMode == PlayMode.ChallengedByOtherPlayer)
        {
            // Lower time wins. A cancelled game was set to 600 above, so it loses unless the
            // opponent also reached 600. Example: 600 against 120 gives Loss and Right.
            GameState.WinLose winLose = GameState.WinLose.Win;

            if (challengeTimerValue < ChallengerTimerScoreFromOtherPlayer)
            {
                winLose = GameState.WinLose.Win;
                SideWhoDidWon = AnimalPlayerSide.Side.Left;
            }
            else if (challengeTimerValue > ChallengerTimerScoreFromOtherPlayer)
            {
                winLose = GameState.WinLose.Loss;
                SideWhoDidWon = AnimalPlayerSide.Side.Right;
            }
            else
            {
                winLose = GameState.WinLose.Tie;
                SideWhoDidWon = AnimalPlayerSide.Side.Middle;
            }

            MultiplayerTBMInitPackage initPackage = new MultiplayerTBMInitPackage();
            // The stored match data holds the opponent's result package, which supplies their
            // totem count and reaction time.
            initPackage.DeserializeJSON(CurrentTurnBasedMatch.Data);

            packageToExit.PlayerTime = challengeTimerValue;
            packageToExit.OtherPlayerTime = ChallengerTimerScoreFromOtherPlayer;
            packageToExit.PlayerTotemCount = TotemCount;
            packageToExit.PlayerReactionTime = ReactionTime;
            packageToExit.OtherPlayerTotemCount = initPackage.ResultPackage.PlayerTotemCount;
            packageToExit.OtherPlayerReactionTime = initPackage.ResultPackage.PlayerReactionTime;

            MultiplayerTBMFinalPackage finalPackage = new MultiplayerTBMFinalPackage(GameState.Instance.Player, packageToExit, winLose, challengeTimerValue, ChallengerTimerScoreFromOtherPlayer, TimeAnimalWasMovedByPlayer, TimeAnimalWasMovedByOtherPlayer, TimePowerUpUsedByPlayer, TimePowerUpUsedByOtherPlayer);

            GP_ParticipantResult result1 = new GP_ParticipantResult(string.Empty, 0, 0);
            GP_ParticipantResult result2 = new GP_ParticipantResult(string.Empty, 0, 0);
            // Builds one result for the local participant and one for the other. The local pair on
            // a win equals the other's pair on a loss, and a tie gives both (2, 1). If the local
            // player is unknown, the loop stops and both results keep an empty id.
            foreach (GP_Participant participant in CurrentTurnBasedMatch.Participants)
            {
                if (SA_Singleton<GooglePlayManager>.instance.player == null) break;

                if (participant.playerId.Equals(SA_Singleton<GooglePlayManager>.instance.player.playerId))
                {
                    if (winLose == GameState.WinLose.Tie)
                    {
                        result1 = new GP_ParticipantResult(participant.id, 2, 1);
                    }
                    else
                    {
                        result1 = new GP_ParticipantResult(participant.id, winLose == GameState.WinLose.Win ? 0 : 1, winLose == GameState.WinLose.Win ? 1 : 2);
                    }
                }
                if (!participant.playerId.Equals(SA_Singleton<GooglePlayManager>.instance.player.playerId))
                {
                    if (winLose == GameState.WinLose.Tie)
                    {
                        result2 = new GP_ParticipantResult(participant.id, 2, 1);
                    }
                    else
                    {
                        result2 = new GP_ParticipantResult(participant.id, winLose == GameState.WinLose.Win ? 1 : 0, winLose == GameState.WinLose.Win ? 2 : 1);
                    }
                }
            }
            GP_ParticipantResult[] results = new GP_ParticipantResult[2]
          {
                result1,
                result2
          };
            SA_Singleton<GooglePlayTBM>.instance.FinishMatch(CurrentTurnBasedMatch.Id, finalPackage.SerializeJSON(), results);
            DebugController.Log("send challenge completed data: " + finalPackage.ToString());

            // Exactly one of these three branches runs, passing the computed outcome and the final
            // package.
            if (winLose == GameState.WinLose.Win)
            {
                GameState.Instance.UpdateWinLossProgress(GameState.GameType.Challenge, GameState.WinLose.Win, GameState.Instance.OtherPlayer, CurrentTurnBasedMatch.Id, CurrentTurnBasedMatch.LastUpdatedTimestamp, finalPackage);
            }
            if (winLose == GameState.WinLose.Loss)
            {
                GameState.Instance.UpdateWinLossProgress(GameState.GameType.Challenge, GameState.WinLose.Loss, GameState.Instance.OtherPlayer, CurrentTurnBasedMatch.Id, CurrentTurnBasedMatch.LastUpdatedTimestamp, finalPackage);
            }
            if (winLose == GameState.WinLose.Tie)
            {
                GameState.Instance.UpdateWinLossProgress(GameState.GameType.Challenge, GameState.WinLose.Tie, GameState.Instance.OtherPlayer, CurrentTurnBasedMatch.Id, CurrentTurnBasedMatch.LastUpdatedTimestamp, finalPackage);
            }
            // This player sees the result now, so opening it again later gives no second point.
            GameState.Instance.CurrentSaveGame.MatchResults.Find(match => match.MatchId == CurrentTurnBasedMatch.Id).IsResultSeen = true;
        }

        // Runs for every mode, including cancelled games.
        ExitGame(packageToExit);
    }
    private string DecideWhoIsNextTwoPlayer(GP_TBM_Match match)
    {
        // Returns the id of the first participant that is not the local player, or null when the
        // local player is unknown or no participant differs.
        foreach (GP_Participant participant in match.Participants)
        {
            if (SA_Singleton<GooglePlayManager>.instance.player != null && !participant.playerId.Equals(SA_Singleton<GooglePlayManager>.instance.player.playerId))
            {
                return participant.id;
            }
        }
        return null;
    }
    static void InitRandomizer()
    {
        DateTime farFuture = DateTime.MaxValue;
        // Seed is the whole number of days from the current server time to DateTime.MaxValue. It
        // drops by one per server day, so every device on the same server day deals from the same
        // seed.
        Seed = (int)farFuture.Subtract(TimeController.Instance.CurrentServerPSTTime).TotalDays;
        Helpers.InitRandom(Seed);
        // Both the helper randomizer and Unity's randomizer get the same seed.
        UnityEngine.Random.seed = Seed;
    }
    private void HandleTouch(int touchFingerId, Vector3 touchPosition, TouchPhase touchPhase)
    {
        // 10 seems healthy since we have 8 animals + ui/background = 9 + 1 = 10
        if (touchFingerId < MaxTouch && touchPhase == TouchPhase.Began)
        {
            Camera cam = FindCamera();
            // Only colliders on layer 8 are hit; the zero direction makes the raycast a point test
            // at the touch position.
            int layerMask = 1 << 8;
            RaycastHit2D hit = Physics2D.Raycast(cam.ScreenToWorldPoint(touchPosition), Vector2.zero, Mathf.Infinity, layerMask);

            // A hit on a kinematic rigidbody consumes the tap without selecting anything.
            if (hit.collider != null && (hit.rigidbody.isKinematic == true))
            {
                return;
            }

            if (hit.collider != null && !(hit.rigidbody.isKinematic == true))
            {
                var animal = hit.collider.gameObject.GetComponent<SortAnimal>();

                if (animal != null)
                {
                    // HitAnimal measures reaction time from TimeRoundStarted to this moment.
                    TimeRoundStopped = DateTime.Now;

                    StopPowerUp();
                    HitAnimalById(animal.Id);
                }
            }
        }
    }
    private void HitAnimalById(int id)
    {
        // Ids are unique within a board, so the first entry with the id is the only one.
        foreach (SortAnimal animal in Animals)
        {
            if (animal.Id == id)
            {
                HitAnimal(animal);
                break;
            }
        }
    }
    private void HitAnimal(SortAnimal animal)
    {
        // Allows one hit per round; InitNewBoard clears the flag.
        if (PressedInThisRound == true) return;
        PressedInThisRound = true;

        Side.SetActive(false);

        // On a miss, the clock is restarted 10 seconds ahead: at 45 s it restarts at 55, and the
        // next tick stores 56. The reaction entry gets ReactionTimePunishment added, and
        // HideMismatch deals a fresh board two seconds later.
        if (animal.IsMatch == false)
        {
            StartCoroutine(AnimateChallengeTimer());
            StartChallengeTimer(challengeTimerValue + 10);
            HideAllAnimalsExceptMatchAndPassed(Animals, animal);
            animal.PlayCouldBeSmashed();
            OnMatchEffect(AnimalPlayerSide.Side.Left, true, true, animal);

            // Both glows are placed at x = ±2.9, shifted 2 units right in DailyChallenge.
            float xOffset = 0;
            if (CurrentPlayMode == PlayMode.DailyChallenge)
            {
                xOffset = 2.0f;
            }

            BackgroundMissGlowFx = Instantiate(BackgroundMissGlowFxResource);
            BackgroundMissGlowFx.transform.position = new Vector3(-2.9f + xOffset, 0.0f, 0.0f);
            BackgroundMissGlowFx = Instantiate(BackgroundMissGlowFxResource);
            BackgroundMissGlowFx.transform.position = new Vector3(2.9f + xOffset, 0.0f, 0.0f);

            StartCoroutine(HideMismatch());

            ReactionTimeEntrys.Add(TimeRoundStopped.Subtract(TimeRoundStarted).TotalSeconds + DefaultBoard.ReactionTimePunishment);
        }
        else
        {
            // Blocks Update from taking taps until the next board, opens the side buttons and
            // starts the five-second auto-placement counter.
            chooseWhereToMove = true;
            CurrentSortAnimal = animal;
            animal.PlayCorrectHitFx();
            animal.WasCorrectHit = true;
            SetSideButtons(ref SideButtons, true);
            OnMatchEffect(AnimalPlayerSide.Side.Left, true, false, animal);

            Side.SetActive(true);

            HideOtherAnimals(Animals, AnimalPlayerSide.Side.Middle);
            IsChooseWhereTotemGoes = true;
            StartCounter();

            // TotemCount counts correct hits and is reported in the result package.
            TotemCount++;

            ReactionTimeEntrys.Add(TimeRoundStopped.Subtract(TimeRoundStarted).TotalSeconds);

            float xOffset = 0;
            if (CurrentPlayMode == PlayMode.DailyChallenge)
            {
                xOffset = 2.0f;
            }

            BackgroundMatchGlowFx = Instantiate(BackgroundMatchGlowFxResource);
            BackgroundMatchGlowFx.transform.position = new Vector3(-2.9f + xOffset, 0.0f, 0.0f);
            BackgroundMatchGlowFx = Instantiate(BackgroundMatchGlowFxResource);
            BackgroundMatchGlowFx.transform.position = new Vector3(2.9f + xOffset, 0.0f, 0.0f);

            OnAboutToPlaceTotemAnimal(animal, false);
        }
    }
    /// <summary>
    /// The miss stays visible for 1.5 s, then every animal hides, and 0.5 s later a new board is
    /// dealt without animation.
    /// </summary>
    IEnumerator HideMismatch()
    {
        yield return new WaitForSeconds(1.5f);

        foreach (SortAnimal animal in Animals)
        {
            animal.Hide();
        }

        yield return new WaitForSeconds(0.5f);
        InitNewBoard(false);
    }
    /// <summary>
    /// Stops any running tween and waits a frame before resetting the scale, so a new punch starts
    /// from unit scale even when it interrupts the last one.
    /// </summary>
    IEnumerator AnimateChallengeTimer()
    {
        iTween.Stop(ChallengeTimerText.gameObject);
        yield return new WaitForEndOfFrame();
        ChallengeTimerText.gameObject.transform.localScale = Vector3.one;
        iTween.PunchScale(ChallengeTimerText.gameObject, new Vector3(2f, 1f, 0f), 1.5f);
    }

    void Update()
    {
        // While a hit animal awaits placement, all input is ignored.
        if (chooseWhereToMove)
        {
            return;
        }

        if (Input.touchCount > 0)
        {
            foreach (Touch touch in Input.touches)
            {
                HandleTouch(touch.fingerId, touch.position, touch.phase);
            }
        }
        else if (Input.GetMouseButtonDown(0))
        {
            // Without touches, a left mouse press is handled as finger 0 beginning a touch.
            HandleTouch(0, Input.mousePosition, TouchPhase.Began);
        }
    }
    void HideBoard()
    {
        Board.SetActive(false);
    }
    void ShowBoard(bool withAnimation)
    {
        Board.SetActive(true);

        // Without animation, the animals are dealt at once and the running clock is left alone.
        if (!withAnimation)
        {
            InitAnimalsAndStartGame();
            return;
        }

        ChallengeTimerText.text = "0 s";

        GameObject boardLandingFx = Instantiate(FxController.Instance.BoardLandingFx);
        // On the Challenge screen, the landing effect is shifted 2 units right.
        if (GameState.Instance.CurrentScreen == GameState.GameScreen.Challenge)
        {
            boardLandingFx.transform.position = new Vector3(2.0f, -3.58f, 0.0f);
        }
        else
        {
            boardLandingFx.transform.position = new Vector3(0.0f, -3.58f, 0.0f);
        }

        Vector3 pos = backgrounds.transform.position;
        // The backgrounds start off screen at y 20 and drop to 0 after 0.6 s over 0.3 s.
        // Completion calls StopTweensAndInitAnimals by name, so renaming that method breaks the
        // chain.
        backgrounds.transform.position = new Vector3(pos.x, 20f, 0);

        iTween.MoveTo(backgrounds, iTween.Hash("delay", boardInitAnimation * 2, "y", 0f, "easetype", iTween.EaseType.easeOutQuint, "time", boardInitAnimation, "oncomplete", "StopTweensAndInitAnimals", "oncompletetarget", gameObject));


        StartCoroutine(PlayBoardLandAnimation(boardLandingFx, withAnimation));
    }
    IEnumerator PlayBoardLandAnimation(GameObject boardLandingFx, bool startTimer)
    {
        // Fires at 0.87 s, just before the drop lands at 0.9 s. The clock then restarts at 0,
        // about half a second before the animals are dealt.
        yield return new WaitForSeconds(boardInitAnimation * 3 - 0.03f);
        SoundController.Instance.PlayBoardStartSound();
        boardLandingFx.SetActive(true);

        yield return new WaitForEndOfFrame();
        iTween.PunchPosition(Camera.allCameras[0].gameObject, iTween.Hash("amount", new Vector3(0.6f, 0.6f, 0.0f), "time", 0.3f));

        if (startTimer)
        {
            StartChallengeTimer(0);
        }
    }
    void StopTweensAndInitAnimals()
    {
        iTween.Stop(backgrounds);
        iTween.ShakeRotation(backgrounds, new Vector3(3f, 1f, 1f), 0.5f);
        Vector3 pos = backgrounds.transform.position;
        backgrounds.transform.position = new Vector3(pos.x, 0f, 0);

        // Called by name, so the animals appear 0.5 s after the landing shake starts.
        Invoke("InitAnimalsAndStartGame", 0.5f);
    }
    void InitAnimalsAndStartGame()
    {
        // The previous board's animals are deactivated and the list cleared before dealing.
        Side.SetActive(false);
        for (int i = 0; i < Animals.Count; i++)
        {
            Animals[i].gameObject.SetActive(false);
        }
        Animals.Clear();

        List<GameObject> animalsResourcesTempList = new List<GameObject>();
        animalsResourcesTempList.AddRange(AnimalsManager.ResourcesAnimals);

        var starts = new List<Vector2>();
        var ends = new List<Vector2>();

        float leftSideTotemOffset = 0.0f;
        // Non-daily boards are shifted 1.5 units left.
        if (CurrentPlayMode != PlayMode.DailyChallenge)
        {
            leftSideTotemOffset = -1.5f;
        }

        // Builds a 3-column by 4-row grid per side: x from -2 to 0 on the left and 3 to 5 on the
        // right, plus the offset, and y from -2.5 to 2.75 in steps of 1.75. Each side has 12
        // slots, of which at most 8 are used.
        for (int x = 0; x < 3; x++)
        {
            for (int y = 0; y < 4; y++)
            {
                starts.Add(new Vector2((-2 + x) + leftSideTotemOffset, -2.5f + y * 1.75f));
                ends.Add(new Vector2((3 + x) + leftSideTotemOffset, -2.5f + y * 1.75f));
            }
        }

        Helpers.Shuffle(starts);
        Helpers.Shuffle(ends);
        Helpers.Shuffle(animalsResourcesTempList);

        // Trims the list to at most 15, then repeats the first entry at the end. Example: 20
        // resources lose 5, leaving 15, then become 16; ids 0 to 7 go left, 8 to 15 go right, and
        // id 15 has the same weight as id 0.
        while (animalsResourcesTempList.Count >= 16)
        {
            animalsResourcesTempList.RemoveAt(0);
        }

        animalsResourcesTempList.Add(animalsResourcesTempList[0]);

        // Needs at least 8 entries. Entry 0 is the left-side match.
        for (int i = 0; i < 8; i++)
        {
            GameObject newAnimalsObj = AnimalsManager.Instance.GetAnimalByWeight(animalsResourcesTempList[i].GetComponent<AnimalWeight>().Weight);
            newAnimalsObj.SetActive(true);

            newAnimalsObj.transform.position = starts[i];
            iTween.Stop(newAnimalsObj);
            newAnimalsObj.transform.localScale = Vector3.one;

            var animal = newAnimalsObj.GetComponent<SortAnimal>();
            if (i == 0)
            {
                animal.IsMatch = true;
            }

            animal.Id = i;
            animal.IsAlive = true;
            animal.IsInTotem = false;
            animal.Show();

            newAnimalsObj.GetComponent<AnimalPlayerSide>().CurrentSide = AnimalPlayerSide.Side.Left;

            Animals.Add(animal);
        }

        // The final entry is drawn with GetAnimalCopyByWeight, since the same weight is already on
        // the left, and becomes the right-side match. Right-side slots run out after 12.
        for (int i = 8; i < animalsResourcesTempList.Count; i++)
        {
            GameObject newAnimalsObj;
            if (i == animalsResourcesTempList.Count - 1)
            {
                newAnimalsObj = AnimalsManager.Instance.GetAnimalCopyByWeight(animalsResourcesTempList[i].GetComponent<AnimalWeight>().Weight);
            }
            else
            {
                newAnimalsObj = AnimalsManager.Instance.GetAnimalByWeight(animalsResourcesTempList[i].GetComponent<AnimalWeight>().Weight);
            }

            newAnimalsObj.SetActive(true);

            newAnimalsObj.transform.position = ends[i - 8];
            iTween.Stop(newAnimalsObj);
            newAnimalsObj.transform.localScale = Vector3.one;

            var animal = newAnimalsObj.GetComponent<SortAnimal>();
            if (i == animalsResourcesTempList.Count - 1)
            {
                animal.IsMatch = true;
            }

            animal.Id = i;
            animal.IsAlive = true;
            animal.IsInTotem = false;
            animal.Show();

            newAnimalsObj.GetComponent<AnimalPlayerSide>().CurrentSide = AnimalPlayerSide.Side.Right;

            Animals.Add(animal);
        }

        TimeRoundStarted = DateTime.Now;
        // Until a tap sets it, TimeRoundStopped lies a day before TimeRoundStarted.
        TimeRoundStopped = DateTime.Now.Subtract(TimeSpan.FromDays(1));

        // Active power-ups advance once for every board dealt.
        if (ActivePowerUps.Count > 0)
        {
            StartPowerUps();
        }

    }
    IEnumerator StartCounterTaskEnumerator;
    private void StartCounter()
    {
        if (StartCounterTaskEnumerator != null)
        {
            StopCoroutine(StartCounterTaskEnumerator);
        }

        // The player gets five seconds to choose before the animal goes to the left totem.
        StartCounterTaskEnumerator = StartCounterTask(5);
        StartCoroutine(StartCounterTaskEnumerator);
    }
    IEnumerator StartCounterTask(int time)
    {
        Text label = Counter;
        // Shows 5 and counts down to 0 in one-second steps.
        label.text = time.ToString();
        while (time > 0)
        {
            yield return new WaitForSeconds(1f);
            time--;
            label.text = time.ToString();
        }
        // InitNewBoard clears this flag, so a counter that outlives its round places nothing.
        if (IsChooseWhereTotemGoes)
        {
            ActionAddToLeftTotem();
        }
    }
    IEnumerator StartChallengeTimerTaskEnumerator;
    /// <summary>
    /// Set on a correct hit; Update ignores all input while it is true.
    /// </summary>
    bool chooseWhereToMove;
    /// <summary>
    /// Seconds on the clock, written once per tick; this is the player's time in every package.
    /// </summary>
    int challengeTimerValue;
    /// <summary>
    /// Totem count reported by the last finished totem; DailyChallenge adds it to the team
    /// highscore.
    /// </summary>
    int totemCountFinished;
    private void StartChallengeTimer(int timeRemaining)
    {
        // Only one clock coroutine runs at a time; restarting replaces the old one.
        if (StartChallengeTimerTaskEnumerator != null)
        {
            StopCoroutine(StartChallengeTimerTaskEnumerator);
        }

        StartChallengeTimerTaskEnumerator = StartChallengeTimerTask(timeRemaining);
        StartCoroutine(StartChallengeTimerTaskEnumerator);
    }
    /// <summary>
    /// Counts up from the given second to 600.
    /// </summary>
    IEnumerator StartChallengeTimerTask(int time)
    {
        Text label = ChallengeTimerText;

        label.text = time.ToString() + " s";

        while (time < 600)
        {
            yield return new WaitForSeconds(1f);
            time++;
            challengeTimerValue = time;
            label.text = time.ToString() + " s";

            if (CurrentPlayMode == PlayMode.ChallengedByOtherPlayer)
            {
                // animals
                while (TimeAnimalWasMovedByOtherPlayerQueue.Count > 0 && TimeAnimalWasMovedByOtherPlayerQueue[0].First <= time)
                {
                    // Replays each opponent placement whose second has come on the right totem.
                    // Several can fire in one tick, for example after a 10-second miss penalty.
                    SortAnimal otherPlayerAnimal = AnimalsManager.ResourcesAnimalsWeight[TimeAnimalWasMovedByOtherPlayerQueue[0].Second].GetComponent<SortAnimal>();
                    otherPlayerAnimal.IsAlive = false;
                    OnPlaceTotemAnimal(AnimalPlayerSide.Side.Right, otherPlayerAnimal);
                    TimeAnimalWasMovedByOtherPlayerQueue.RemoveAt(0);
                }

                // power ups
                while (TimePowerUpUsedByOtherPlayerQueue.Count > 0 && TimePowerUpUsedByOtherPlayerQueue[0].First <= time)
                {
                    // Rebuilt on the Right side, so UsePowerUp does not record it again in this
                    // mode. Only Freeze is applied; other types are dropped.
                    PowerUp powerUp = new PowerUp();
                    powerUp.PowerType = ((PowerUp.PowerUpType)TimePowerUpUsedByOtherPlayerQueue[0].Second);
                    powerUp.PlayerSide = AnimalPlayerSide.Side.Right;

                    switch (powerUp.PowerType)
                    {
                        case PowerUp.PowerUpType.Freeze:
                            // freeze
                            UsePowerUp(powerUp, false);
                            break;
                    }

                    TimePowerUpUsedByOtherPlayerQueue.RemoveAt(0);
                }
            }
        }
        // Reaching 600 seconds raises the finish event.
        if (OnChallengeTimerFinished != null)
        {
            OnChallengeTimerFinished();
        }

        yield break;
    }

    // Events
    protected override void InitNewBoard(bool withAnimation)
    {
        // Clears the per-round flags before the next board is dealt.
        PressedInThisRound = false;
        chooseWhereToMove = false;
        IsChooseWhereTotemGoes = false;

        ShowBoard(withAnimation);
    }
    protected override void ExitGame(MultiplayerResultPackage resultPackage = null)
    {
        // Stops the clock, the counter and power-up coroutines before the board is hidden.
        StopAllCoroutines();

        for (int i = 0; i < Animals.Count; i++)
        {
            Animals[i].gameObject.SetActive(false);
        }
        Animals.Clear();

        ChallengeTimerText.gameObject.SetActive(false);

        OnGameFinished(SideWhoDidWon, resultPackage);
        // Deactivating the object triggers OnDisable, which removes the event subscriptions.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        Animals = new List<SortAnimal>();

        TotemCount = 0;
        ReactionTimeEntrys.Clear();
        // Starting value until CalcReactionTime replaces it.
        ReactionTime = 5.0;
        OnResetTotems();

        TimeAnimalWasMovedByPlayer = new List<Tuple<int, int>>();
        TimePowerUpUsedByPlayer = new List<Tuple<int, int>>();

        // When replaying an opponent, neither branch here reseeds, so the board uses whatever Seed
        // already holds.
        if (CurrentPlayMode != PlayMode.ChallengedByOtherPlayer)
        {
            InitRandomizer();
        }

        // challange by other player - animals
        TimeAnimalWasMovedByOtherPlayer = new List<Tuple<int, int>>();
        // The static queues are copied, because the clock drains the originals during play.
        if (TimeAnimalWasMovedByOtherPlayerQueue != null)
        {
            foreach (Tuple<int, int> t in TimeAnimalWasMovedByOtherPlayerQueue)
            {
                TimeAnimalWasMovedByOtherPlayer.Add(new Tuple<int, int>(t.First, t.Second));
            }
        }

        // challange by other player - power ups
        TimePowerUpUsedByOtherPlayer = new List<Tuple<int, int>>();
        if (TimePowerUpUsedByOtherPlayerQueue != null)
        {
            foreach (Tuple<int, int> t in TimePowerUpUsedByOtherPlayerQueue)
            {
                TimePowerUpUsedByOtherPlayer.Add(new Tuple<int, int>(t.First, t.Second));
            }
        }

        if (CurrentPlayMode == PlayMode.ChallengePlayer)
        {
            // change seed only if this is the frist shot.
            Seed = DateTime.Now.Millisecond;
            Helpers.InitRandom(Seed);
            UnityEngine.Random.seed = Seed;
        }

        InitNewAnimals();
        ChallengeTimerText.gameObject.SetActive(true);
        // The first board is animated, which starts the clock at 0.
        InitNewBoard(true);

        DebugController.Log(CurrentPlayMode.ToString());
        DebugController.Log("Start Challenge with Seed " + Seed);

        // Every subscription here is removed in OnDisable, so enabling the board again does not
        // add duplicates.
        TotemPower.OnUsePowerUp += UsePowerUp;
        TotemSlots.OnTotemFinishedAction += HandleOnTotemFinishedAction;
        BackButtonController.OnBackButtonPressed += HandleOnBackButtonPressed;
        MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomChanged += HandleOnMultiplayerWaitingRoomChanged;
    }
    void OnDisable()
    {
        TotemPower.OnUsePowerUp -= UsePowerUp;
        TotemSlots.OnTotemFinishedAction -= HandleOnTotemFinishedAction;
        BackButtonController.OnBackButtonPressed -= HandleOnBackButtonPressed;
        MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomChanged -= HandleOnMultiplayerWaitingRoomChanged;
    }

    void HandleOnMultiplayerWaitingRoomChanged(bool isOpen)
    {
        // Closing the waiting room is handled like pressing back.
        if (!isOpen)
        {
            HandleOnBackButtonPressed();
        }
    }

    void HandleOnTotemFinishedAction(AnimalPlayerSide.Side side, int totemCount, List<int> totemInformation)
    {
        // The winning side and totem count are stored for FinishGame.
        SideWhoDidWon = side;
        totemCountFinished = totemCount;

        // When Right finishes first, the replayed opponent completed the tower before this player
        // did.
        if(side == AnimalPlayerSide.Side.Right)
        {
            challengeTimerValue = 600; // chanllenge by other player didn't finish, so set score to max time
        }

        // Packs the score into one long, lowest digits first: level in the units digit, team in
        // the tens, then each totem entry in two digits of its own. The fields stay apart only
        // while level and team are each below 10. Example: level 3, team 2, entries [5, 12] gives
        // 3 + 20 + 5·100 + 12·10000 = 120,523. After a six-entry tower the increment is left at
        // 10^14, which is where FinishGame adds the time.
        highscoreInformationIncrement = 10;
        highscoreInformation = GameState.Instance.CurrentLevel;
        highscoreInformation += (int)(GameState.Instance.Player.CurrentTeam) * highscoreInformationIncrement;
        highscoreInformationIncrement *= 10;
        foreach (int information in totemInformation)
        {
            highscoreInformation += information * highscoreInformationIncrement;
            highscoreInformationIncrement *= 100;
        }

        FinishGame(false,false);
    }

    /// <summary>
    /// DailyChallenge submits to a leaderboard, ChallengePlayer records moves and sends a turn, and
    /// ChallengedByOtherPlayer replays the opponent and finishes the match.
    /// </summary>
    public enum PlayMode
    {
        DailyChallenge,
        ChallengePlayer,
        ChallengedByOtherPlayer
    }
}
