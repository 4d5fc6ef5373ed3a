/*
 * Base class for the game boards, holding state and helpers that concrete boards share. Static
 * events announce totem placement, freezes, resets, match effects, game end and power-up
 * unlocking, and the protected methods that raise them check for a subscriber first. Board setup,
 * finishing, exiting and power-up use are virtual hooks with empty bodies here. Power-ups in play
 * are tracked in ActivePowerUps and PowerUpTasks; StopPowerUp undoes them and RemovePowerUps then
 * empties both. DoActionAddToTrash animates the current animal away and schedules the next board,
 * and the HideAll and HideOther helpers hide power-up copies before handling the given animals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class DefaultBoard : MonoBehaviour
{
    public delegate void AboutToPlaceTotemAnimalAction(SortAnimal animalToPlace, bool isTutorial);

    public delegate void GameFinishedAction(AnimalPlayerSide.Side sideWhoWon, MultiplayerResultPackage resultPackage);

    public delegate void MatchEffectAction(AnimalPlayerSide.Side side, bool active, bool miss, SortAnimal animal);

    public delegate void MatchingAnimalSelectedAction(SortAnimal animal);

    public delegate void PlaceTotemAnimalAction(AnimalPlayerSide.Side side, SortAnimal animalToPlace, bool freeze = false);

    public delegate void PowerUpFreezeTotemAction(PowerUp powerUp);

    public delegate void RemovePowerUpFreezeAction(PowerUp powerUp);

    public delegate void ResetTotemsAction();

    public delegate void TutorialFinishedAction();

    public delegate void UnLockPowerUpButtons();

    public static event AboutToPlaceTotemAnimalAction AboutToPlaceTotemAnimal;

    public static event PlaceTotemAnimalAction PlaceTotemAnimal;

    public static event PowerUpFreezeTotemAction FreezeTotems;

    public static event RemovePowerUpFreezeAction DeFreezeTotems;

    public static event ResetTotemsAction ResetTotems;

    public static event GameFinishedAction GameFinished;

    public static event TutorialFinishedAction TutorialFinished;

    public static event MatchEffectAction MatchEffect;

    public static event MatchingAnimalSelectedAction OnMatchingAnimalSelected;

    public static event UnLockPowerUpButtons OnUnLockPowerUps;


	/// <summary>
	/// InitNewAnimals feeds this shared value to Helpers and to UnityEngine.Random, so Unity's
	/// generator repeats the same sequence each time the same seed is set.
	/// </summary>
	public static int Seed = 1;

    public static double ReactionTimePunishment = 5;

    /// <summary>
    /// Kept so DoActionAddToTrash can stop this coroutine before the board changes.
    /// </summary>
    protected IEnumerator StartCounterTaskEnumerator;

    protected SortAnimal CurrentSortAnimal;

    protected AnimalPlayerSide.Side SideWhoDidWon;

    protected int HitThisAnimalId;

    /// <summary>
    /// Copies created by PowerUpTransform; HidePowerUpAnimals hides and forgets them.
    /// </summary>
    protected List<SortAnimal> PowerUpAnimals = new List<SortAnimal>();

    protected bool PressedInThisRound = false;

    /// <summary>
    /// Matches the value CalcReactionTime gives when there are no entries.
    /// </summary>
    protected double ReactionTime = 100;

    protected DateTime TimeRoundStarted;
    protected DateTime TimeRoundStopped;

    protected List<SortAnimal> Animals;
    protected int TotemCount = 0;

    protected List<double> ReactionTimeEntrys = new List<double>();

    protected List<PowerUp> ActivePowerUps = new List<PowerUp>();

    /// <summary>
    /// The coroutine started for each power-up, kept so StopPowerUp can stop a Plopp through the
    /// same enumerator instance.
    /// </summary>
    protected Dictionary<PowerUp, IEnumerator> PowerUpTasks = new Dictionary<PowerUp, IEnumerator>();

    protected GameObject BackgroundMatchGlowFx;
    protected GameObject BackgroundMatchGlowFxResource;
    protected GameObject BackgroundMissGlowFx;
    protected GameObject BackgroundMissGlowFxResource;

    public void HandleOnBackButtonPressed()
    {
        // Stopping all coroutines and invokes first also drops a pending InitNewBoardAfterInvoke
        // before the game is finished as cancelled.
        StopAllCoroutines();
        CancelInvoke();
        AnalyticsController.Instance.LogEvent("CancelGameModeWithBackButton", "Mode", GameState.Instance.CurrentScreen.ToString(), true);
        FinishGame(true);
    }

    protected void OnPlaceTotemAnimal(AnimalPlayerSide.Side side, SortAnimal animalToPlace)
    {
        // Raising a static event with no subscribers would throw, hence the null check in each
        // raising method.
        if (PlaceTotemAnimal != null)
            PlaceTotemAnimal(side, animalToPlace);
    }

    protected void OnResetTotems()
    {
        if (ResetTotems != null)
            ResetTotems();

        // Power-ups are stopped and cleared only after listeners have reset the totems.
        RemovePowerUps();
    }

    protected void OnAboutToPlaceTotemAnimal(SortAnimal animalToPlace, bool isTutorial = false)
    {
        if (AboutToPlaceTotemAnimal != null)
            AboutToPlaceTotemAnimal(animalToPlace, isTutorial);
    }

    protected void OnGameFinished(AnimalPlayerSide.Side sideWhoWon, MultiplayerResultPackage resultPackage = null)
    {
        if (GameFinished != null)
            GameFinished(sideWhoWon, resultPackage);
    }

    protected void OnTutorialFinished()
    {
        if (TutorialFinished != null)
            TutorialFinished();
    }

    protected void OnMatchEffect(AnimalPlayerSide.Side side, bool active, bool miss, SortAnimal animal)
    {
        if (MatchEffect != null)
            MatchEffect(side, active, miss, animal);
    }

    /// <summary>
    /// Mean of the recorded entries, for example 0.4 and 0.6 give 0.5. With no entries it is 100.
    /// </summary>
    public void CalcReactionTime()
    {
        ReactionTime = 0;
        foreach (var reactionTimeEntry in ReactionTimeEntrys)
        {
            ReactionTime += reactionTimeEntry;
        }
        ReactionTime = ReactionTimeEntrys.Count == 0 ? 100 : ReactionTime / ReactionTimeEntrys.Count;
    }

    protected void RemovePowerUps()
    {
        StopPowerUp();
        ActivePowerUps.Clear();
        PowerUpTasks.Clear();
    }

    protected void StopPowerUp()
    {
        // Nothing to undo when no power-up is active.
        if (ActivePowerUps.Count <= 0)
            return;

        foreach (var powerUp in ActivePowerUps)
        {
            switch (powerUp.PowerType)
            {
                // Freeze and Time need no work in this loop; only Transform copies and Plopp
                // coroutines are undone here.
                case PowerUp.PowerUpType.Freeze:
                    break;

                case PowerUp.PowerUpType.Time:
                    break;

                case PowerUp.PowerUpType.Transform:
                    HidePowerUpAnimals();
                    break;

                case PowerUp.PowerUpType.Plopp:
                    if (PowerUpTasks.ContainsKey(powerUp))
                    {
                        StopCoroutine(PowerUpTasks[powerUp]);
                    }
                    break;
            }
        }
    }

    protected virtual void StartPowerUps()
    {
    }

    protected virtual void UsePowerUp(PowerUp powerUp, bool send)
    {

    }

    protected void RemovePowerUpFreeze(PowerUp powerUp)
    {
        if (DeFreezeTotems != null)
            DeFreezeTotems(powerUp);
    }

    protected virtual void PowerUpTransform(PowerUp powerUp)
    {
        // Uses the first match animal on the power-up's side; that side must have one, or
        // matchAnimal stays null and reading its weight throws.
        SortAnimal matchAnimal = null;
        foreach (var sortAnimal in Animals)
        {
            if (sortAnimal.IsMatch && sortAnimal.GetComponent<AnimalPlayerSide>().CurrentSide == powerUp.PlayerSide)
            {
                matchAnimal = sortAnimal;
                break;
            }
        }

        var animalWeight = matchAnimal.GetComponent<AnimalWeight>().Weight;
        var anAnimalToBeDuplicated = AnimalsManager.ResourcesAnimalsWeight[animalWeight];

        // Each non-match animal on that side is hidden and replaced at its position by a new
        // instance of the match's weight prefab carrying the match's Id, so with a weight-3 match
        // and two other animals, two weight-3 copies appear.
        for (int i = 0; i < Animals.Count; i++)
        {
            if (Animals[i].GetComponent<AnimalPlayerSide>().CurrentSide == powerUp.PlayerSide && !Animals[i].IsMatch)
            {
                var animalInstance = Instantiate(anAnimalToBeDuplicated);
                animalInstance.transform.position = Animals[i].transform.position;

                animalInstance.GetComponent<AnimalPlayerSide>().CurrentSide = powerUp.PlayerSide;

                Animals[i].Hide();

                var sortAnimal = animalInstance.GetComponent<SortAnimal>();
                sortAnimal.Id = matchAnimal.Id;
                sortAnimal.SetIsPowerUpCopy();

                PowerUpAnimals.Add(sortAnimal);
            }
        }
    }

    protected void HidePowerUpAnimals()
    {
        for (int i = 0; i < PowerUpAnimals.Count; i++)
        {
            PowerUpAnimals[i].Hide();
        }
        
        // Clearing after hiding makes a repeated call do nothing.
        PowerUpAnimals.Clear();
    }

    protected void PowerUpFreeze(PowerUp powerUp)
    {
        if (FreezeTotems != null)
            FreezeTotems(powerUp);
    }

    protected virtual void PowerUpTime(PowerUp powerUp)
    {
        // Every animal not on the power-up's side, including Middle ones, speeds up.
        foreach (var animal in Animals)
        {
            if (animal.GetComponent<AnimalPlayerSide>().CurrentSide == powerUp.PlayerSide)
            {
                animal.SlowDown();
            }
            else
            {
                animal.SpeedUp();
            }
        }
    }

    /// <summary>
    /// Hides the side's non-match animals one at a time, half a second apart; with four of them,
    /// the last is hidden after 1.5 seconds and the coroutine ends at 2 seconds.
    /// </summary>
    protected virtual IEnumerator PowerUpPlopp(PowerUp powerUp)
    {
        foreach (var anAnimal in Animals)
        {
            if (!anAnimal.IsMatch && anAnimal.GetComponent<AnimalPlayerSide>().CurrentSide == powerUp.PlayerSide)
            {
                anAnimal.Hide();
                yield return new WaitForSeconds(0.5f);
            }
        }
    }

    public void DoActionAddToTrash(AnimalPlayerSide.Side side, bool initNewBoard = true)
    {
        TotemPower.Instance.MoveToTrash(side);

        SoundController.Instance.PlayAnimalShiftSound();

        // Needs CurrentSortAnimal to be set. The real animal is hidden, and a copy of the same
        // weight, with its collider off and IsAlive false, plays the visible trash animation.
        var animalWeight = CurrentSortAnimal.gameObject.GetComponent<AnimalWeight>().Weight;
        var animatedAnimal = Instantiate(AnimalsManager.ResourcesAnimalsWeight[animalWeight], CurrentSortAnimal.gameObject.transform.position, CurrentSortAnimal.gameObject.transform.rotation);
        animatedAnimal.transform.position = CurrentSortAnimal.gameObject.transform.position;
        animatedAnimal.GetComponent<AnimalPlayerSide>().CurrentSide = side;
        animatedAnimal.GetComponent<BoxCollider2D>().enabled = false;

        CurrentSortAnimal.Hide();

        var sortAnimal = animatedAnimal.GetComponent<SortAnimal>();
        sortAnimal.IsAlive = false;

        // With power-ups on outside WeightGame, the copy is smashed and hidden at once; otherwise
        // it slides to y -4 over 0.5 seconds while shrinking from 0.15 to 0.65 seconds. In both
        // cases DestroyAnimal hides it after 0.7 seconds.
        if (GameState.IsPowerUpEnabled && GameState.Instance.CurrentScreen != GameState.GameScreen.WeightGame)
        {
            sortAnimal.Smash(true, true);

            animatedAnimal.GetComponent<SortAnimal>().Hide(true);

            StartCoroutine(DestroyAnimal(animatedAnimal));
        }
        else
        {
            iTween.MoveTo(animatedAnimal.gameObject, iTween.Hash("position", new Vector3(animatedAnimal.transform.position.x, -4.0f, 0), "easetype",
                iTween.EaseType.easeInOutQuint, "time", 0.5f));
            iTween.ScaleTo(animatedAnimal.gameObject, iTween.Hash("delay", 0.15f, "scale", new Vector3(0.001f, 0.001f, 0.001f), "easetype",
                iTween.EaseType.easeInOutQuint, "time", 0.5f));

            StartCoroutine(DestroyAnimal(animatedAnimal));
        }        

        // Stops the counter coroutine so it does not keep running across the board change.
        if(StartCounterTaskEnumerator != null)
            StopCoroutine(StartCounterTaskEnumerator);

        if (initNewBoard)
        {
            // WeightGame builds the next board at once; other modes wait 0.5 seconds through a
            // named Invoke, which CancelInvoke can still drop.
            if (GameState.Instance.CurrentScreen == GameState.GameScreen.WeightGame)
                InitNewBoard();
            else
                Invoke("InitNewBoardAfterInvoke", 0.5f);
        }

        if (OnUnLockPowerUps != null)
            OnUnLockPowerUps();
    }

    protected IEnumerator DestroyAnimal(GameObject currentAnimatedAnimal)
    {
        yield return new WaitForSeconds(0.7f);
        currentAnimatedAnimal.GetComponent<SortAnimal>().Hide();
    }

    void InitNewBoardAfterInvoke()
    {
        InitNewBoard();
    }

    protected virtual void InitNewBoard(bool withAnimation = false)
    {

    }

    protected Camera FindCamera()
    {
        // A camera on this object wins over Camera.main.
        if (GetComponent<Camera>())
        {
            return GetComponent<Camera>();
        }

        return Camera.main;
    }

    protected void HideOtherAnimals(IList<SortAnimal> animals, AnimalPlayerSide.Side side = AnimalPlayerSide.Side.Middle)
    {
        HidePowerUpAnimals();

        for (var i = 0; i < animals.Count; i++)
        {
            // Null entries are skipped, and correctly hit animals move toward the middle for the
            // given side instead of hiding.
            if (animals[i] == null)
                continue;

            if (!animals[i].WasCorrectHit)
            {
                animals[i].Hide();
            }
            else
            {
                animals[i].GoToMiddle(side);
            }
        }
    }

    protected void HideAllAnimalsWhichAreNoMatch(IList<SortAnimal> animals)
    {
        HidePowerUpAnimals();

        for (var i = 0; i < animals.Count; i++)
        {
            if (!animals[i].IsMatch)
            {
                animals[i].Hide();
            }
            else
            {
                // Matches stay visible but are marked not alive.
                animals[i].IsAlive = false;
            }
        }
    }

    protected void HideAllAnimalsExceptRightSideMatch(IList<SortAnimal> animals)
    {
        HidePowerUpAnimals();

        for (var i = 0; i < animals.Count; i++)
        {
            if (!animals[i].IsMatch)
            {
                animals[i].Hide();
            }
            else
            {
                // Only matches on the Left side are hidden, so right or middle matches stay.
                if (animals[i].gameObject.GetComponent<AnimalPlayerSide>().CurrentSide == AnimalPlayerSide.Side.Left)
                {
                    animals[i].Hide();
                }
            }
        }
    }

    protected void HideAllAnimals(IList<SortAnimal> animals)
    {
        HidePowerUpAnimals();

        for (var i = 0; i < animals.Count; i++)
        {
            animals[i].Hide();
        }
    }

    protected void HideAllAnimalsExceptMatchAndPassed(IList<SortAnimal> animals, params SortAnimal[] exceptThisAnimals)
    {
        HidePowerUpAnimals();

        for (var i = 0; i < animals.Count; i++)
        {
            var hide = true;
            for (var j = 0; j < exceptThisAnimals.Length; j++)
            {
                // Comparing by Id also keeps any copy sharing an excepted animal's Id; matches are
                // never hidden here.
                if (exceptThisAnimals[j].Id == animals[i].Id)
                    hide = false;
            }
            if (hide && !animals[i].IsMatch)
            {
                animals[i].Hide();
            }
        }
    }

    protected void PutOtherMatchedAnimalToTrash(IList<SortAnimal> animals, int id, AnimalPlayerSide.Side side)
    {
        // The last match on that side with a different Id is hidden; if there is none, animals[0]
        // is hidden instead.
        SortAnimal otherAnimal = animals[0];
        foreach (var anAnimal in animals)
        {
            if (anAnimal.IsMatch && anAnimal.Id != id && anAnimal.GetComponent<AnimalPlayerSide>().CurrentSide == side)
            {
                otherAnimal = anAnimal;
            }
        }

        otherAnimal.Hide(true);
        otherAnimal.IsHidden = true;
    }

    protected void InitNewAnimals()
    {
        Helpers.InitRandom(DefaultBoard.Seed);
        UnityEngine.Random.seed = DefaultBoard.Seed;
    }

    protected void ClearAnimals(ref List<SortAnimal> animals)
    {
        for (int i = 0; i < animals.Count; i++)
        {
            // Animals are deactivated, not destroyed, before the list is emptied.
            animals[i].gameObject.SetActive(false);
        }

        animals.Clear();
    }

    protected virtual void FinishGame(bool isCancelled = false, bool fromOtherPlayer = false)
    {

    }

    protected virtual void ExitGame(MultiplayerResultPackage resultPackage = null)
    {

    }

    void Start()
    {
        // Only the glow prefabs are loaded here; no instance is created.
        BackgroundMatchGlowFxResource = Resources.Load("Fx/BackgroundMatchGlow_ Fx") as GameObject;
        BackgroundMissGlowFxResource = Resources.Load("Fx/BackgroundMissGlow_ Fx") as GameObject;
    }

    void OnApplicationPause(bool pause)
    {
        // Only the pause is logged; nothing is finished here, and resuming logs nothing.
        if (pause)
        {
            AnalyticsController.Instance.LogEvent("CancelGameModeWithPause", "Mode", GameState.Instance.CurrentScreen.ToString(), true);
        }
    }

    /// <summary>
    /// Commands sent to the peer; GooglePlayMultiplayerManager.OnGCDataReceived decodes them. The
    /// peer's board is mirrored, so a left totem here is the right totem there.
    /// </summary>
    public enum NetworkMessageCode
    {
        TotemRightPlaced = 101,
        TotemLeftPlaced = 102,
        TotemTrashPlaced = 103,
        OtherPlayerWon = 200,
        PlayerWon = 201,
        ExitMatch = 300,
        PowerUpUsed = 400,
        CancelMatch = 600
    }
}
