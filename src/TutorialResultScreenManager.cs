/*
 * Shows the end-of-tutorial result dialog and sends the player on to the next step. It opens when
 * a board raises DefaultBoard.TutorialFinished, taking the screen that was current at that moment
 * as the source. A coroutine then fills the dialog for a finished match game or weight game. Each
 * button action and the back button hide the dialog, raise OnTutorialResultScreenOpened(false) and
 * hand control to GooglePlayMultiplayerManager. Static events let other objects react to the
 * screen opening, to each tutorial game finishing and to the single player start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialResultScreenManager : MonoBehaviour {
    [SerializeField]
    private GameObject     dialog;
    [SerializeField]
    private Text           resultText;
    [SerializeField]
    private Button         startWeightGameButton;
    [SerializeField]
    private Button         goToMainMenuButton;
    [SerializeField]
    private Button         goToSinglePlayerButton;
    [SerializeField]
    private PlayerDetailInOut buttonsPlayerDetailInOut;

    private GameState.GameScreen currentFromScreen;

    public delegate void MatchGameFinishedAction();
    public static event MatchGameFinishedAction OnMatchGameFinished;

    public delegate void
        TutorialResultScreenOpenedAction(bool isOpen);
    public static event TutorialResultScreenOpenedAction
        OnTutorialResultScreenOpened;

    public delegate void WeightGameFinishedTotemAnimationAction();

    public static event WeightGameFinishedTotemAnimationAction
        OnWeightGameFinishedTotemAnimation;
    public delegate void WeightGameFinishedAction();
    public static event WeightGameFinishedAction OnWeightGameFinished;

    public delegate void TutorialSinglePlayerGameStartAction();
    public static event TutorialSinglePlayerGameStartAction
        OnTutorialSinglePlayerGameStart;

    public void OpenScreen(GameState.GameScreen fromScreen) {
        if (OnTutorialResultScreenOpened != null) {
            OnTutorialResultScreenOpened(true);
        }

        currentFromScreen = fromScreen;

        // The totem animation event fires only when the weight game was current, so this check
        // must run before CurrentScreen is overwritten with TutorialResult below.
        if (GameState.Instance.CurrentScreen
                == GameState.GameScreen.WeightGame
            && OnWeightGameFinishedTotemAnimation != null) {
            OnWeightGameFinishedTotemAnimation();
        }

        GameState.Instance.CurrentScreen
            = GameState.GameScreen.TutorialResult;

        // For MatchGame and WeightGame the coroutine replaces this text on its first step; for any
        // other source screen this text stays and the dialog remains hidden after ResetDialog.
        resultText.text = I2.Loc.ScriptLocalization.Get("Tutorial.Result");

        StartCoroutine(PlayAnimateResultScreen(fromScreen));
    }

    /// <summary>
    /// Every action raises OnTutorialResultScreenOpened(false) first, so listeners see the screen
    /// close before control moves on.
    /// </summary>
    public void ActionCloseScreen() {
        if (OnTutorialResultScreenOpened != null) {
            OnTutorialResultScreenOpened(false);
        }

        // Stops a weight-game coroutine still in its 1.5 s wait, which would otherwise move the
        // totem and show the dialog again after closing.
        StopAllCoroutines();

        dialog.SetActive(false);

        GooglePlayMultiplayerManager.Instance.OpenMainMenu();
    }

    public void ActionStartMatchGame() {
        if (OnTutorialResultScreenOpened != null) {
            OnTutorialResultScreenOpened(false);
        }

        dialog.SetActive(false);

        GooglePlayMultiplayerManager.Instance.StartMatchGame();
    }

    public void ActionStartWeightGame() {
        if (OnTutorialResultScreenOpened != null) {
            OnTutorialResultScreenOpened(false);
        }

        dialog.SetActive(false);

        GooglePlayMultiplayerManager.Instance.StartWeightGame();
    }

    public void ActionStartSinglePlayerGame() {
        if (OnTutorialResultScreenOpened != null) {
            OnTutorialResultScreenOpened(false);
        }

        // Only the single player path also raises OnTutorialSinglePlayerGameStart, before the
        // dialog is hidden.
        if (OnTutorialSinglePlayerGameStart != null) {
            OnTutorialSinglePlayerGameStart();
        }

        dialog.SetActive(false);

        GooglePlayMultiplayerManager.Instance.CreateAIMultiplayer(1);
    }

    /// <summary>
    /// Subscriptions exist only while enabled, so a disabled manager does not react to
    /// TutorialFinished or the back button.
    /// </summary>
    private void OnEnable() {
        DefaultBoard.TutorialFinished += OnTutorialFinished;
        BackButtonController.OnBackButtonPressed
            += HandleOnBackButtonPressed;
    }

    private void OnDisable() {
        DefaultBoard.TutorialFinished -= OnTutorialFinished;
        BackButtonController.OnBackButtonPressed
            -= HandleOnBackButtonPressed;
    }

    private void HandleOnBackButtonPressed() {
        // The back button is shared, so it closes this dialog only while the result screen is the
        // current screen.
        if (GameState.Instance.CurrentScreen
            == GameState.GameScreen.TutorialResult) {
            ActionCloseScreen();
        }
    }

    private void OnTutorialFinished() {
        // CurrentScreen is still the game screen that just finished, for example WeightGame, and
        // that value selects the branch in PlayAnimateResultScreen.
        OpenScreen(GameState.Instance.CurrentScreen);
    }

    /// <summary>
    /// Hides the dialog and every choice button, so each branch below turns on only its own button.
    /// </summary>
    private void ResetDialog() {
        dialog.SetActive(false);
        goToSinglePlayerButton.gameObject.SetActive(false);
        startWeightGameButton.gameObject.SetActive(false);
        goToMainMenuButton.gameObject.SetActive(false);
    }

    private IEnumerator PlayAnimateResultScreen(
        GameState.GameScreen fromScreen) {
        ResetDialog();

        switch (fromScreen) {
        case GameState.GameScreen.MatchGame:
            if (OnMatchGameFinished != null) {
                OnMatchGameFinished();
            }

            resultText.text
                = I2.Loc.ScriptLocalization.Get(
                    "Tutorial.MatchGame.Finished");
            // After a match game only the weight game button is offered.
            startWeightGameButton.gameObject.SetActive(true);
            dialog.SetActive(true);

            buttonsPlayerDetailInOut.AnimateIn();

            AnalyticsController.Instance.LogEvent("FinishTutorialMatchGame");

            break;
        case GameState.GameScreen.WeightGame:
            resultText.text
                = I2.Loc.ScriptLocalization.Get(
                    "Tutorial.WeightGame.Finished");

            GameState.Instance.CurrentTotemPosition
                = GameState.TotemPosition.ResultMiddle;

            // The totem stays 1.5 s in the result-middle position before OnWeightGameFinished
            // fires and it moves to the challenge position; the dialog appears only after this
            // pause.
            yield return new WaitForSeconds(1.5f);

            if (OnWeightGameFinished != null) {
                OnWeightGameFinished();
            }

            GameState.Instance.CurrentTotemPosition
                = GameState.TotemPosition.Challenge;

            // After a weight game only the single player button is offered.
            goToSinglePlayerButton.gameObject.SetActive(true);
            dialog.SetActive(true);

            buttonsPlayerDetailInOut.AnimateIn();

            AnalyticsController.Instance.LogEvent("FinishTutorialWeightGame");

            break;
        }

        yield break;
    }
}
