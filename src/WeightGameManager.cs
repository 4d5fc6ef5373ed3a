/*
 * Runs the tutorial version of the weight game, in which each board shows one animal that is
 * selected automatically and the player only chooses where it goes. Boards advance through
 * animalCounter: the first starts when the opening tutorial dialog closes, and each later one when
 * TotemSlots reports a placement animation finished. The first twelve boards use a fixed list of
 * weights and later ones a random weight. The fourth board teaches the trash button, and after the
 * first left placement a five-second countdown places each animal on the left totem if the player
 * waits. When TotemSlots reports the totem finished, the game ends, calls the base
 * OnTutorialFinished and deactivates itself, which also drops its event subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WeightGameManager : DefaultBoard {
    [SerializeField] private GameObject side;
    [SerializeField] private Text       counterText;
    [SerializeField] private Text titleText, descriptionText;
    [SerializeField] private GameObject skipButton;
    [SerializeField] private GameObject meter;
    [SerializeField] private GameObject leftButton, upButton;

    private int MaxTouch = 10;
    /// <summary>
    /// Weights for the next boards, consumed from the front; refilled in OnEnable.
    /// </summary>
    private List<int> initialAnimalWeightOrder;

    private IEnumerator StartChallengeTimerTaskEnumerator;

    /// <summary>
    /// Stays true until the first left placement; while true, HitAnimal starts no countdown.
    /// </summary>
    private bool isFirstAnimal = true;
    /// <summary>
    /// Makes the left button hint and its follow-up dialog play only once per enable.
    /// </summary>
    private bool playedButtonScaleAnimation;

    // This is used to distinguish each item and trigger actions in the
    // Tutorial
    private int animalCounter = -1;

    /// <summary>
    /// Entry point for the left button, also reached when the countdown runs out; it hides the
    /// intro texts and dialog and stops the button hint before placing.
    /// </summary>
    public void ActionAddToLeftTotem() {
        titleText.gameObject.SetActive(false);
        descriptionText.gameObject.SetActive(false);
        isFirstAnimal = false;
        DialogTutorialMask.Instance.HideDialog();
        StopAddToLeftTotemButtonAnimation();
        DoActionAddToLeftTotem();
    }

    public void DoActionAddToLeftTotem() {
        side.SetActive(false);
        ClearAnimals(ref Animals);
        // Stops a running countdown so it cannot call ActionAddToLeftTotem again for an animal
        // already placed.
        if (StartCounterTaskEnumerator != null) {
            StopCoroutine(StartCounterTaskEnumerator);
        }
        OnPlaceTotemAnimal(AnimalPlayerSide.Side.Left, CurrentSortAnimal);
    }

    public void ActionAddToTrash() {
        // Only the fourth board (animalCounter 3) shows the trash hint and dialog, so only then
        // are they cleared.
        if (animalCounter == 3) {
            StopAddToTrashTotemButtonAnimation();
            DialogTutorialMask.Instance.HideDialog();
        }
        side.SetActive(false);
        ClearAnimals(ref Animals);
        DoActionAddToTrash(AnimalPlayerSide.Side.Left, true);
    }

    protected override void FinishGame(
        bool isCancelled = false,
        bool fromOtherPlayer = false) {
        if (isCancelled) {
            // -2 marks a cancelled run; OnEnable resets it to -1 before the next run.
            animalCounter = -2;
        }

        if (StartChallengeTimerTaskEnumerator != null) {
            StopCoroutine(StartChallengeTimerTaskEnumerator);
        }

        side.SetActive(false);
        HideAllAnimals(Animals);
        ExitGame(null);
    }

    private void StartAddToLeftTotemButtonAnimation() {
        if (playedButtonScaleAnimation) {
            return;
        }

        playedButtonScaleAnimation = true;
        leftButton.GetComponent<ButtonScaleAnimation>().StartInitTweenType();
        ShowDialogAfterInvoke();
    }

    private void StopAddToLeftTotemButtonAnimation() {
        leftButton.GetComponent<ButtonScaleAnimation>().StopButtonScale();
    }

    private void StartAddToTrashButtonAnimation() {
        upButton.GetComponent<ButtonScaleAnimation>().StartInitTweenType();
    }

    private void StopAddToTrashTotemButtonAnimation() {
        upButton.GetComponent<ButtonScaleAnimation>().StopButtonScale();
    }

    private static void InitRandomizer() {
        DebugController.Log("InitRandomizer");

        // Random.Range with ints excludes the upper bound, so the seed lies in 1 to 199999; the
        // same seed goes to Helpers and to Unity's Random.
        Seed = Random.Range(1, 200000);
        Helpers.InitRandom(Seed);
        Random.seed = Seed;
    }

    private void HitAnimal(SortAnimal animal) {
        // One selection per board; InitNewBoard clears the flag for the next one.
        if (PressedInThisRound) {
            return;
        }

        PressedInThisRound = true;

        CurrentSortAnimal = animal;
        animal.WasCorrectHit = true;
        HideOtherAnimals(Animals, AnimalPlayerSide.Side.Middle);
        CurrentSortAnimal.PlayCorrectHitFx();

        side.SetActive(true);

        // OnEnable put the meter and its children on the Dialog layer; once an animal is selected
        // they all return to Default.
        meter.layer      = LayerMask.NameToLayer("Default");
        foreach (Transform tr in meter.GetComponentsInChildren<Transform>()) {
            tr.gameObject.layer = LayerMask.NameToLayer("Default");
        }

        counterText.text = "";
        // No countdown for the first animal or while a tutorial text is shown, so the player is
        // not rushed during explanations.
        if (!isFirstAnimal
            && !DialogTutorialMask.Instance.TutorialTextIsShown()) {
            StartCounter();
        }

        TotemCount++;

        OnAboutToPlaceTotemAnimal(animal, true);
    }

    private IEnumerator HideMismatch() {
        yield return new WaitForSeconds(1.5f);

        foreach (SortAnimal animal in Animals) {
            animal.Hide(true);
        }

        yield return new WaitForSeconds(0.5f);

        InitNewBoard(false);
    }

    /// <summary>
    /// Any previous countdown is stopped first so that only one drives counterText.
    /// </summary>
    private void StartCounter() {
        if (StartCounterTaskEnumerator != null) {
            StopCoroutine(StartCounterTaskEnumerator);
        }
        StartCounterTaskEnumerator = StartCounterTask(5);
        StartCoroutine
            (StartCounterTaskEnumerator);
    }

    /// <summary>
    /// With time 5 the label shows 5, 4, 3, 2, 1, 0, one step per second, and after about 5 s the
    /// animal goes to the left totem; a time of 0 or less places it at once.
    /// </summary>
    private IEnumerator StartCounterTask(int time) {
        var label = counterText;

        label.text = time.ToString();
        while (time > 0) {
            yield return new WaitForSeconds(1);
            time--;
            label.text = time.ToString();
        }

        ActionAddToLeftTotem();

        yield break;
    }

    protected override void InitNewBoard(bool withAnimation) {
        // animalCounter starts at -1, so the first call handles board 0.
        animalCounter++;
        
        // Boards 0 to 2 offer only the left button, board 3 only the trash button with the whale
        // dialog, and later boards both. ShowDialog runs here before HitAnimal, so HitAnimal's
        // shown-text check comes after it.
        switch (animalCounter) {
        case 0:
        case 1:
        case 2:
            leftButton.SetActive(true);
            break;
        case 3:
            leftButton.SetActive(false);
            upButton.SetActive(true);
            ShowDialog();
            StartAddToTrashButtonAnimation();
            break;
        default:
            leftButton.SetActive(true);
            upButton.SetActive(true);
            break;
        }

        PressedInThisRound = false;

        side.SetActive(false);

        ClearAnimals(ref Animals);

        var allItems = new List<GameObject>();
        allItems.AddRange(AnimalsManager.ResourcesAnimals);
        allItems.Shuffle();

        // For example, the first board uses weight 16 and the second 15; once all twelve listed
        // weights are used, the weight of the first shuffled resource animal is taken.
        var weight = 0;
        if (initialAnimalWeightOrder.Count > 0) {
            weight = initialAnimalWeightOrder[0];
            initialAnimalWeightOrder.RemoveAt(0);
        } else {
            weight = allItems[0].GetComponent<AnimalWeight>().Weight;
        }

        var go = AnimalsManager.Instance.GetAnimalByWeight(weight);
        go.SetActive(true);
        var animalSide   = go.GetComponent<AnimalPlayerSide>();

        go.transform.position = new Vector3(0f, 2f, 0f);
        animalSide.CurrentSide = AnimalPlayerSide.Side.Left;

        var animal = go.GetComponent<SortAnimal>();
        // Each board holds a single animal with id 0, marked as a match and alive but not yet in a
        // totem.
        animal.IsMatch = true;
        animal.Id      = 0;
        animal.IsAlive = true;
        animal.IsInTotem = false;

        animal.Show();

        Animals.Add(animal);

        // The animal is selected at once instead of waiting for a tap.
        HitAnimal(animal);
    }

    private void ShowDialogAfterInvoke() {
        // CancelInvoke first keeps repeated calls from queuing several dialogs; the dialog appears
        // 0.5 s later.
        CancelInvoke("ShowDialog");
        Invoke("ShowDialog", 0.5f);
    }

    private void ShowDialog() {
        // Only boards 0 and 3 have a dialog: board 0 explains sorting and board 3 the whale.
        switch (animalCounter) {
            case 0:
                DialogTutorialMask.Instance.ShowDialog(
                        "Tutorial.WeightGame.Sort", false);
                break;
            case 3:
                DialogTutorialMask.Instance.ShowDialog(
                        "Tutorial.WeightGame.Whale", false);
                break;
            default:
                break;
        }
    }

    protected override void ExitGame(
        MultiplayerResultPackage resultPackage = null) {
        // Stops the countdown and all other coroutines before clearing animals; deactivating the
        // object then runs OnDisable, which unsubscribes the handlers.
        StopAllCoroutines();
        ClearAnimals(ref Animals);
        OnTutorialFinished();
        gameObject.SetActive(false);
    }


    private void OnEnable() {
        // Every enable resets all tutorial state, so a replay starts again from board 0 with the
        // full weight list.
        Animals  = new List<SortAnimal>();
        skipButton.SetActive(false);

        playedButtonScaleAnimation = false;
        animalCounter              = -1;

        isFirstAnimal = true;

        // Fixed weights for the first twelve boards, in order; 13 appears twice.
        initialAnimalWeightOrder = new List<int>();
        initialAnimalWeightOrder.Add(16);
        initialAnimalWeightOrder.Add(15);
        initialAnimalWeightOrder.Add(14);
        initialAnimalWeightOrder.Add(17);
        initialAnimalWeightOrder.Add(13);
        initialAnimalWeightOrder.Add(12);
        initialAnimalWeightOrder.Add(11);
        initialAnimalWeightOrder.Add(13);
        initialAnimalWeightOrder.Add(10);
        initialAnimalWeightOrder.Add(9);
        initialAnimalWeightOrder.Add(8);
        initialAnimalWeightOrder.Add(7);

        OnResetTotems();

        InitRandomizer();

        InitNewAnimals();

        // Both buttons stay hidden until InitNewBoard shows them.
        upButton.SetActive(false);
        leftButton.SetActive(false);
        side.SetActive(true);

        meter.layer      = LayerMask.NameToLayer("Dialog");
        foreach (Transform tr in meter.GetComponentsInChildren<Transform>()) {
            tr.gameObject.layer = LayerMask.NameToLayer("Dialog");
        }

        TotemSlots.OnTotemFinishedAction
            += HandleOnTotemFinishedAction;
        TotemSlots.OnTotemPlacedAnimationFinished
            += OnTotemPlacedAnimationFinished;
        BackButtonController.OnBackButtonPressed
            += HandleOnBackButtonPressed;
        DialogTutorialMask.OnDialogTutorialMaskShown
            += HandleOnDialogTutorialMaskShown;
    }

    private void OnDisable() {
        TotemSlots.OnTotemFinishedAction
            -= HandleOnTotemFinishedAction;
        TotemSlots.OnTotemPlacedAnimationFinished
            -= OnTotemPlacedAnimationFinished;
        BackButtonController.OnBackButtonPressed
            -= HandleOnBackButtonPressed;
        DialogTutorialMask.OnDialogTutorialMaskShown
            -= HandleOnDialogTutorialMaskShown;
    }

    private void HandleOnDialogTutorialMaskShown(bool isActive) {
        // An inactive mask means a dialog closed: with animalCounter -1 this starts the first
        // board, and the left button hint runs once per enable. The skip button is shown only
        // while no dialog is up.
        if (!isActive) {
            if (animalCounter == -1) {
                InitNewBoard(false);
            }
            StartAddToLeftTotemButtonAnimation();
            skipButton.SetActive(true);
        } else {
            skipButton.SetActive(false);
        }
    }

    private void OnTotemPlacedAnimationFinished(List<GameObject> slots, AnimalPlayerSide.Side side)
    {
        // Each finished placement animation starts the next board.
        InitNewBoard(false);
    }

    private void HandleOnTotemFinishedAction(
        AnimalPlayerSide.Side side,
        int totemCount,
        List<int> totemInformation
    )
    {
        // The winning side is stored on the base board before the game finishes.
        SideWhoDidWon = side;
        FinishGame();
    }

}
