/*
 * Writes "-" into the Text on enable and again on every GameState change, without reading the save
 * data it receives.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerReactionTime : MonoBehaviour {

    [SerializeField] private Text time;

    void OnEnable() {
        time.text = "-";
        GameState.OnGameStateChanged += HandleOnGameStateChanged;
    }

    void OnDisable() {
        GameState.OnGameStateChanged -= HandleOnGameStateChanged;
    }

    private void HandleOnGameStateChanged(SaveGame saveGame) {
        time.text = "-";
    }
}
