/*
 * Runs a tap-the-pair mini game across the left and right halves of a board, ending after five
 * matches. OnEnable resets counters, seeds the random generators and shows the board with a
 * drop-in animation. Touches are accepted once that animation reaches the left background pulse.
 * Each deal places animals on shuffled grid spots, with one left animal and its right-side copy
 * flagged as the match. Tapping a left animal ends the round: a match raises TotemCount and deals
 * a larger board, while a miss redeals the same size. Five matches, a finished totem or a cancel
 * exits and disables the object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using System;

public class MatchGameBordManager : DefaultBoard
{
    public delegate void ClickOnWrongSideAction();

    /// <summary>
    /// Raised when a right-side animal is tapped; only left-side animals count as answers.
    /// </summary>
    public static event ClickOnWrongSideAction OnClickOnWrongSide;

    public GameObject Board;

    public Text ChallengeCounter;

    [SerializeField]
    private GameObject backgrounds;

    [SerializeField]
    private GameObject leftBackground;

    [SerializeField]
    private GameObject skipButton;

    /// <summary>
    /// Touches with a finger id at or above this value are ignored.
    /// </summary>
    public int MaxTouch = 10;

    /// <summary>
    /// False until the drop animation reaches StartLeftBackgroundAnimation; HandleTouch drops every
    /// touch before then.
    /// </summary>
    private bool boardAnimationIsFinished = false;

    /// <summary>
    /// Base duration in seconds: the drop waits twice this, moves for this long, and the landing
    /// effect fires just before three times this.
    /// </summary>
    private float boardInitAnimation = 0.3f;

    /// <summary>
    /// Counts boards dealt since enable; ShowTutorialMask shows the dialog only when it is 1.
    /// </summary>
    private int boardCount = 0;

    protected override void FinishGame(bool isCancelled = false, bool fromOtherPlayer = false)
    {
        this.HideBoard();
        this.HideAllAnimals(this.Animals);

        if (isCancelled)
        {
            // A cancelled game records no winning side before exiting.
            this.SideWhoDidWon = AnimalPlayerSide.Side.None;
        }
        DebugController.Log("FinishGame");
        this.ExitGame();
    }

    private static void InitRandomizer()
    {
        DebugController.Log("InitRandomizer");
        // One seed is stored on DefaultBoard and given to both Helpers and Unity's generator; the
        // int range yields 1 to 199999.
        DefaultBoard.Seed = UnityEngine.Random.Range(1, 200000);
        Helpers.InitRandom(DefaultBoard.Seed);
        UnityEngine.Random.seed = DefaultBoard.Seed;
    }

    private void HandleTouch(int touchFingerId, Vector3 touchPosition, TouchPhase touchPhase)
    {
        if (!this.boardAnimationIsFinished)
        {
            return;
        }

        if (touchFingerId < this.MaxTouch)
        {
            if (touchPhase == TouchPhase.Began)
            {
                Camera currentCamera = FindCamera();
                // Only colliders on layer 8 are hit; a zero direction turns the raycast into a
                // point test at the touch position.
                int layerMask = 1 << 8;
                RaycastHit2D hit = Physics2D.Raycast(currentCamera.ScreenToWorldPoint(touchPosition), Vector2.zero, Mathf.Infinity, layerMask);

                // A kinematic body under the touch blocks the tap.
                if (hit.collider != null && hit.rigidbody.isKinematic)
                {
                    return;
                }

                if (hit.collider != null && !hit.rigidbody.isKinematic)
                {
                    SortAnimal animal = hit.collider.gameObject.GetComponent<SortAnimal>();
                    if (animal != null)
                    {
                        if (animal.GetComponent<AnimalPlayerSide>().CurrentSide == AnimalPlayerSide.Side.Left)
                        {
                            DialogTutorialMask.Instance.HideDialog();
                            // Records the tap time; each new deal resets it to a day before the
                            // round start.
                            this.TimeRoundStopped = System.DateTime.Now;
                            this.HitAnimal(animal);
                        }
                        else
                        {
                            DialogTutorialMask.Instance.AnimalAtWrongSideClicked();

                            if (OnClickOnWrongSide != null)
                            {
                                OnClickOnWrongSide();
                            }
                        }
                    }
                }
            }
        }
    }

    private void HitAnimal(SortAnimal animal)
    {
        // One tap per round: PressedInThisRound stays true until InitNewBoard clears it, so taps
        // during the reveal and delays are ignored.
        if (this.PressedInThisRound)
        {
            return;
        }
        this.PressedInThisRound = true;

        if (!animal.IsMatch)
        {
            // The tapped animal is passed as the exception. HideMismatch then hides every animal
            // after 1.5 seconds and, 0.5 seconds later, deals a board of the same size, since
            // TotemCount did not change.
            this.HideAllAnimalsExceptMatchAndPassed(this.Animals, new SortAnimal[] { animal });
            animal.PlayCouldBeSmashed();

            this.OnMatchEffect(AnimalPlayerSide.Side.Left, true, true, animal);

            StartCoroutine(this.HideMismatch());
        }
        else
        {
            this.CurrentSortAnimal = animal;
            animal.PlayCorrectHitFx();
            animal.WasCorrectHit = true;

            this.OnMatchEffect(AnimalPlayerSide.Side.Left, true, false, animal);

            foreach (SortAnimal otherAnimal in this.Animals)
            {
                if (!otherAnimal.IsMatch)
                {
                    otherAnimal.Hide();
                }
                else
                {
                    // Each matching animal, the tapped one and its copy on the right, plays the effect.
                    otherAnimal.PlayWontBeSmashed();
                }
            }

            this.TotemCount++;
            this.ChallengeCounter.gameObject.SetActive(true);
            // For example, the third match shows the localized pair label followed by 3/5.
            this.ChallengeCounter.text = I2.Loc.ScriptLocalization.Get("Tutorial.Match.Pair") + " " + this.TotemCount + "/5";
            iTween.PunchScale(this.ChallengeCounter.gameObject, new Vector3(2, 1, 0), 1.5f);
            StartCoroutine(this.StartNewRound());
        }
    }

    private IEnumerator StartNewRound()
    {
        // Two seconds for the hit effects, then the pair is hidden, then one more second before
        // finishing or dealing the next board.
        yield return new WaitForSeconds(2f);

        foreach (SortAnimal anAnimal in this.Animals)
        {
            if (anAnimal.IsMatch)
            {
                anAnimal.Hide(true);
            }
        }

        yield return new WaitForSeconds(1f);

        // FinishGame exits and disables this object, so no further board is dealt.
        if (this.TotemCount >= 5)
        {
            this.FinishGame();
            yield break;
        }
        this.InitNewBoard(false);
    }

    private IEnumerator HideMismatch()
    {
        yield return new WaitForSeconds(1.5f);

        foreach (SortAnimal animal in this.Animals)
        {
            animal.Hide(true);
        }

        yield return new WaitForSeconds(0.5f);

        this.InitNewBoard(false);
    }

    void Update()
    {
        // Each touch is handled in turn; with no touches the mouse stands in as finger 0, and on
        // the press frame both Began and Moved are reported.
        foreach (Touch touch in Input.touches)
        {
            this.HandleTouch(touch.fingerId, touch.position, touch.phase);
        }

        if (Input.touchCount == 0)
        {
            if (Input.GetMouseButtonDown(0))
            {
                this.HandleTouch(0, Input.mousePosition, TouchPhase.Began);
            }
            if (Input.GetMouseButton(0))
            {
                this.HandleTouch(0, Input.mousePosition, TouchPhase.Moved);
            }
            if (Input.GetMouseButtonUp(0))
            {
                this.HandleTouch(0, Input.mousePosition, TouchPhase.Ended);
            }
        }
    }

    private void HideBoard()
    {
        this.Board.SetActive(false);
    }

    private void ShowBoard(bool withAnimation)
    {
        this.Board.SetActive(true);

        // Without animation the animals are dealt at once; the animated path leaves dealing to the
        // dialog-hidden handler.
        if (!withAnimation)
        {
            this.InitAnimalsAndStartGame();
            return;
        }

        // The landing effect is created here but switched on later by PlayBoardLandAnimation.
        GameObject boardLandingFx = Instantiate(FxController.Instance.BoardLandingFx, new Vector3(0, -3.58f, 0), FxController.Instance.BoardLandingFx.transform.rotation);

        Vector3 temp = this.backgrounds.transform.position;
        // The backgrounds start at y 20 and drop to 0 after a 0.6 second delay over 0.3 seconds,
        // landing at 0.9 seconds.
        this.backgrounds.transform.position = new Vector3(temp.x, 20, 0);
        iTween.MoveTo(this.backgrounds, iTween.Hash(
                             "delay", this.boardInitAnimation * 2,
                             "y", 0,
                             "easetype", iTween.EaseType.easeOutQuint,
                             "time", this.boardInitAnimation,
                             "oncomplete", "StopTweensAndStartAnimation",
                             "oncompletetarget", this.gameObject));

        StartCoroutine(this.PlayBoardLandAnimation(boardLandingFx));
    }

    private IEnumerator PlayBoardLandAnimation(GameObject boardLandingFx)
    {
        // Waits 0.87 seconds, just before the 0.9 second landing, to play the sound and effect;
        // the first camera is shaken a frame later.
        yield return new WaitForSeconds(this.boardInitAnimation * 3 - 0.03f);

        SoundController.Instance.PlayBoardStartSound();
        boardLandingFx.SetActive(true);

        yield return new WaitForEndOfFrame();

        iTween.PunchPosition(Camera.allCameras[0].gameObject, iTween.Hash("amount", new Vector3(0.6f, 0.6f, 0), "time", 0.3f));
    }


    private void StopTweensAndStartAnimation()
    {
        // Stopping the tween and snapping y to 0 fixes the rest position before the rotation
        // shake.
        iTween.Stop(this.backgrounds);
        iTween.ShakeRotation(this.backgrounds, new Vector3(3, 1, 1), 0.5f);
        Vector3 temp = this.backgrounds.transform.position;
        this.backgrounds.transform.position = new Vector3(temp.x, 0, 0);

        this.StartLeftBackgroundAnimation();
    }

    private void StartLeftBackgroundAnimation()
    {
        // The left background sits on the Dialog layer while it pulses;
        // StopLeftBackgroundAnimationAndStartGame returns it to Default.
        this.leftBackground.layer = LayerMask.NameToLayer("Dialog");
        this.leftBackground.GetComponent<ButtonScaleAnimation>().StartInitTweenType();
        this.boardAnimationIsFinished = true;
    }

    private void StopLeftBackgroundAnimationAndStartGame()
    {
        this.leftBackground.layer = LayerMask.NameToLayer("Default");
        this.leftBackground.GetComponent<ButtonScaleAnimation>().StopButtonScale();

        this.InitAnimalsAndStartGame();
    }

    protected override void InitNewBoard(bool withAnimation)
    {
        this.PressedInThisRound = false;
        this.ShowBoard(withAnimation);
    }

    private void InitAnimalsAndStartGame()
    {
        // Nothing is dealt after five matches or once the current screen is no longer the match
        // game.
        if (this.TotemCount >= 5 || GameState.Instance.CurrentScreen != GameState.GameScreen.MatchGame)
        {
            return;
        }

        // Already animals inited
        for (int i = 0; i < this.Animals.Count; i++)
        {
            this.Animals[i].gameObject.SetActive(false);
        }
        this.Animals.Clear();

        // Get animals from resources folder
        List<GameObject> tempResourcesAnimals = new List<GameObject>();
        tempResourcesAnimals.AddRange(AnimalsManager.ResourcesAnimals);

		// Set possible positions for animals
		List<Vector2> leftPositions = new List<Vector2>();
        List<Vector2> rightPositions = new List<Vector2>();
        float yOffset = -1.5f;
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                // A 3 by 4 grid per side: left x -3.5 to -1.5, right x 1.5 to 3.5, y -2.5 to 2.75
                // in 1.75 steps, 12 spots each.
                leftPositions.Add(new Vector2(-2 + i + yOffset, -2.5f + j * 1.75f));
                rightPositions.Add(new Vector2(3 + i + yOffset, -2.5f + j * 1.75f));
            }
        }

        // Shuffle possible positions for animals
        Helpers.Shuffle(leftPositions);
        Helpers.Shuffle(rightPositions);

        // Set amount of animals
        int animalsOnLeftSideAndRightSide = 4;
        // Board size N grows with matches: 4, 6, 8, 12, then 16 animals including the copy, half
        // per side, so at most 8 of the 12 spots are used.
        if (this.TotemCount >= 4)
        {
            animalsOnLeftSideAndRightSide = 16;
        }
        else if (this.TotemCount >= 3)
        {
            animalsOnLeftSideAndRightSide = 12;
        }
        else if (this.TotemCount >= 2)
        {
            animalsOnLeftSideAndRightSide = 8;
        }
        else if (this.TotemCount >= 1)
        {
            animalsOnLeftSideAndRightSide = 6;
        }
        else if (this.TotemCount >= 0)
        {
            animalsOnLeftSideAndRightSide = 4;
        }

        // Shuffle available animals
        Helpers.Shuffle(tempResourcesAnimals);

        // Remove all animals that we don't need for this round
        while (tempResourcesAnimals.Count >= animalsOnLeftSideAndRightSide)
        {
            tempResourcesAnimals.RemoveAt(0);
        }

        // Add 1 copy of the first animal
        tempResourcesAnimals.Add(tempResourcesAnimals[0]);

        // Initialize left side (without copy and with position in left series)
        for (int i = 0; i < animalsOnLeftSideAndRightSide / 2; i++)
        {
            GameObject newAnimal = AnimalsManager.Instance.GetAnimalByWeight(tempResourcesAnimals[i].GetComponent<AnimalWeight>().Weight);
            newAnimal.SetActive(true);
            newAnimal.transform.position = leftPositions[i];

            SortAnimal newAnimalSortAnimalScript = newAnimal.GetComponent<SortAnimal>();
            if (i == 0)
            {
                newAnimalSortAnimalScript.IsMatch = true;
            }
            newAnimalSortAnimalScript.Id = i;
            newAnimalSortAnimalScript.IsAlive = true;
            newAnimalSortAnimalScript.IsInTotem = false;
            newAnimalSortAnimalScript.Show();

            newAnimal.GetComponent<AnimalPlayerSide>().CurrentSide = AnimalPlayerSide.Side.Left;

            this.Animals.Add(newAnimalSortAnimalScript);
        }

        // Initialize right side (with copy and with position in right series)
        for (int i = animalsOnLeftSideAndRightSide / 2; i < tempResourcesAnimals.Count; i++)
        {
            GameObject newAnimal = null;
            if (i == tempResourcesAnimals.Count - 1) {
                newAnimal = AnimalsManager.Instance.GetAnimalCopyByWeight(tempResourcesAnimals[i].GetComponent<AnimalWeight>().Weight);
            } else {
                newAnimal = AnimalsManager.Instance.GetAnimalByWeight(tempResourcesAnimals[i].GetComponent<AnimalWeight>().Weight);
            }
            newAnimal.SetActive(true);
            // Right-side indexes are shifted back by N / 2 so they start at the first shuffled
            // right spot.
            newAnimal.transform.position = rightPositions[i - animalsOnLeftSideAndRightSide / 2];

            SortAnimal newAnimalSortAnimalScript = newAnimal.GetComponent<SortAnimal>();
            if (i == tempResourcesAnimals.Count - 1) {
                newAnimalSortAnimalScript.IsMatch = true;
            }
            newAnimalSortAnimalScript.Id = i;
            newAnimalSortAnimalScript.IsAlive = true;
            newAnimalSortAnimalScript.IsInTotem = false;
            newAnimalSortAnimalScript.Show();

            newAnimal.GetComponent<AnimalPlayerSide>().CurrentSide = AnimalPlayerSide.Side.Right;

            this.Animals.Add(newAnimalSortAnimalScript);
        }

        this.TimeRoundStarted = System.DateTime.Now;
        // Setting TimeRoundStopped a day back keeps it before TimeRoundStarted until a tap records
        // a real time.
        this.TimeRoundStopped = System.DateTime.Now.Subtract(System.TimeSpan.FromDays(1));
        boardCount++;

        this.CancelInvoke("ShowTutorialMask");
        // Cancelling first leaves at most one pending call; the dialog appears 0.5 seconds after a
        // deal, and only for the first board.
        this.Invoke("ShowTutorialMask", 0.5f);
    }

    private void ShowTutorialMask()
    {
        if (boardCount == 1) {
            DialogTutorialMask.Instance.ShowDialog("Tutorial.Match", false);
        }
    }

    protected override void ExitGame(MultiplayerResultPackage resultPackage = null)
    {
        // Stopping coroutines keeps a pending StartNewRound or HideMismatch from dealing after
        // exit.
        this.StopAllCoroutines();
        for (int i = 0; i < this.Animals.Count; i++)
        {
            this.Animals[i].gameObject.SetActive(false);
        }
        this.Animals.Clear();

        ChallengeCounter.gameObject.SetActive(false);
        this.OnTutorialFinished();
        this.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Each enable gets a fresh list and reset counters before InitNewBoard(true) starts the
        // drop animation.
        this.Animals = new List<SortAnimal>();
        this.skipButton.SetActive(false);
        this.boardCount = 0;
        this.boardAnimationIsFinished = false;
        this.TotemCount = 0;
        this.OnResetTotems();

        InitRandomizer();
        this.InitNewAnimals();
        this.InitNewBoard(true);

        TotemSlots.OnTotemFinishedAction += HandleOnTotemFinishedAction;
        BackButtonController.OnBackButtonPressed += HandleOnBackButtonPressed;
        DialogTutorialMask.OnDialogTutorialMaskShown += HandleOnDialogTutorialMaskShown;
    }

    void OnDisable()
    {
        TotemSlots.OnTotemFinishedAction -= HandleOnTotemFinishedAction;
        BackButtonController.OnBackButtonPressed -= HandleOnBackButtonPressed;
        DialogTutorialMask.OnDialogTutorialMaskShown -= HandleOnDialogTutorialMaskShown;
    }

    private void HandleOnDialogTutorialMaskShown(bool isActive)
    {
        // When the dialog hides, the skip button appears and animals are dealt; when it shows, the
        // skip button is hidden.
        if (!isActive)
        {
            this.skipButton.SetActive(true);
            this.StopLeftBackgroundAnimationAndStartGame();
        }
        else
        {
            this.skipButton.SetActive(false);
        }
    }

    private void HandleOnTotemFinishedAction(AnimalPlayerSide.Side side, int totemCount, List<int> totemInformation)
    {
        // A finished totem ends the game with that side recorded as the winner.
        this.SideWhoDidWon = side;
        this.FinishGame();
    }
}
