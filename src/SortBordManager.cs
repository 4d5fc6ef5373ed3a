/*
 * Runs a round-based sorting match on a two-sided board. Each round lays out animals on both
 * halves with exactly one matching pair and reads taps (touch, or the mouse as one finger). The
 * side that wins the match then sends the matched animal to a totem or to the trash, and the next
 * board starts. The play mode decides who competes: two local players, an AI driven by delayed
 * Invoke calls scaled by AILevel, or a network peer. With a network peer, hit times in ticks go
 * back and forth over GooglePlayRTM to settle who was faster. A round runs InitNewBoard →
 * ShowBoard → InitAnimalsAndStartGame → HandleTouch → WaitAnimalChooserIsStarted → HitAnimalById →
 * HitAnimal → a placement action, which calls InitNewBoard again. OnEnable starts a game, and
 * FinishGame/ExitGame end it by deactivating the object, whose OnDisable drops every event
 * subscription.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Per-game state lives in fields and is reset in OnEnable, so each activation of the object is one
/// fresh match.
/// </summary>
public class SortBordManager : DefaultBoard
{
    /// <summary>
    /// These static events drive tutorial masks and power-up buttons. Each one is null-checked
    /// before it is raised, so having no subscriber is allowed.
    /// </summary>
    public static event MaskHitsAnimalInThisAmountOfSecondsAction OnMaskHitsAnimalInThisAmountOfSeconds;
    public static event LockPowerUpButtons OnLockPowerUps;
    public static event UnLockPowerUpButtons OnUnLockPowerUps;
    public static event PowerUpSwitchTotemAction SwitchTotem;
    public static event ChooseWhereAnimalGoesToAction OnChooseWhereAnimalGoesTo;
    public static event HitWeightDecisionButtonAction OnHitWeightDecisionButton;
    public static event PowerUpBarChangedAction OnPowerUpBarChanged;
    public static event ClickOnWrongSideAction OnClickOnWrongSide; 

    /// <summary>
    /// Set in Awake, so it points at the last instance that woke up.
    /// </summary>
    public static SortBordManager Instance;
    [SerializeField]
    private GameObject boardLeft;
    [SerializeField]
    private GameObject boardRight;
    [SerializeField]
    private GameObject boardDivider;
    
    /// <summary>
    /// Chooser panels. HitAnimal shows only the panel of the side that owns the current placement
    /// choice; rounds and FinishGame hide both.
    /// </summary>
    public GameObject LeftSide;
    public GameObject RightSide;

    [SerializeField]
    private GameObject backgroundMatchRight;
    [SerializeField]
    private GameObject backgroundMatchLeft;
    [SerializeField]
    private GameObject backgrounds;
    [SerializeField]
    private GameObject rightChooserButtons;
    [SerializeField]
    private GameObject leftWeightLeftButton;
    [SerializeField]
    private GameObject leftWeightRightButton;
    [SerializeField]
    private GameObject leftWeightTrashButton;

    /// <summary>
    /// Switched on by HitAnimal when the placement choice opens, and off after every placement or
    /// trash action.
    /// </summary>
    public GameObject[] SideButtons;
    public Text LeftCounter;
    public Text RightCounter;
    /// <summary>
    /// Mirrors the layout. For One, the first half of the animals (holding the index-0 match) gets
    /// Side.Left at rightPositions; for Two it gets Side.Right at leftPositions. The second half is
    /// the reverse.
    /// </summary>
    public PlayerId CurrentPlayerId = PlayerId.One;
   
    public PlayMode CurrentPlayMode = PlayMode.NetworkMultiplayer;
    
    /// <summary>
    /// Touches with a fingerId at or above this value are ignored by HandleTouch.
    /// </summary>
    public int MaxTouch = 10;
    
    /// <summary>
    /// True only when this device's left side owns the current placement choice. In network and AI
    /// modes the Action methods return early while it is false. InitNewBoard clears it.
    /// </summary>
    public bool IsChooseWhereTotemGoes;

    /// <summary>
    /// Set to -1 in OnEnable and incremented at the start of every InitAnimalsAndStartGame, so the
    /// first round is 0. It is also the key used to look up buffered network packages.
    /// </summary>
    public int CurrentRoundCnt;

    /// <summary>
    /// Selects the AI hit delay (cases 1–6). Level 1 on the single-player screen is the tutorial
    /// game: 5 animals per side, a scripted weight order and tutorial events.
    /// </summary>
    public static int AILevel = 1;

    /// <summary>
    /// Set by the ChangeTower power-up and cleared only by ReenableInputAfterSwitchTotems. While it
    /// is true, every placement and trash method returns without acting.
    /// </summary>
    protected bool InputLocked;

    /// <summary>
    /// While true, Update ignores all input. It is set once an animal has been hit and cleared by
    /// InitNewBoard and FinishGame.
    /// </summary>
    private bool chooseWhereToMove = false;

    /// <summary>
    /// Local and AI scores. Index Left is reported as the player and Right as the opponent in the
    /// result package.
    /// </summary>
    private int localTotemCountPlayerLeft;

    private int localTotemCountPlayerRight;

    /// <summary>
    /// Stays 100 until CalcLocalReactionTime overwrites it. The cancel path of FinishGame reports
    /// the stored value without recalculating it.
    /// </summary>
    private double localReactionTimePlayerLeft = 100;

    /// <summary>
    /// One entry per round, in seconds. A round this side lost carries
    /// DefaultBoard.ReactionTimePunishment added on top.
    /// </summary>
    private List<double> localReactionTimeEntrysPlayerLeft = new List<double>();

    private double localReactionTimePlayerRight = 100;

    private List<double> localReactionTimeEntrysPlayerRight = new List<double>();

    /// <summary>
    /// True while this device is waiting out the other player's reported time. A local tap in that
    /// window is treated as the faster hit.
    /// </summary>
    private bool checkWhichPlayerWasFaster = false;

    /// <summary>
    /// The other device's time from round start to its hit, in ticks, as last received.
    /// </summary>
    private long lastTicksNeededByOtherPlayer;

    /// <summary>
    /// Kept so that a newer network hit or a faster local tap can stop the pending wait.
    /// </summary>
    private IEnumerator waitTillTimeForInputIsPassedTask;

    /// <summary>
    /// Replaced wholesale by HandleOnTotemPlacedAnimationFinished. The AI counts the active entries
    /// to judge how full each tower is.
    /// </summary>
    private List<GameObject> leftSlots;

    private List<GameObject> rightSlots;

    /// <summary>
    /// The power-up offered to the Right (AI) side. It is cleared once used or when its type is one
    /// the AI does not handle.
    /// </summary>
    private PowerUp aiPowerUp;

    /// <summary>
    /// Base duration in seconds for the board landing. The drop waits 2× this value (0.6 s), lasts
    /// 1× (0.3 s), and the landing sound comes at 3× minus 0.03 s (0.87 s).
    /// </summary>
    private float boardInitAnimation = 0.3f;
    
    public enum PlayerId
    {
        One = 1,
        Two = 2
    };

    public enum PlayMode
    {
        LocalMultiplayer = 0,
        NetworkMultiplayer = 1,
        AgainstAI = 2
    }

    /// <summary>
    /// Counterpart of the lock that the ChangeTower case of UsePowerUp sets. Until it is called, no
    /// placement or trash input is accepted.
    /// </summary>
    public void ReenableInputAfterSwitchTotems()
    {
        InputLocked = false;
    }

    /// <summary>
    /// Button and countdown entry point for putting the current animal on the left totem. In
    /// network play it acts only on the owning device, and it first sends a 4-byte TotemLeftPlaced
    /// code (in platform byte order) so the peer mirrors the move.
    /// </summary>
    public void ActionAddToLeftTotem()
    {
        if (InputLocked)
        {
            return;
        }

        if (CurrentPlayMode == PlayMode.NetworkMultiplayer)
        {
            if (!IsChooseWhereTotemGoes)
            {
                return;
            }

            byte[] messageToSend = BitConverter.GetBytes((int)DefaultBoard.NetworkMessageCode.TotemLeftPlaced);
            GooglePlayRTM.instance.SendDataToAll(messageToSend, GP_RTM_PackageType.RELIABLE);
        }

        if (CurrentPlayMode == PlayMode.AgainstAI)
        {
            // In the tutorial, the decision-button event fires before the ownership check, so it
            // fires even when the AI owns the choice.
            if (GameState.Instance.CurrentScreen == GameState.GameScreen.SinglePlayerGame && AILevel == 1)
            {
                if (OnHitWeightDecisionButton != null)
                {
                    OnHitWeightDecisionButton();
                }
            }
            if (!IsChooseWhereTotemGoes)
            {
                return;
            }
        }
        
        // Side buttons are hidden only after the placement, so a return above leaves them visible.
        DoActionAddToLeftTotem();
        
        SetSideButtons(ref SideButtons, false);
    }

    /// <summary>
    /// Performs the placement without sending anything, unlike the Action method. It stops the
    /// running countdown so it cannot place a second time, then starts the next board without the
    /// landing animation.
    /// </summary>
    public void DoActionAddToLeftTotem()
    {
        if (InputLocked)
        {
            return;
        }

        if (StartCounterTaskEnumerator != null)
        {
            StopCoroutine(StartCounterTaskEnumerator);
        }

        OnPlaceTotemAnimal(AnimalPlayerSide.Side.Left, CurrentSortAnimal);
        InitNewBoard();
    }

    /// <summary>
    /// Mirror of ActionAddToLeftTotem for the right totem. In AI mode it raises
    /// OnHitWeightDecisionButton on every level, not only in the tutorial.
    /// </summary>
    public void ActionAddToRightTotem()
    {
        if (InputLocked)
        {
            return;
        }

        if (CurrentPlayMode == PlayMode.NetworkMultiplayer)
        {
            if (!IsChooseWhereTotemGoes)
            {
                return;
            }

            byte[] messageToSend = BitConverter.GetBytes((int)DefaultBoard.NetworkMessageCode.TotemRightPlaced);
            GooglePlayRTM.instance.SendDataToAll(messageToSend, GP_RTM_PackageType.RELIABLE);
        }

        if (CurrentPlayMode == PlayMode.AgainstAI)
        {
            if (OnHitWeightDecisionButton != null)
            {
                OnHitWeightDecisionButton();
            }
            if (!IsChooseWhereTotemGoes)
            {
                return;
            }
        }

        DoActionAddToRightTotem();
        SetSideButtons(ref SideButtons, false);
    }

    public void DoActionAddToRightTotem()
    {
        if (InputLocked)
        {
            return;
        }

        if (StartCounterTaskEnumerator != null)
        {
            StopCoroutine(StartCounterTaskEnumerator);
        }

        OnPlaceTotemAnimal(AnimalPlayerSide.Side.Right, CurrentSortAnimal);
        InitNewBoard();
    }

    /// <summary>
    /// Left trash button. It raises the decision-button event in every mode before handing over to
    /// ActionAddToTrash.
    /// </summary>
    public void ActionAddToLeftTrash()
    {
        if (InputLocked)
        {
            return;
        }
        if (OnHitWeightDecisionButton != null)
        {
            OnHitWeightDecisionButton();
        }
        ActionAddToTrash(AnimalPlayerSide.Side.Left);
        SetSideButtons(ref SideButtons, false);
    }

    public void ActionAddToRightTrash()
    {
        if (InputLocked)
        {
            return;
        }
        ActionAddToTrash(AnimalPlayerSide.Side.Right);
        SetSideButtons(ref SideButtons, false);
    }

    /// <summary>
    /// Power-up buttons are unlocked first, even when input is locked and nothing else happens. In
    /// network play only the owner sends a TotemTrashPlaced code; the message carries no side.
    /// </summary>
    private void ActionAddToTrash(AnimalPlayerSide.Side side)
    {
        if (OnUnLockPowerUps != null)
        {
            OnUnLockPowerUps();
        }
        if (InputLocked)
        {
            return;
        }

        if (CurrentPlayMode == PlayMode.NetworkMultiplayer)
        {
            if (!IsChooseWhereTotemGoes)
            {
                return;
            }

            byte[] messageToSend = BitConverter.GetBytes((int)DefaultBoard.NetworkMessageCode.TotemTrashPlaced);
            GooglePlayRTM.instance.SendDataToAll(messageToSend, GP_RTM_PackageType.RELIABLE);
        }

        if (CurrentPlayMode == PlayMode.AgainstAI)
        {
            if (!IsChooseWhereTotemGoes)
            {
                return;
            }
        }

        // True only in the tutorial game while the power-up has not yet been explained. In that
        // case the board is emptied instead of refilled, so the power-up mask has a clear screen.
        bool showPowerUpMaskAfterTrashAction = !DialogTutorialMask.Instance.HasExplainedPowerUp() && (GameState.Instance.CurrentScreen == GameState.GameScreen.SinglePlayerGame && AILevel == 1); 
        if (showPowerUpMaskAfterTrashAction && side == AnimalPlayerSide.Side.Left)
        {
            if (GameState.Instance.CurrentScreen == GameState.GameScreen.SinglePlayerGame && AILevel == 1)
            {
                if (OnPowerUpBarChanged != null)
                {
                    OnPowerUpBarChanged();
                }
            }
        }

        // The second argument is false exactly when the power-up mask is about to be shown.
        DoActionAddToTrash(side, !showPowerUpMaskAfterTrashAction);

        if (showPowerUpMaskAfterTrashAction)
        {
            // Clearing Animals here means the next InitAnimalsAndStartGame has nothing left to
            // deactivate from this round.
            LeftSide.SetActive(false);
            for (int i = 0; i < Animals.Count; i++)
            {
                Animals[i].gameObject.SetActive(false);
            }

            Animals.Clear();
        }

        SetSideButtons(ref SideButtons, false);
    }


    /// <summary>
    /// Sets every button to the same state. The array must have no null entries.
    /// </summary>
    void SetSideButtons(ref GameObject[] buttons, bool active)
    {
        foreach (var button in buttons)
        {
            button.SetActive(active);
        }
    }

    /// <summary>
    /// Combines the peer's result with this device's TotemCount and averaged ReactionTime into one
    /// result package and ends the game.
    /// </summary>
    public void ExitGameWithResult(int otherPlayerTotemCount, double otherPlayerReactionTime)
    {
        // The other device's result can arrive while this device's last tower animation still
        // runs; it waits until FinishGame has run here too (recorded the result, sent its own).
        if (SideWhoDidWon == AnimalPlayerSide.Side.None)
        {
            StartCoroutine(ExitGameWithResultWhenFinished(otherPlayerTotemCount, otherPlayerReactionTime));
            return;
        }
        MultiplayerResultPackage result = new MultiplayerResultPackage();
        CalcReactionTime();
        result.PlayerTotemCount = TotemCount;
        result.PlayerReactionTime = ReactionTime;
        result.OtherPlayerTotemCount = otherPlayerTotemCount;
        result.OtherPlayerReactionTime = otherPlayerReactionTime;
        ExitGame(result);
    }

    /// <summary>
    /// Polls once per frame until FinishGame has set SideWhoDidWon, then retries. ExitGame's
    /// StopAllCoroutines or disabling the object ends the wait.
    /// </summary>
    IEnumerator ExitGameWithResultWhenFinished(int otherPlayerTotemCount, double otherPlayerReactionTime)
    {
        while (SideWhoDidWon == AnimalPlayerSide.Side.None)
        {
            yield return null;
        }
        ExitGameWithResult(otherPlayerTotemCount, otherPlayerReactionTime);
    }

    /// <summary>
    /// Handles the peer's hit on animal id after ticksNeededByOtherPlayer. Power-ups are locked at
    /// once, and any earlier wait is stopped so only the newest report counts.
    /// </summary>
    public void HitAnimalById(int id, long ticksNeededByOtherPlayer)
    {
        if (OnLockPowerUps != null)
        {
            OnLockPowerUps();
        }

		lastTicksNeededByOtherPlayer = ticksNeededByOtherPlayer;

		if (waitTillTimeForInputIsPassedTask != null)
		{
			StopCoroutine(waitTillTimeForInputIsPassedTask);
		}

		// This player has not hit yet. If less time has passed locally than the peer needed, this
		// player still gets the remaining time to beat it. Example: the peer needed 2.0 s
		// (20,000,000 ticks) and 1.5 s have passed here, so the wait is 0.5 s.
		if (!PressedInThisRound) //other player is faster
		{
            //check if player hasent had enough time yet and in that case wait till time is up
			if ((DateTime.Now - TimeRoundStarted).Ticks < ticksNeededByOtherPlayer)
			{
                DebugController.Log("Player didnt had enough time so far... checkWhichPlayerWasFaster, player still has " + (TimeSpan.FromTicks(ticksNeededByOtherPlayer).TotalSeconds - (DateTime.Now - TimeRoundStarted).TotalSeconds) + "s left");

				checkWhichPlayerWasFaster = true;
				waitTillTimeForInputIsPassedTask = WaitTillTimeForInputIsPassed(TimeSpan.FromTicks(ticksNeededByOtherPlayer).TotalSeconds - (DateTime.Now - TimeRoundStarted).TotalSeconds, id);
				StartCoroutine(waitTillTimeForInputIsPassedTask);
			}
			else
			{
				checkWhichPlayerWasFaster = false;
				// This player is already slower than the peer, so the peer's hit is taken now.
				TimeRoundStopped = DateTime.Now;
				HitAnimalFromOtherPlayer(id);
			}
		}
		else
		{
			// This player already hit, and its own time is compared with the peer's. Setting
			// HitThisAnimalId ends the sentinel loop in WaitAnimalChooserIsStarted with the
			// winner's animal. The punished entry is the one HandleTouch added for this round.
			if ((TimeRoundStopped - TimeRoundStarted).Ticks > ticksNeededByOtherPlayer)
			{
				//other player was faster
				HitThisAnimalId = id;
				ReactionTimeEntrys[ReactionTimeEntrys.Count - 1] += DefaultBoard.ReactionTimePunishment;
                DebugController.Log("HitAnimalById: SendOtherPlayerWon");
			}
			else if ((TimeRoundStopped - TimeRoundStarted).Ticks < ticksNeededByOtherPlayer)
			{
				//player was faster
				HitThisAnimalId = CurrentSortAnimal.Id;
				TotemCount++;
                DebugController.Log("HitAnimalById: SendPlayerWon");
			}
			else
			{
				//same tick, 50% chance
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					HitThisAnimalId = CurrentSortAnimal.Id;
					TotemCount++;
                    DebugController.Log("HitAnimalById: Random SendPlayerWon");
				}
				else
				{
                    HitThisAnimalId = id;
                    ReactionTimeEntrys[ReactionTimeEntrys.Count - 1] += DefaultBoard.ReactionTimePunishment;
                    DebugController.Log("HitAnimalById: Random SendOtherPlayerWon");
				}
			}
		}
    }

    public void SetHitAnimalById(int id, bool won = true)
    {
        // 200: the other device accepted this player's hit. 201 (won false): the other device was
        // faster, so this player's last reaction entry gets the punishment instead of a totem.
        if (won)
        {
            TotemCount++;
        }
        else
        {
            ReactionTimeEntrys[ReactionTimeEntrys.Count - 1] += DefaultBoard.ReactionTimePunishment;
        }
        // Setting a real id releases the sentinel loop in WaitAnimalChooserIsStarted.
        HitThisAnimalId = id;
    }

    /// <summary>
    /// Resolves an Id to an animal on the current board and hands it to HitAnimal. An unknown id
    /// does nothing. Ids are the board indices set in InitAnimalsAndStartGame.
    /// </summary>
    public void HitAnimalById(int id)
    {
        if (OnLockPowerUps != null)
        {
            OnLockPowerUps();
        }
        for (int i = 0; i < Animals.Count; i++)
        {
            if (Animals[i].Id == id)
            {
                HitAnimal(Animals[i]);
                break;
            }
        }
    }

    /// <summary>
    /// A power-up already in ActivePowerUps is ignored, so each one is applied only once.
    /// ChangeTower locks input until ReenableInputAfterSwitchTotems runs.
    /// </summary>
    protected override void UsePowerUp(PowerUp powerUp, bool send)
    {
        if (ActivePowerUps.Contains(powerUp))
        {
            return;
        }

        ActivePowerUps.Add(powerUp);
        switch (powerUp.PowerType)
        {
            case PowerUp.PowerUpType.ChangeTower:
                InputLocked = true;
                if(SwitchTotem != null)
                {
                    SwitchTotem();
                }
                break;
            case PowerUp.PowerUpType.Freeze:
                PowerUpFreeze(powerUp);
                break;
            case PowerUp.PowerUpType.Time:
                PowerUpTime(powerUp);
                break;
            case PowerUp.PowerUpType.Transform:
                PowerUpTransform(powerUp);
                break;
            case PowerUp.PowerUpType.Plopp:
                IEnumerator plopTask = PowerUpPlopp(powerUp);
                // The Plopp coroutine is stored so StartPowerUps can stop and restart it on each
                // new round.
                PowerUpTasks.Add(powerUp, plopTask);
                StartCoroutine(plopTask);
                break;
        }

        // send is false when applying a peer's power-up, which keeps it from being echoed back.
        // The message is two 4-byte ints: the code, then the type.
        if (CurrentPlayMode == PlayMode.NetworkMultiplayer && send)
        {
            List<byte> messageToSend = new List<byte>();
            messageToSend.AddRange(BitConverter.GetBytes((int)DefaultBoard.NetworkMessageCode.PowerUpUsed));
            messageToSend.AddRange(BitConverter.GetBytes((int)powerUp.PowerType));
            GooglePlayRTM.instance.SendDataToAll(messageToSend.ToArray(), GP_RTM_PackageType.RELIABLE);
        }
    }

    /// <summary>
    /// Runs once per new board. Each active power-up with rounds left loses one round. Time is
    /// applied again and Plopp is restarted; ChangeTower, Freeze and Transform have no per-round
    /// step.
    /// </summary>
    protected override void StartPowerUps()
    {
        if (ActivePowerUps.Count == 0)
        {
            return;
        }

        foreach (var powerUp in ActivePowerUps)
        {
            if (powerUp.RoundsActive <= 0)
            {
                continue;
            }

            powerUp.RoundsActive--;
            switch (powerUp.PowerType)
            {
                case PowerUp.PowerUpType.ChangeTower:
                    break;
                case PowerUp.PowerUpType.Freeze:
                    break;
                case PowerUp.PowerUpType.Time:
                    PowerUpTime(powerUp);
                    break;
                case PowerUp.PowerUpType.Plopp:
                    if (PowerUpTasks.ContainsKey(powerUp))
                    {
                        StopCoroutine(PowerUpTasks[powerUp]);
                        IEnumerator plopTask = PowerUpPlopp(powerUp);
                        PowerUpTasks[powerUp] = plopTask;
                        StartCoroutine(plopTask);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Cancels pending AI calls so the AI cannot act on a finished board, then hides the board and
    /// all animals.
    /// </summary>
    protected override void FinishGame(bool isCancelled = false, bool fromOtherPlayer = false)
    {
        CancelInvoke("LetAIHitAnimal");
        CancelInvoke("AIChooseAnimalSide");
        CancelInvoke("LetAIUsePowerUp"); 

        HideBoard();
        LeftSide.SetActive(false);
        RightSide.SetActive(false);
        
        chooseWhereToMove = false;
        
        HideAllAnimals(Animals);
        if (isCancelled)
        {
            // A cancel caused by the peer is not sent back. SideWhoDidWon is reset to None before
            // the local fields are reported.
            if (CurrentPlayMode == PlayMode.NetworkMultiplayer && !fromOtherPlayer)
            {
                byte[] messageToSend = BitConverter.GetBytes((int)DefaultBoard.NetworkMessageCode.CancelMatch);
                GooglePlayRTM.instance.SendDataToAll(messageToSend, GP_RTM_PackageType.RELIABLE);
            }
            SideWhoDidWon = AnimalPlayerSide.Side.None;
            MultiplayerResultPackage result = new MultiplayerResultPackage();
            result.PlayerTotemCount = localTotemCountPlayerLeft;
            result.PlayerReactionTime = localReactionTimePlayerLeft;
            result.OtherPlayerTotemCount = localTotemCountPlayerRight;
            result.OtherPlayerReactionTime = localReactionTimePlayerRight;
            ExitGame(result);
        }
        else
        {
            // Network end: this device records the win or loss, then sends 16 bytes (ExitMatch
            // code, int TotemCount, double ReactionTime). It does not exit here;
            // ExitGameWithResult does once the peer's numbers arrive.
            if (CurrentPlayMode == PlayMode.NetworkMultiplayer)
            {
                if (SideWhoDidWon == AnimalPlayerSide.Side.Left)
                {
                    GameState.Instance.UpdateWinLossProgress(GameState.GameType.Battle, GameState.WinLose.Win,
						GameState.Instance.OtherPlayer, GooglePlayRTM.instance.currentRoom.id,
					    GooglePlayRTM.instance.currentRoom.creationTimestamp);
                }
                if (SideWhoDidWon == AnimalPlayerSide.Side.Right)
                {
                    GameState.Instance.UpdateWinLossProgress(GameState.GameType.Battle, GameState.WinLose.Loss,
						GameState.Instance.OtherPlayer, GooglePlayRTM.instance.currentRoom.id,
						GooglePlayRTM.instance.currentRoom.creationTimestamp);
                }
                List<byte> messageToSend = new List<byte>();
                messageToSend.AddRange(BitConverter.GetBytes((int)DefaultBoard.NetworkMessageCode.ExitMatch));
                messageToSend.AddRange(BitConverter.GetBytes(TotemCount));
                CalcReactionTime();
                messageToSend.AddRange(BitConverter.GetBytes(ReactionTime));
                GooglePlayRTM.instance.SendDataToAll(messageToSend.ToArray(), GP_RTM_PackageType.RELIABLE);
                DebugController.Log("send 300 " + TotemCount + ", " + ReactionTime);
            }

            // Local and AI end: reaction times are averaged and the local win tally is bumped. The
            // result is reported with Left as the player.
            if (CurrentPlayMode == PlayMode.LocalMultiplayer || CurrentPlayMode == PlayMode.AgainstAI)
            {
                CalcLocalReactionTime();
                if (SideWhoDidWon == AnimalPlayerSide.Side.Left)
                {
                    GameState.Instance.WinLoseBattleLocal.First++;
                }
                if (SideWhoDidWon == AnimalPlayerSide.Side.Right)
                {
                    GameState.Instance.WinLoseBattleLocal.Second++;
                }
                MultiplayerResultPackage result = new MultiplayerResultPackage();
                result.PlayerTotemCount = localTotemCountPlayerLeft;
                result.PlayerReactionTime = localReactionTimePlayerLeft;
                result.OtherPlayerTotemCount = localTotemCountPlayerRight;
                result.OtherPlayerReactionTime = localReactionTimePlayerRight;
                ExitGame(result);
            }
        }
    }

    /// <summary>
    /// This player tapped during the wait window and wins the round. StartCoroutine runs the
    /// chooser up to its first yield, which resets HitThisAnimalId to the sentinel, so the real id
    /// must be assigned after it.
    /// </summary>
    private void HitAnimalFromPlayer(int id)
    {
        if (OnLockPowerUps != null)
        {
            OnLockPowerUps();
        }

        DebugController.Log("HitAnimalFromPlayer");
        PressedInThisRound = true;
        HideAllAnimalsWhichAreNoMatch(Animals);
        StartCoroutine(WaitAnimalChooserIsStarted());
        SendPlayerWon(id);
        HitThisAnimalId = id;
        // This player was faster: it counts the totem, and the other device punishes itself on 201.
        TotemCount++;
        ReactionTimeEntrys.Add((DateTime.Now - TimeRoundStarted).TotalSeconds);
    }

    /// <summary>
    /// The peer wins the round. This player's entry for the round gets the punishment, and the peer
    /// is told its hit on id was accepted.
    /// </summary>
    private void HitAnimalFromOtherPlayer(int id)
    {
        if (OnLockPowerUps != null)
        {
            OnLockPowerUps();
        }

        DebugController.Log("HitAnimalFromOtherPlayer");
        PressedInThisRound = true;
        HideAllAnimalsWhichAreNoMatch(Animals);
        StartCoroutine(WaitAnimalChooserIsStarted());
        SendOtherPlayerWon(id);
        HitThisAnimalId = id;
        ReactionTimeEntrys.Add((DateTime.Now - TimeRoundStarted).TotalSeconds + DefaultBoard.ReactionTimePunishment);
    }

    /// <summary>
    /// Averages each side's entries. Example: 1.2 s and 0.8 s give 1.0. A side with no entries ends
    /// at 0.
    /// </summary>
    private void CalcLocalReactionTime()
    {
        localReactionTimePlayerLeft = 0;
        foreach (double entry in localReactionTimeEntrysPlayerLeft)
        {
            localReactionTimePlayerLeft += entry;
        }

        if (localReactionTimeEntrysPlayerLeft.Count > 0)
        {
            localReactionTimePlayerLeft /= localReactionTimeEntrysPlayerLeft.Count;
        }

        localReactionTimePlayerRight = 0;
        foreach (double entry in localReactionTimeEntrysPlayerRight)
        {
            localReactionTimePlayerRight += entry;
        }

        if (localReactionTimeEntrysPlayerRight.Count > 0)
        {
            localReactionTimePlayerRight /= localReactionTimeEntrysPlayerRight.Count;
        }
    }

    private void SendPlayerWon(int id)
    {
        SendPlayerWinLose(id, (int)DefaultBoard.NetworkMessageCode.PlayerWon);
    }

    private void SendOtherPlayerWon(int id)
    {
        SendPlayerWinLose(id, (int)DefaultBoard.NetworkMessageCode.OtherPlayerWon);
    }

    /// <summary>
    /// Builds an 8-byte message: a 4-byte status code, then the 4-byte animal id. Both use
    /// BitConverter's platform byte order.
    /// </summary>
    private void SendPlayerWinLose(int id, int statusCode)
    {
        byte[] messageToSend = BitConverter.GetBytes(statusCode);
        byte[] hitAnimalId = BitConverter.GetBytes(id);
        int currentIndex = messageToSend.Length;
        Array.Resize(ref messageToSend, currentIndex + hitAnimalId.Length);
        Array.Copy(hitAnimalId, 0, messageToSend, currentIndex, hitAnimalId.Length);
        GooglePlayRTM.instance.SendDataToAll(messageToSend, GP_RTM_PackageType.RELIABLE);
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// If no faster local tap stops this first, the peer's hit is taken once the remaining time has
    /// passed.
    /// </summary>
    IEnumerator WaitTillTimeForInputIsPassed(double delay, int id)
    {
        DebugController.Log("WaitTillTimeForInputIsPassed " + delay);
        yield return new WaitForSeconds((float)delay);
        TimeRoundStopped = DateTime.Now;

		//other player is faster
		HitAnimalFromOtherPlayer(id);
    }

    /// <summary>
    /// Only colliders on layer 8 (mask 1 &lt;&lt; 8 = 256) are tested. A hit on a kinematic body is
    /// ignored completely. Any other hit stops the running power-up, even when it is not an animal.
    /// </summary>
    private void HandleTouch(int touchFingerId, Vector3 touchPosition, TouchPhase touchPhase)
    {
        if (touchFingerId < MaxTouch && touchPhase == TouchPhase.Began)
        {
            Camera cam = FindCamera();
            int layerMask = 1 << 8;
            RaycastHit2D hitInfo = Physics2D.Raycast(cam.ScreenToWorldPoint(touchPosition),
                Vector2.zero, Mathf.Infinity, layerMask);
            if (hitInfo.collider != null && hitInfo.rigidbody.isKinematic)
            {
                return;
            }
            if (hitInfo.collider != null && !hitInfo.rigidbody.isKinematic)
            {
				StopPowerUp();
                SortAnimal animal = hitInfo.collider.gameObject.GetComponent<SortAnimal>();
                if (animal != null && !PressedInThisRound)
                {
                    if (CurrentPlayMode == PlayMode.LocalMultiplayer || CurrentPlayMode == PlayMode.AgainstAI)
                    {
                        // Against the AI the human may tap only left-side animals. Pending AI
                        // calls are cancelled so the AI cannot also hit in this round.
                        if (CurrentPlayMode == PlayMode.AgainstAI && animal.gameObject.GetComponent<AnimalPlayerSide>().CurrentSide != AnimalPlayerSide.Side.Left)
                        {
                            if (OnClickOnWrongSide != null)
                            {
                                OnClickOnWrongSide();
                            }
                            return;
                        }

                        CancelInvoke("LetAIHitAnimal");
                        CancelInvoke("AIChooseAnimalSide");
                        CancelInvoke("LetAIUsePowerUp"); 
                        PressedInThisRound = true;
                        HitAnimalWithTouch(animal);
                    }
                    else if (CurrentPlayMode == PlayMode.NetworkMultiplayer)
                    {
                        // Over the network only own-side (Left) animals count. PressedInThisRound
                        // blocks further taps this round.
                        if (animal.gameObject.GetComponent<AnimalPlayerSide>().CurrentSide != AnimalPlayerSide.Side.Left)
                        {
                            if (OnClickOnWrongSide != null)
                            {
                                OnClickOnWrongSide();
                            }
                            return;
                        }

						PressedInThisRound = true;
						// The peer's earlier report is still being waited out, so this tap is
						// faster. The pending wait is stopped and the hit is claimed.
						if (checkWhichPlayerWasFaster)
						{
                            DebugController.Log("HandleTouch checkWhichPlayerWasFaster");
							TimeRoundStopped = DateTime.Now;  
							if (waitTillTimeForInputIsPassedTask != null)
							{
								StopCoroutine(waitTillTimeForInputIsPassedTask);
							}

							HitAnimalFromPlayer(animal.Id);
							return;
						}

                        // HitThisAnimalId stays at the chooser's sentinel until the peer's answer
                        // resolves it through HitAnimalById or SetHitAnimalById.
                        HideAllAnimalsWhichAreNoMatch(Animals);
                        StartCoroutine(WaitAnimalChooserIsStarted());
                        chooseWhereToMove = true;
                        TimeRoundStopped = DateTime.Now;
                        CurrentSortAnimal = animal;

                        ReactionTimeEntrys.Add((TimeRoundStopped - TimeRoundStarted).TotalSeconds);

                        // This message has no code prefix: a 4-byte animal id followed by the
                        // 8-byte tick count since round start.
                        byte[] messageToSend = BitConverter.GetBytes(animal.Id);

						//send yourTotalTicksNeeded
						byte[] hitTicksNeeded = BitConverter.GetBytes((TimeRoundStopped - TimeRoundStarted).Ticks);
						int indexToCopyTo = messageToSend.Length;
						Array.Resize(ref messageToSend, indexToCopyTo + hitTicksNeeded.Length);
						Array.Copy(hitTicksNeeded, 0, messageToSend, indexToCopyTo, hitTicksNeeded.Length);

                        GooglePlayRTM.instance.SendDataToAll(messageToSend, GP_RTM_PackageType.RELIABLE);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scores a local or AI hit straight away. For a match, the tapping side gains a totem and its
    /// raw time, while the other side gets the same time plus the punishment. For example, Left at
    /// 1.4 s records Left 1.4 and Right 1.4 + punishment. A miss only punishes the tapping side.
    /// </summary>
    private void HitAnimalWithTouch(SortAnimal animal)
    {
        if (OnLockPowerUps != null)
        {
            OnLockPowerUps();
        }
        HideAllAnimalsWhichAreNoMatch(Animals);
        StartCoroutine(WaitAnimalChooserIsStarted());
        // Assigned after the coroutine start because the coroutine first resets it to the
        // sentinel.
        HitThisAnimalId = animal.Id;

        TimeRoundStopped = DateTime.Now;

        if (animal.IsMatch)
        {
            if (animal.gameObject.GetComponent<AnimalPlayerSide>().CurrentSide == AnimalPlayerSide.Side.Left)
            {
                localTotemCountPlayerLeft++;
                localReactionTimeEntrysPlayerLeft.Add((TimeRoundStopped - TimeRoundStarted).TotalSeconds);
                localReactionTimeEntrysPlayerRight.Add((TimeRoundStopped - TimeRoundStarted).TotalSeconds + DefaultBoard.ReactionTimePunishment);
            }
            else
            {
                localTotemCountPlayerRight++;
                localReactionTimeEntrysPlayerRight.Add((TimeRoundStopped - TimeRoundStarted).TotalSeconds);
                localReactionTimeEntrysPlayerLeft.Add((TimeRoundStopped - TimeRoundStarted).TotalSeconds + DefaultBoard.ReactionTimePunishment);
            }
        }
        else
        {
            animal.PlayCouldBeSmashed();
            if (animal.gameObject.GetComponent<AnimalPlayerSide>().CurrentSide == AnimalPlayerSide.Side.Left)
            {
                localReactionTimeEntrysPlayerLeft.Add((TimeRoundStopped - TimeRoundStarted).TotalSeconds + DefaultBoard.ReactionTimePunishment);
            }
            else
            {
                localReactionTimeEntrysPlayerRight.Add((TimeRoundStopped - TimeRoundStarted).TotalSeconds + DefaultBoard.ReactionTimePunishment);
            }
        }
    }

    /// <summary>
    /// Opens the placement choice after the hit effects. On a miss, the match on the opposite side
    /// becomes CurrentSortAnimal. If no such match is found, the previous CurrentSortAnimal is
    /// kept.
    /// </summary>
    private void HitAnimal(SortAnimal animal)
    {
        if (OnLockPowerUps != null)
        {
            OnLockPowerUps();
        }

        CancelInvoke("LetAIHitAnimal");
        CancelInvoke("AIChooseAnimalSide");
        CancelInvoke("LetAIUsePowerUp"); 

        chooseWhereToMove = true;
        LeftSide.SetActive(false);
        RightSide.SetActive(false);
        if (!animal.IsMatch)
        {
            AnimalPlayerSide.Side correctSide = animal.GetComponent<AnimalPlayerSide>().CurrentSide == AnimalPlayerSide.Side.Left
                ? AnimalPlayerSide.Side.Right
                : AnimalPlayerSide.Side.Left;
            for (int i = 0; i < Animals.Count; i++)
            {
                if (Animals[i].IsMatch && Animals[i].gameObject.GetComponent<AnimalPlayerSide>().CurrentSide == correctSide)
                {
                    CurrentSortAnimal = Animals[i];
                    break;
                }
            }
            CurrentSortAnimal.WasCorrectHit = true;
            SetSideButtons(ref SideButtons, true);
            // Only a Left owner sets IsChooseWhereTotemGoes. The right chooser buttons stay
            // visible only in local multiplayer.
            if (correctSide == AnimalPlayerSide.Side.Left)
            {
                LeftSide.SetActive(true);
                boardRight.SetActive(false);
                IsChooseWhereTotemGoes = true;
            }
            else
            {
                RightSide.SetActive(true);
                boardLeft.SetActive(false);
                rightChooserButtons.SetActive(true);
                if (CurrentPlayMode != PlayMode.LocalMultiplayer)
                {
                    rightChooserButtons.SetActive(false);
                }
                IsChooseWhereTotemGoes = false;
            }
            HideOtherAnimals(Animals, correctSide);
            // On a miss the countdown always runs.
            StartCounter(correctSide);
        }
        else
        {
            CurrentSortAnimal = animal;
            animal.WasCorrectHit = true;
            // Only the easy AI game is the tutorial; medium and hard count down from the first choice.
            bool showCounter = DialogTutorialMask.Instance.HasExplainedWeight() || AILevel != 1;
            SetSideButtons(ref SideButtons, true);
            AnimalPlayerSide animalPlayerSide = animal.GetComponent<AnimalPlayerSide>();
            if (animalPlayerSide.CurrentSide == AnimalPlayerSide.Side.Left)
            {
                LeftSide.SetActive(true);
                boardRight.SetActive(false);
                IsChooseWhereTotemGoes = true;
                if (GameState.Instance.CurrentScreen == GameState.GameScreen.SinglePlayerGame && AILevel == 1)
                {
                    if (OnChooseWhereAnimalGoesTo != null)
                    {
                        OnChooseWhereAnimalGoesTo();
                    }
                }

            }
            else
            {
                RightSide.SetActive(true);
                boardLeft.SetActive(false);
                rightChooserButtons.SetActive(true);
                if (CurrentPlayMode != PlayMode.LocalMultiplayer)
                {
                    rightChooserButtons.SetActive(false);
                }
                IsChooseWhereTotemGoes = false;
            }
            HideOtherAnimals(Animals, animalPlayerSide.CurrentSide);
            if (showCounter)
            {
                StartCounter(animalPlayerSide.CurrentSide);
            }
        }

        // When the right side owns the choice against the AI, the AI decides after 2 s. The
        // countdown still runs as a fallback.
        if (CurrentPlayMode == PlayMode.AgainstAI && !IsChooseWhereTotemGoes)
        {
            Invoke("AIChooseAnimalSide", 2f);
        }

        OnAboutToPlaceTotemAnimal(CurrentSortAnimal, false);
    }
    
    /// <summary>
    /// The touch list takes priority. The mouse is read only when there are no touches.
    /// </summary>
    void Update()
    {
        if (chooseWhereToMove)
        {
            return;
        }

        if (Input.touchCount > 0)
        {
            foreach (var touch in Input.touches)
            {
                HandleTouch(touch.fingerId, touch.position, touch.phase);
            }
        }
        else if (Input.GetMouseButtonDown(0))
        {
            // Emulate one finger touch through mouse
            HandleTouch(0, Input.mousePosition, TouchPhase.Began);
        }
    }

    private void HideBoard()
    {
        boardLeft.SetActive(false);
        boardRight.SetActive(false);
        boardDivider.SetActive(false);
    }

    /// <summary>
    /// Without animation the animals appear at once. With animation, the backgrounds start at y =
    /// 20 and fall to 0. StopTweensAndInitAnimals then runs through iTween's oncomplete, roughly
    /// 0.9 s in.
    /// </summary>
    private void ShowBoard(bool withAnimation = false)
    {
        boardLeft.SetActive(true);
        boardRight.SetActive(true);
        boardDivider.SetActive(true);

        if (!withAnimation)
        {
            InitAnimalsAndStartGame();
            return;
        }

        GameObject boardLandingFx = Instantiate(FxController.Instance.BoardLandingFx, new Vector3(0, -3.58f, 0),
            FxController.Instance.BoardLandingFx.transform.rotation);
        Vector3 pos = backgrounds.transform.position;
        backgrounds.transform.position = new Vector3(pos.x, 20f, 0);
        iTween.MoveTo(backgrounds, iTween.Hash("delay", boardInitAnimation*2, "y", 0f, "easetype", iTween.EaseType.easeOutQuint, "time", boardInitAnimation, "oncomplete", "StopTweensAndInitAnimals", "oncompletetarget", gameObject));
        StartCoroutine(PlayBoardLandAnimation(boardLandingFx));
    }

    /// <summary>
    /// Waits 0.87 s to line up with the drop ending at 0.9 s. The fx are enabled, and one frame
    /// later the first camera gets a punch.
    /// </summary>
    IEnumerator PlayBoardLandAnimation(GameObject boardLandingFx)
    {
        yield return new WaitForSeconds((boardInitAnimation * 3) - 0.03f);
        SoundController.Instance.PlayBoardStartSound();
        boardLandingFx.SetActive(true);
        yield return new WaitForEndOfFrame();
        iTween.PunchPosition(Camera.allCameras[0].gameObject, iTween.Hash("amount", new Vector3(0.6f, 0.6f, 0f), "time", 0.3f));
    }

    /// <summary>
    /// Snaps the backgrounds exactly to y = 0 after the tween and adds a short shake. The animals
    /// come 1 s later.
    /// </summary>
    private void StopTweensAndInitAnimals()
    {
        iTween.Stop(backgrounds);
        iTween.ShakeRotation(backgrounds, new Vector3(3f, 1f, 1f), 0.5f);
        Vector3 pos = backgrounds.transform.position;
        backgrounds.transform.position = new Vector3(pos.x, 0, 0);
        Invoke("InitAnimalsAndStartGame", 1f);
    }

    /// <summary>
    /// Only one countdown runs at a time. Any earlier one is stopped, then a new 5-second one
    /// starts.
    /// </summary>
    void StartCounter(AnimalPlayerSide.Side otherSide)
    {
        if (StartCounterTaskEnumerator != null)
        {
            StopCoroutine(StartCounterTaskEnumerator);
        }
        StartCounterTaskEnumerator = StartCounterTask(5, otherSide);
        StartCoroutine(StartCounterTaskEnumerator);
    }

    /// <summary>
    /// Shows 5, 4, … 0 on the side's label, once per second. At 0 it places the animal on that
    /// side's totem through the Action method, which also broadcasts in network play. A locked
    /// input makes that a no-op.
    /// </summary>
    IEnumerator StartCounterTask(int time, AnimalPlayerSide.Side otherSide)
    {
        Text label = LeftCounter;
        if (otherSide == AnimalPlayerSide.Side.Right)
        {
            label = RightCounter;
        }
        label.text = time.ToString();
        while (time > 0)
        {
            yield return new WaitForSeconds(1f);
            time--;
            label.text = time.ToString();
        }

        // In network play only the device whose left side owns the choice acts when the count
        // ends.
        if (CurrentPlayMode == PlayMode.NetworkMultiplayer && !IsChooseWhereTotemGoes)
        {
            yield break;
        }

        if (otherSide == AnimalPlayerSide.Side.Left)
        {
            ActionAddToLeftTotem();
        }
        else
        {
            ActionAddToRightTotem();
        }

        yield break;
    }

    public void InitNewBoard()
    {
        InitNewBoard(false);
    }

    /// <summary>
    /// Handles both peers-disconnected and peer-left. The game is cancelled as if by the other
    /// player, so no CancelMatch is sent.
    /// </summary>
    public void HandleActionPeersDisconnected(string[] participantIds)
    {
        SideWhoDidWon = AnimalPlayerSide.Side.Middle; // dirty hack to not apply the resulttotemcount
        FinishGame(true, true);
    }

    /// <summary>
    /// Round flags are reset before the board is shown, because ShowBoard without animation starts
    /// the next round at once.
    /// </summary>
    protected override void InitNewBoard(bool withAnimation)
    {
        chooseWhereToMove = false;
        IsChooseWhereTotemGoes = false;

        checkWhichPlayerWasFaster = false;

        ShowBoard(withAnimation);
    }

    /// <summary>
    /// Filled only for the tutorial game and consumed from the front, one weight per round.
    /// </summary>
    List<int> initialAnimalWeightOrder;

    /// <summary>
    /// Replaces the previous round's animals with a fresh board. It needs at least 2n − 1 resource
    /// animals, n being the count per side. The trimming leaves exactly 2n − 1, and the duplicate
    /// makes 2n, one per slot.
    /// </summary>
    private void InitAnimalsAndStartGame()
    {
        CurrentRoundCnt++;

        LeftSide.SetActive(false);
        RightSide.SetActive(false);

        for (int i = 0; i < Animals.Count; i++)
        {
            Animals[i].gameObject.SetActive(false);
        }
        
        Animals.Clear();

        int initialNumberOfAnimals = 8;
        if (GameState.Instance.CurrentScreen == GameState.GameScreen.SinglePlayerGame && AILevel == 1)
        {
            initialNumberOfAnimals = 5;
        }

        int weightToBePlaced = 0;
        bool isInTutorialGame = (GameState.Instance.CurrentScreen == GameState.GameScreen.SinglePlayerGame && AILevel == 1);
        bool success = false;
        // The tutorial takes its next scripted weight. Once the list is empty, success stays false
        // and the board is random.
        if (isInTutorialGame && initialAnimalWeightOrder.Count > 0)
        {
            weightToBePlaced = initialAnimalWeightOrder[0];
            initialAnimalWeightOrder.RemoveAt(0);
            success = true;
            DebugController.Log("#### weightToBePlaced: " + weightToBePlaced);
        }

        List<GameObject> availableAnimals = new List<GameObject>();
        availableAnimals.AddRange(AnimalsManager.ResourcesAnimals);
        availableAnimals.Shuffle();

        // Example with 20 resources and n = 8: elements are removed from the front until 15
        // remain.
        while (availableAnimals.Count >= initialNumberOfAnimals * 2)
        {
            availableAnimals.RemoveAt(0);
        }

        int randomWeight = 0;

        List<int> foundWeights = new List<int>();

        // Finds the first index where the sorted weight differs from that index. Example: weights
        // 0, 1, 2, 4 give 3. With no such index it stays 0. That weight replaces any non-pair
        // animal that would repeat the tutorial weight.
        if (isInTutorialGame)
        {
            foreach (var availableAnimal in availableAnimals)
            {
                foundWeights.Add(availableAnimal.GetComponent<AnimalWeight>().Weight);
            }
            foundWeights.Sort();
            for (int i = 0; i < foundWeights.Count; i++)
            {
                if (i != foundWeights[i])
                {
                    randomWeight = i;
                    break;
                }
            }
        }

        // The only pair on the board is index 0 (first side) and the last index (copy on the other
        // side). Both are flagged IsMatch further down. Added after the gap search, which a doubled
        // weight would shift onto a weight already on the board.
        availableAnimals.Add(availableAnimals[0]); // one random duplicate

        // A 3 × 4 grid per half gives 12 shuffled slots, so n must not exceed 12. x runs over
        // -4..-2 and 1..3; y is -2.5, -0.75, 1 and 2.75.
        var rightPositions = new List<Vector2>();
        var leftPositions = new List<Vector2>();
        for (int x = 0; x < 3; x++)
        {
            for (int y = 0; y < 4; y++)
            {
                rightPositions.Add(new Vector2(-4 + x, -2.5f + (y * 1.75f)));
                leftPositions.Add(new Vector2(1 + x, -2.5f + (y * 1.75f)));
            }
        }

        rightPositions.Shuffle();
        leftPositions.Shuffle();

        for (int i = 0; i < initialNumberOfAnimals; i++)
        {
            int currentWeight = availableAnimals[i].GetComponent<AnimalWeight>().Weight;
            if (isInTutorialGame)
            {
                if (i == 0 && success)
                {
                    currentWeight = weightToBePlaced;
                }
                else if (currentWeight == weightToBePlaced)
                {
                    currentWeight = randomWeight;
                }
            }

            GameObject animalGameObject = AnimalsManager.Instance.GetAnimalByWeight(currentWeight);
            animalGameObject.SetActive(true);
            AnimalPlayerSide animalPlayerSideManager = animalGameObject.GetComponent<AnimalPlayerSide>();
            if (CurrentPlayerId == PlayerId.One)
            {
                animalGameObject.transform.position = rightPositions[i];
                animalPlayerSideManager.CurrentSide = AnimalPlayerSide.Side.Left;
            }
            else
            {
                animalGameObject.transform.position = leftPositions[i];
                animalPlayerSideManager.CurrentSide = AnimalPlayerSide.Side.Right;
            }

            SortAnimal animal = animalGameObject.GetComponent<SortAnimal>();
            // Index 0 and the last index are the only animals flagged as a match. Ids equal the
            // indices 0..2n−1, unique within the round.
            if (i == 0)
            {
                animal.IsMatch = true;
            }
            animal.Id = i;
            animal.IsAlive = true;
            animal.IsInTotem = false;
            animal.Show();
            Animals.Add(animal);
        }

        for (int i = initialNumberOfAnimals; i < initialNumberOfAnimals * 2; i++)
        {
            int currentWeight = availableAnimals[i].GetComponent<AnimalWeight>().Weight;
            if (isInTutorialGame)
            {
                if (i == availableAnimals.Count - 1 && success)
                {
                    currentWeight = weightToBePlaced;
                }
                else if (currentWeight == weightToBePlaced)
                {
                    currentWeight = randomWeight;
                }
            }

            GameObject animalGameObject;
            // Only the last index takes a copy, since its weight equals index 0's and both must
            // exist at once.
            if (i == availableAnimals.Count - 1)
            {
                animalGameObject = AnimalsManager.Instance.GetAnimalCopyByWeight(currentWeight);
            }
            else
            {
                animalGameObject = AnimalsManager.Instance.GetAnimalByWeight(currentWeight);
            }
            animalGameObject.SetActive(true);
            AnimalPlayerSide animalPlayerSideManager = animalGameObject.GetComponent<AnimalPlayerSide>();
            if (CurrentPlayerId == PlayerId.One)
            {
				animalGameObject.transform.position = leftPositions[i - initialNumberOfAnimals];
                animalPlayerSideManager.CurrentSide = AnimalPlayerSide.Side.Right;
            }
            else
            {
                animalGameObject.transform.position = rightPositions[i - initialNumberOfAnimals];
                animalPlayerSideManager.CurrentSide = AnimalPlayerSide.Side.Left;
            }

            SortAnimal animal = animalGameObject.GetComponent<SortAnimal>();
            if (i == availableAnimals.Count - 1)
            {
                animal.IsMatch = true;
            }
            animal.Id = i;
            animal.IsAlive = true;
            animal.IsInTotem = false;
            animal.Show();
            Animals.Add(animal);
        }

        // TimeRoundStopped is set a day before the start, so any difference read before a real hit
        // is negative.
        PressedInThisRound = false;
        TimeRoundStarted = DateTime.Now;
        TimeRoundStopped = DateTime.Now.Subtract(TimeSpan.FromDays(1));

        if (ActivePowerUps.Count > 0)
        {
            StartPowerUps();
        }

        CancelInvoke("LetAIHitAnimal");
        CancelInvoke("LetAIUsePowerUp");
        if(CurrentPlayMode == PlayMode.AgainstAI)
        {
            // Random.Range with int arguments excludes the maximum. Level 1 (and any unlisted
            // level) waits 6–9 s, level 2 waits 5–6, level 3 waits 3–5, level 4 waits 3–4, level 5
            // always 3 and level 6 always 2.
            float timeUntilAiHits = UnityEngine.Random.Range(6, 10);
            switch(AILevel)
            {
                case 1:
                    timeUntilAiHits = UnityEngine.Random.Range(6, 10);
                    break;
                case 2:
                    timeUntilAiHits = UnityEngine.Random.Range(5, 7);
                    break;
                case 3:
                    timeUntilAiHits = UnityEngine.Random.Range(3, 6);
                    break;
                case 4:
                    timeUntilAiHits = UnityEngine.Random.Range(3, 5);
                    break;
                case 5:
                    timeUntilAiHits = UnityEngine.Random.Range(3, 4);
                    break;
                case 6:
                    timeUntilAiHits = UnityEngine.Random.Range(2, 3);
                    break;
            }

            Invoke("LetAIHitAnimal", timeUntilAiHits);
            if (aiPowerUp != null)
            {
                // The AI tries its power-up 1 s before its hit.
                Invoke("LetAIUsePowerUp", timeUntilAiHits - 1f);
			}
			// Tells the tutorial mask which animal the AI will hit and when.
			foreach (SortAnimal animal in Animals)
			{
				if (animal.IsMatch && animal.gameObject.GetComponent<AnimalPlayerSide>().CurrentSide == AnimalPlayerSide.Side.Right)
				{
					if (OnMaskHitsAnimalInThisAmountOfSeconds != null)
					{
						OnMaskHitsAnimalInThisAmountOfSeconds(animal, timeUntilAiHits);
					}
					break;
				}
			}
        }

		// A package buffered under this round's number is applied only now that the board exists,
		// then removed.
		if (GooglePlayMultiplayerManager.Instance.PackageBuffer.ContainsKey(CurrentRoundCnt))
		{
			GooglePlayMultiplayerManager.Instance.ApplyPackageBuffer(GooglePlayMultiplayerManager.Instance.PackageBuffer[CurrentRoundCnt]);
			GooglePlayMultiplayerManager.Instance.PackageBuffer.Remove(CurrentRoundCnt);
		}
    }

    /// <summary>
    /// Stops every pending AI call and coroutine before reporting. Deactivating the object then
    /// runs OnDisable, which unsubscribes all handlers.
    /// </summary>
    protected override void ExitGame(MultiplayerResultPackage resultPackage = null)
    {
        CancelInvoke("LetAIHitAnimal");
        CancelInvoke("AIChooseAnimalSide");
        CancelInvoke("LetAIUsePowerUp"); 
        StopAllCoroutines();
        RemovePowerUps();

        for (int i = 0; i < Animals.Count; i++)
        {
            Animals[i].gameObject.SetActive(false);
        }

        Animals.Clear();
        OnGameFinished(SideWhoDidWon, resultPackage);
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // New lists each game, so nothing from an earlier match carries over.
        Animals = new List<SortAnimal>();
        rightSlots = new List<GameObject>();
        leftSlots = new List<GameObject>();

        TotemCount = 0;
        ReactionTime = 5;
        SideWhoDidWon = AnimalPlayerSide.Side.None;
        ReactionTimeEntrys.Clear();
        ResetLocalMultiplayerValues();
        CurrentRoundCnt = -1;

        if (CurrentPlayMode == PlayMode.LocalMultiplayer || CurrentPlayMode == PlayMode.AgainstAI)
        {
            Seed = UnityEngine.Random.Range(1, 20000);
        }
        else if (CurrentPlayMode == PlayMode.NetworkMultiplayer)
        {
            // Both devices pick the larger of the two hashes, so they arrive at the same seed.
            Seed = 1;

			if (GameState.Instance.Player.RandomHash > GameState.Instance.OtherPlayer.RandomHash)
			{
				Seed = GameState.Instance.Player.RandomHash;
			}
			else
			{
				Seed = GameState.Instance.OtherPlayer.RandomHash;
			}
        }

        if (GameState.Instance.CurrentScreen == GameState.GameScreen.SinglePlayerGame && AILevel == 1)
        {
            FillPreDefinedListForTutorialGame();
        }

        InitNewAnimals();
        InitNewBoard(true);

        // Every subscription here is paired with a removal in OnDisable, so repeated activations
        // do not stack handlers.
        TotemPower.OnUsePowerUp += UsePowerUp;
        TotemSlots.OnTotemFinishedAction += HandleOnTotemFinishedAction;
        BackButtonController.OnBackButtonPressed += HandleOnBackButtonPressed;
        GooglePlayRTM.ActionPeersDisconnected += HandleActionPeersDisconnected; 
        GooglePlayRTM.ActionPeerLeft += HandleActionPeersDisconnected; 
        MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomChanged += HandleOnMultiplayerWaitingRoomChanged;
        DialogTutorialMask.OnExplainWeightDecision += HandleOnExplainWeightDecision;
        TotemSlots.OnTotemPlacedAnimationFinished += HandleOnTotemPlacedAnimationFinished;
        TotemPower.OnPowerUpAvailable += HandleOnPowerUpAvailable;
    }

    void OnDisable()
    {
        TotemPower.OnUsePowerUp -= UsePowerUp;
        TotemSlots.OnTotemFinishedAction -= HandleOnTotemFinishedAction;
        BackButtonController.OnBackButtonPressed -= HandleOnBackButtonPressed;
        GooglePlayRTM.ActionPeersDisconnected -= HandleActionPeersDisconnected;
        GooglePlayRTM.ActionPeerLeft -= HandleActionPeersDisconnected;
        MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomChanged -= HandleOnMultiplayerWaitingRoomChanged;
        DialogTutorialMask.OnExplainWeightDecision -= HandleOnExplainWeightDecision;
        TotemSlots.OnTotemPlacedAnimationFinished -= HandleOnTotemPlacedAnimationFinished;
        TotemPower.OnPowerUpAvailable -= HandleOnPowerUpAvailable;
    }

    /// <summary>
    /// Only the Right side's power-up is kept, for LetAIUsePowerUp.
    /// </summary>
    void HandleOnPowerUpAvailable(PowerUp powerUp)
    {
        if (powerUp.PlayerSide == AnimalPlayerSide.Side.Right)
        {
            aiPowerUp = powerUp;
        }
    }

    void HandleOnTotemPlacedAnimationFinished(List<GameObject> slots, AnimalPlayerSide.Side side)
    {
        if (side == AnimalPlayerSide.Side.Left)
        {
            leftSlots = slots;
        }

        if (side == AnimalPlayerSide.Side.Right)
        {
            rightSlots = slots;
        }
    }

    /// <summary>
    /// 28 scripted weights for the tutorial, taken one per round in this order.
    /// </summary>
    void FillPreDefinedListForTutorialGame()
    {
        initialAnimalWeightOrder = new List<int>();
        initialAnimalWeightOrder.Add(16);
        initialAnimalWeightOrder.Add(15);
        initialAnimalWeightOrder.Add(14);
        initialAnimalWeightOrder.Add(17);
        initialAnimalWeightOrder.Add(13);
        initialAnimalWeightOrder.Add(13);
        initialAnimalWeightOrder.Add(12);
        initialAnimalWeightOrder.Add(11);
        initialAnimalWeightOrder.Add(10);
        initialAnimalWeightOrder.Add(12);
        initialAnimalWeightOrder.Add(10);
        initialAnimalWeightOrder.Add(9);
        initialAnimalWeightOrder.Add(9);
        initialAnimalWeightOrder.Add(9);
        initialAnimalWeightOrder.Add(8);
        initialAnimalWeightOrder.Add(7);
        initialAnimalWeightOrder.Add(6);
        initialAnimalWeightOrder.Add(6);
        initialAnimalWeightOrder.Add(5);
        initialAnimalWeightOrder.Add(4);
        initialAnimalWeightOrder.Add(4);
        initialAnimalWeightOrder.Add(3);
        initialAnimalWeightOrder.Add(2);
        initialAnimalWeightOrder.Add(2);
        initialAnimalWeightOrder.Add(4);
        initialAnimalWeightOrder.Add(2);
        initialAnimalWeightOrder.Add(1);
        initialAnimalWeightOrder.Add(1);
    }

    /// <summary>
    /// Closing the waiting room is treated like pressing back.
    /// </summary>
    void HandleOnMultiplayerWaitingRoomChanged(bool isOpen)
    {
        if (!isOpen)
        {
            HandleOnBackButtonPressed();
        }
    }

    void ResetLocalMultiplayerValues()
    {
        localReactionTimeEntrysPlayerLeft.Clear();
        localReactionTimeEntrysPlayerRight.Clear();
        localTotemCountPlayerLeft = 0;
        localTotemCountPlayerRight = 0;
    }

    /// <summary>
    /// The side reported by the finished totem is stored before FinishGame reads it.
    /// </summary>
    void HandleOnTotemFinishedAction(AnimalPlayerSide.Side side, int totemCount, List<int> totemInformation)
    {
        SideWhoDidWon = side;
        FinishGame();
    }

    /// <summary>
    /// Stopping cancels the repeating Invoke and restores the rest scales. The right button is
    /// mirrored with x = -1.
    /// </summary>
    void HandleOnExplainWeightDecision(bool startButtonAnimation)
    {
        if (startButtonAnimation)
        {
            PlayButtonAnimation();
        }
        else
        {
            CancelInvoke("PlayButtonAnimation");
            iTween.Stop(leftWeightLeftButton);
            leftWeightLeftButton.transform.localScale = Vector3.one;
            iTween.Stop(leftWeightRightButton);
            leftWeightRightButton.transform.localScale = new Vector3(-1f, 1f, 1f);
            iTween.Stop(leftWeightTrashButton);
            leftWeightTrashButton.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Re-invokes itself after each 1-second punch, so it loops until
    /// HandleOnExplainWeightDecision(false) cancels it.
    /// </summary>
    void PlayButtonAnimation()
    {
        float animationTime = 1f;
        iTween.PunchScale(leftWeightLeftButton, iTween.Hash("amount", new Vector3(-1f, 1f, 0), "time", animationTime));
        iTween.PunchScale(leftWeightRightButton, iTween.Hash("amount", new Vector3(1f, 1f, 0), "time", animationTime));
        iTween.PunchScale(leftWeightTrashButton, iTween.Hash("amount", new Vector3(1f, -1f, 0), "time", animationTime));
        Invoke("PlayButtonAnimation", animationTime);
    }

    /// <summary>
    /// Waits with a 99999 sentinel until some path sets the real hit id. It then plays the effects
    /// for that animal and keeps at least 1 s between start and trashing. Example: resolved after
    /// 0.3 s, it waits 0.7 s more. After a further 0.5 s it opens the choice through HitAnimalById.
    /// </summary>
    IEnumerator WaitAnimalChooserIsStarted()
    {
        HitThisAnimalId = 99999;
        DateTime timeStarted = DateTime.Now;

        while (HitThisAnimalId == 99999)
        {
            yield return new WaitForEndOfFrame();
        }

        AnimalPlayerSide.Side animalMissSide = AnimalPlayerSide.Side.Left;

        bool playBackgroundEffects = true;

        foreach (var anAnimal in Animals)
        {
            if (anAnimal.Id == HitThisAnimalId)
            {
                if (anAnimal.IsMatch)
                {
                    anAnimal.PlayCorrectHitFx();
                    anAnimal.PlayWontBeSmashed();
                    // The flag limits the background effects to one per call.
                    if (playBackgroundEffects)
                    {
                        playBackgroundEffects = false;
                        if (anAnimal.gameObject.GetComponent<AnimalPlayerSide>().CurrentSide == AnimalPlayerSide.Side.Left)
                        {
                            animalMissSide = AnimalPlayerSide.Side.Right;
                        }
                        else
                        {
                            animalMissSide = AnimalPlayerSide.Side.Left;
                        }
                        OnMatchEffect(anAnimal.gameObject.GetComponent<AnimalPlayerSide>().CurrentSide, true, false, anAnimal);
                        BackgroundMatchGlowFx = Instantiate(BackgroundMatchGlowFxResource);
                        if (anAnimal.gameObject.GetComponent<AnimalPlayerSide>().CurrentSide == AnimalPlayerSide.Side.Left)
                        {
                            BackgroundMatchGlowFx.transform.position = new Vector3(-2.9f, 0, 0);
                        }
                    }
                }
                else if (playBackgroundEffects)
                {
                    playBackgroundEffects = false;
                    BackgroundMissGlowFx = Instantiate(BackgroundMissGlowFxResource);
                    if (anAnimal.gameObject.GetComponent<AnimalPlayerSide>().CurrentSide == AnimalPlayerSide.Side.Left)
                    {
                        OnMatchEffect(AnimalPlayerSide.Side.Left, true, true, anAnimal);
                        BackgroundMissGlowFx.transform.position = new Vector3(-2.9f, 0, 0);
                        animalMissSide = AnimalPlayerSide.Side.Left;
                    }
                    else
                    {
                        OnMatchEffect(AnimalPlayerSide.Side.Right, true, true, anAnimal);
                        animalMissSide = AnimalPlayerSide.Side.Right;
                    }
                }
            }
        }

        if ((DateTime.Now - timeStarted).TotalSeconds < 1)
        {
            yield return new WaitForSeconds(1f - (float)((DateTime.Now - timeStarted).TotalSeconds));
        }

        PutOtherMatchedAnimalToTrash(Animals, HitThisAnimalId, animalMissSide);

        yield return new WaitForSeconds(0.5f);

        HitAnimalById(HitThisAnimalId);
    }

    /// <summary>
    /// Counts active slots on each tower. ChangeTower is used only when the AI's tower is shorter;
    /// Freeze only when the AI has more than one slot filled; Transform at once. Other types are
    /// dropped unused. An unmet condition keeps the power-up for a later round.
    /// </summary>
    void LetAIUsePowerUp()
    {
        if (aiPowerUp == null)
        {
            return;
        }

        int rightSlotsFull = 0;
        foreach (var rightSlot in rightSlots)
        {
            if (rightSlot != null && rightSlot.activeInHierarchy)
            {
                rightSlotsFull++;
            }
        }

        int leftSlotsFull = 0;
        foreach (var leftSlot in leftSlots)
        {
            if (leftSlot != null && leftSlot.activeInHierarchy)
            {
                leftSlotsFull++;
            }
        }

        switch (aiPowerUp.PowerType)
        {
            case PowerUp.PowerUpType.ChangeTower:
                if (rightSlotsFull < leftSlotsFull)
                {
                    TotemPower.Instance.ActionUsePowerUpRight();
                    aiPowerUp = null;
                }

                break;
            case PowerUp.PowerUpType.Freeze:
                if (rightSlotsFull > 1)
                {
                    TotemPower.Instance.ActionUsePowerUpRight();
                    aiPowerUp = null;
                }

                break;
            case PowerUp.PowerUpType.Transform:
                TotemPower.Instance.ActionUsePowerUpRight();
                aiPowerUp = null;
                break;
            default:
                aiPowerUp = null;
                break;
        }
    }

    /// <summary>
    /// The AI always hits its own (Right) matching animal, which scores through the same path as a
    /// local tap.
    /// </summary>
    void LetAIHitAnimal()
    {
		foreach (SortAnimal animal in Animals)
		{
			if (animal.IsMatch && animal.gameObject.GetComponent<AnimalPlayerSide>().CurrentSide == AnimalPlayerSide.Side.Right)
			{
				PressedInThisRound = true;
				HitAnimalWithTouch(animal);
			}
		}
    }

    /// <summary>
    /// Rules are checked in order. Example: weight 3 with 2 right slots goes to trash. Weight 15
    /// with 4 left slots is pushed onto the player's tower. A heavy animal with more than 4 right
    /// slots is trashed. Anything else goes on the AI's tower. The DoAction methods used here skip
    /// the ownership check.
    /// </summary>
    void AIChooseAnimalSide()
    {
		SortAnimal currentAnimal = CurrentSortAnimal;

		int rightSlotsFull = 0;
		foreach (var rightSlot in rightSlots)
		{
			if (rightSlot != null && rightSlot.activeInHierarchy)
			{
				rightSlotsFull++;
			}
		}

		int leftSlotsFull = 0;
		foreach (var leftSlot in leftSlots)
		{
			if (leftSlot != null && leftSlot.activeInHierarchy)
			{
				leftSlotsFull++;
			}
		}

		//ai helper decission taking
        if (rightSlotsFull < 3 && currentAnimal.GetComponent<AnimalWeight>().Weight < 5)
        {
            DoActionAddToTrash(AnimalPlayerSide.Side.Right, true);
            return;
        }

        if (leftSlotsFull > 3 && currentAnimal.GetComponent<AnimalWeight>().Weight > 13)
        {
            DoActionAddToLeftTotem();
            return;
        }

        if (rightSlotsFull > 4 && currentAnimal.GetComponent<AnimalWeight>().Weight > 13)
        {
            DoActionAddToTrash(AnimalPlayerSide.Side.Right, true);
            return;
        }

		DoActionAddToRightTotem();
    }

    /// <summary>
    /// Signatures for the static events above. All but the mask event take no arguments.
    /// </summary>
    public delegate void PowerUpSwitchTotemAction();

    public delegate void ChooseWhereAnimalGoesToAction();

    public delegate void HitWeightDecisionButtonAction();

	public delegate void MaskHitsAnimalInThisAmountOfSecondsAction(SortAnimal animalToPlace, float seconds);

    public delegate void PowerUpBarChangedAction();
    
    public delegate void LockPowerUpButtons();

    public delegate void UnLockPowerUpButtons();

    public delegate void ClickOnWrongSideAction();
}
