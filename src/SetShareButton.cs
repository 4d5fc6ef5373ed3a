/*
 * Shows the button only on the NetworkChallengeChallenger screen and hides it on every other
 * screen. It reacts only to screen changes after it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetShareButton : MonoBehaviour {

    [SerializeField] private Button button;

    void OnEnable() {
        GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
    }

    void OnDisable() {
        GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
    }

    private void HandleOnGameScreenChanged(GameState.GameScreen currentScreen) {
        if (currentScreen != GameState.GameScreen.NetworkChallengeChallenger) {
            button.gameObject.SetActive(false);
        } else {
            button.gameObject.SetActive(true);
        }
    }
}
