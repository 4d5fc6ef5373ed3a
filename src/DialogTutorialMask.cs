/*
 * Runs a tutorial overlay that listens to static game events (screen changes, totem placement,
 * weight decisions, power-up bar changes, the result animation) and answers each by showing
 * localized text in maskDialog, switching the mask and a click-blocking collider, and playing a
 * random sound. The flags explainedTower, explainedWeight and explainedPowerUp make each
 * explanation appear once until StartTutorial clears them. isTutorialStarted is set on entering
 * ChooseTribe, MatchGame or WeightGame and cleared on Menu; it gates the WaitingScreen and result
 * texts. Other code polls the HasExplained methods and TutorialTextIsShown, or listens to the two
 * static events, to learn when a dialog opens or closes.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine.UI;

public class DialogTutorialMask : MonoBehaviour
{
    #region Events

    /// <summary>
    /// Raised with true when a dialog that must be clicked away opens (playground, weight,
    /// power-up), and with false on every dismissal click and every screen change.
    /// </summary>
    public delegate void DialogTutorialMaskShownAction(bool isActive);

    public static event DialogTutorialMaskShownAction OnDialogTutorialMaskShown;
    /// <summary>
    /// Raised with true when the weight decision is explained, and with false on every dismissal
    /// click, whether or not that explanation was showing.
    /// </summary>
    public delegate void ExplainWeightDecisionAction(bool startButtonAnimation);
    public static event ExplainWeightDecisionAction OnExplainWeightDecision;

    #endregion

    #region Inspector Variables

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static DialogTutorialMask Instance;

    [SerializeField] private Text maskText;
    [SerializeField] private GameObject maskDialog;
    [SerializeField] private GameObject mask;

    /// <summary>
    /// Enabled only for dialogs that must be clicked away; DialogTutorialMaskClicked disables it
    /// again. ShowDialog enables it only when activateBlur is true and never disables it.
    /// </summary>
    [SerializeField] private GameObject maskDialogCollider;

    #endregion

    #region Member Variables

    /// <summary>
    /// Set after the result text is shown, so the next screen change hides that dialog and brings
    /// the mask back.
    /// </summary>
    private bool hideIfNextScreenIsShown;
    
    private bool isTutorialStarted;
    private bool explainedTower;
    private bool explainedWeight;
    private bool explainedPowerUp;
    /// <summary>
    /// Taken from the finished totem and reset to None by the back button. It chooses between the
    /// win, lose and cancel texts.
    /// </summary>
    private AnimalPlayerSide.Side sideWhoWon;

    /// <summary>
    /// Set only by the power-up explanation, so only a click that dismisses it stops the bar
    /// animation and starts a new board.
    /// </summary>
    private bool waitingForClickAtPowerUpExplanation;

    #endregion

    #region Unity Messages

    /// <summary>
    /// Also subscribed to SortBordManager.OnHitWeightDecisionButton, so pressing the weight button
    /// dismisses the dialog just as a click on it does.
    /// </summary>
    public void DialogTutorialMaskClicked()
    {
        if (OnDialogTutorialMaskShown != null)
        {
            OnDialogTutorialMaskShown(false);  
        }
        maskDialog.SetActive(false);
        maskDialogCollider.SetActive(false);

        if (OnExplainWeightDecision != null)
        {
            OnExplainWeightDecision(false);
        }

        if (waitingForClickAtPowerUpExplanation)
        {
            // Cleared before the board is rebuilt, so a later click cannot call InitNewBoard a
            // second time.
            waitingForClickAtPowerUpExplanation = false;
            TotemPower.Instance.StopPowerBarAnimation();
            SortBordManager.Instance.InitNewBoard();
        }

        
    }


    public void AnimalAtWrongSideClicked()
    {
        maskDialog.SetActive(true);
        PlayRandomMaskSound();
        maskText.text = ScriptLocalization.Get("Tutorial.WrongSide");
        // Scheduled by method name, so renaming HideDialog silently breaks the timed hide.
        Invoke("HideDialog", 3.0f);
    }

    public void HideDialog()
    {
        // Cancelling the pending timed call means a manual hide cannot be followed three seconds
        // later by a hide of a dialog opened in the meantime.
        CancelInvoke("HideDialog");
        maskDialog.SetActive(false);
    }
    #endregion

    #region Private Methods

    private void Awake()
    {
        Instance = this;
    }


    /// <summary>
    /// Every subscription has a matching removal in OnDisable, so a disabled object receives no
    /// events.
    /// </summary>
    private void OnEnable()
    {
        GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
        TotemSlots.OnTotemFinishedAction += HandleOnTotemFinishedAction;
        BackButtonController.OnBackButtonPressed += HandleOnBackButtonPressed;
        ResultScreenManager.OnResultScreenEndAnimation += HandleOnResultScreenEndAnimation;
        SortBordManager.OnChooseWhereAnimalGoesTo += HandleOnChooseWhereAnimalGoesTo;
        SortBordManager.OnHitWeightDecisionButton += DialogTutorialMaskClicked;
        SortBordManager.OnPowerUpBarChanged += HandleOnPowerUpBarChanged;
        TotemSlots.OnPlaceFirstAnimalAtTotem += HandleOnPlaceFirstAnimalAtTotem;
    }


    private void OnDisable()
    {
        GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
        TotemSlots.OnTotemFinishedAction -= HandleOnTotemFinishedAction;
        BackButtonController.OnBackButtonPressed -= HandleOnBackButtonPressed;
        ResultScreenManager.OnResultScreenEndAnimation -= HandleOnResultScreenEndAnimation;
        SortBordManager.OnChooseWhereAnimalGoesTo -= HandleOnChooseWhereAnimalGoesTo;
        SortBordManager.OnHitWeightDecisionButton -= DialogTutorialMaskClicked;
        SortBordManager.OnPowerUpBarChanged -= HandleOnPowerUpBarChanged;
        TotemSlots.OnPlaceFirstAnimalAtTotem -= HandleOnPlaceFirstAnimalAtTotem;
    }


    /// <summary>
    /// Does nothing outside a started tutorial. Otherwise it shows the outcome text without the
    /// mask, then marks the tutorial as played in the save game and persists it.
    /// </summary>
    private void HandleOnResultScreenEndAnimation()
    {
        if (!isTutorialStarted)
        {
            return;
        }

        mask.SetActive(false);
        maskDialog.SetActive(true);
        PlayRandomMaskSound();
        // Left gives the win text and Right the lose text. Middle, or None after a back press,
        // gives the cancel text.
        if (sideWhoWon == AnimalPlayerSide.Side.Left)
        {
            maskText.text = ScriptLocalization.Get("Tutorial.Mask.Win");
        }
        if (sideWhoWon == AnimalPlayerSide.Side.Right)
        {
            maskText.text = ScriptLocalization.Get("Tutorial.Mask.Lose");
        }
        if (sideWhoWon == AnimalPlayerSide.Side.Middle|| sideWhoWon==AnimalPlayerSide.Side.None)
        {
            maskText.text = ScriptLocalization.Get("Tutorial.Mask.Cancel");
        }
        
        GameState.Instance.CurrentSaveGame.IsTutorialPlayed = true;
        GameState.Instance.UpdateGameState();

        hideIfNextScreenIsShown = true;
    }


    private void HandleOnBackButtonPressed()
    {
        sideWhoWon = AnimalPlayerSide.Side.None;
    }


    private void HandleOnTotemFinishedAction(AnimalPlayerSide.Side side, int totemCount, List<int> animalWeights)
    {
        sideWhoWon = side;
    }


    /// <summary>
    /// Runs on every screen change. Pending HideDialog and SetMaskForMatchGame calls are cancelled
    /// first, so a timed wrong-side hint cannot close a dialog that the new screen opens, nor the
    /// playground text open on a screen after the match screen.
    /// </summary>
    private void HandleOnGameScreenChanged(GameState.GameScreen currentScreen)
    {
        CancelInvoke("HideDialog");
        CancelInvoke("SetMaskForMatchGame");

        // Undoes the result-screen state only once, on the first screen change after the result
        // text.
        if (hideIfNextScreenIsShown)
        {
            maskDialog.SetActive(false);
            mask.SetActive(true);
            hideIfNextScreenIsShown = false;
        }

        if (currentScreen == GameState.GameScreen.Menu)
        {
            isTutorialStarted = false;
        }

        if (currentScreen == GameState.GameScreen.MatchGame)
        {
            isTutorialStarted = true;
        }

        // The result text comes later, from the result animation event, so only Result keeps the
        // dialog state untouched here.
        if (currentScreen != GameState.GameScreen.Result)
        {
            maskDialog.SetActive(false);
            mask.SetActive(true);
        }
        // Listeners are told the dialog closed on every change, before the branches below may
        // raise true again for the new screen.
        if (OnDialogTutorialMaskShown != null)
        {
            OnDialogTutorialMaskShown(false);    
        }
        

        if (currentScreen == GameState.GameScreen.ChooseTribe)
        {
            maskDialog.SetActive(true);
            PlayRandomMaskSound();
            maskText.text = ScriptLocalization.Get("Tutorial.Intro");
            isTutorialStarted = true;
        }
        
        // Delayed by one second, so the playground text appears after the match screen has
        // started. A screen change within that second cancels it above.
        if (currentScreen == GameState.GameScreen.MatchGame)
        {
            Invoke("SetMaskForMatchGame",1.0f);
        }
        
       

        // The weight game starts only once its dialog is clicked away, so entering it starts the
        // tutorial, also from the menu.
        if (currentScreen == GameState.GameScreen.WeightGame)
        {
            isTutorialStarted = true;
            if (OnDialogTutorialMaskShown != null)
            {
                OnDialogTutorialMaskShown(true);    
            }
            maskDialogCollider.SetActive(true);
            maskDialog.SetActive(true);
            PlayRandomMaskSound();
            maskText.text = ScriptLocalization.Get("Tutorial.Weight");
        }

        
        
        // The intro and weight screens start the tutorial above. For a screen reached outside the
        // tutorial the dialog is hidden here, so only WaitingScreen depends on isTutorialStarted.
        if (!isTutorialStarted)
        {
            maskDialog.SetActive(false);
            return;
        }

        // Hides the mask so the intro text for the waiting screen stands alone. Reached only with
        // isTutorialStarted true.
        if (currentScreen == GameState.GameScreen.WaitingScreen)
        {
            mask.SetActive(false);
            maskDialog.SetActive(true);
            PlayRandomMaskSound();
            maskText.text = ScriptLocalization.Get("Tutorial.Mask.Intro");
        }
    }


    /// <summary>
    /// Called by name from HandleOnGameScreenChanged and cancelled there on the next screen change,
    /// so its name must match those strings.
    /// </summary>
    private void SetMaskForMatchGame()
    {
        if (OnDialogTutorialMaskShown != null)
        {
            OnDialogTutorialMaskShown(true);    
        }
        maskDialogCollider.SetActive(true);
        maskDialog.SetActive(true);
        PlayRandomMaskSound();
        maskText.text = ScriptLocalization.Get("Tutorial.Playground");

    }


    private void HandleOnChooseWhereAnimalGoesTo()
    {
        if (explainedWeight)
        {
            return;
        }

        // Checked after explainedWeight and before setting it, so outside SinglePlayerGame the
        // explanation stays pending for the next single-player game.
        if (GameState.Instance.CurrentScreen != GameState.GameScreen.SinglePlayerGame)
        {
            return;
        }
        explainedWeight = true;
        
        mask.SetActive(false);
        maskDialog.SetActive(true);
        PlayRandomMaskSound();
        maskText.text = ScriptLocalization.Get("Tutorial.WeightDecision");

        if (OnExplainWeightDecision != null)
        {
            OnExplainWeightDecision(true);
        }
    }

    private void HandleOnPowerUpBarChanged()
    {
        if (explainedPowerUp)
        {
            return;
        }
        // Bar changes during the weight game are ignored without setting the flag, so the
        // explanation still comes in a later game.
        if (GameState.Instance.CurrentScreen == GameState.GameScreen.WeightGame)
        {
            return;
        }

        explainedPowerUp = true;
        waitingForClickAtPowerUpExplanation = true;

        mask.SetActive(false);
        maskDialog.SetActive(true);
        PlayRandomMaskSound();
        maskDialogCollider.SetActive(true);
        maskText.text = ScriptLocalization.Get("Tutorial.PowerUp");
        if (OnDialogTutorialMaskShown != null)
        {
            OnDialogTutorialMaskShown(true);    
        }
        // The animation is stopped in DialogTutorialMaskClicked once this dialog is clicked away.
        TotemPower.Instance.StartPowerBarAnimation();

    }

    private void PlayRandomMaskSound()
    {
        SoundController.Instance.PlayRandomMaskSound();
    }

    

    /// <summary>
    /// Shows the tower text once, keeping the mask on, and neither enables the collider nor raises
    /// OnDialogTutorialMaskShown.
    /// </summary>
    private void HandleOnPlaceFirstAnimalAtTotem()
    {

        if (explainedTower)
        {
            return;
        }
        explainedTower = true;
        mask.SetActive(true);
        maskDialog.SetActive(true);
        PlayRandomMaskSound();
        maskText.text = ScriptLocalization.Get("Tutorial.Tower");
    }

    /// <summary>
    /// dialogText is a localization key, not the text that is displayed.
    /// </summary>
    public void ShowDialog(string dialogText, bool activateBlur)
    {
        mask.SetActive(true);
        maskDialog.SetActive(true);
        PlayRandomMaskSound();
        maskText.text = ScriptLocalization.Get(dialogText);
        if (activateBlur)
        {
            maskDialogCollider.SetActive(true);
        }
    }

    /// <summary>
    /// Returns true on every screen except WeightGame, so callers wait for the tower explanation
    /// only there.
    /// </summary>
    public bool HasExplainedTower()
    {
        if (GameState.Instance.CurrentScreen == GameState.GameScreen.WeightGame)
        {
            return explainedTower;
        }
        return true;
    }

    /// <summary>
    /// Returns true on every screen except SinglePlayerGame; there it reports whether the weight
    /// decision was explained.
    /// </summary>
    public bool HasExplainedWeight()
    {
        if (GameState.Instance.CurrentScreen == GameState.GameScreen.SinglePlayerGame)
        {
            return explainedWeight;
        }
        return true;
    }

    public bool HasExplainedPowerUp()
    {
        if (GameState.Instance.CurrentScreen == GameState.GameScreen.SinglePlayerGame)
        {
            return explainedPowerUp;
        }
        return true;
    }

    public bool TutorialTextIsShown()
    {
        // activeSelf reads the object's own flag, so this is true even when a parent is inactive.
        return maskDialog.activeSelf;
    }

    /// <summary>
    /// Clears only the one-shot flags. isTutorialStarted is left to the screen-change handler.
    /// </summary>
    public void StartTutorial()
    {
        explainedTower = false;
        explainedWeight = false;
        explainedPowerUp = false;
    }
    #endregion
}
