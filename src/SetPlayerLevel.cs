/*
 * Shows the local player's level on enable and rewrites it from the save data on each GameState
 * change.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerLevel : MonoBehaviour {

    [SerializeField] private Text level;

    void OnEnable() {
        level.text = GameState.Instance.CurrentLevel.ToString();
        GameState.OnGameStateChanged += HandleOnGameStateChanged;
    }

    void OnDisable() {
        GameState.OnGameStateChanged -= HandleOnGameStateChanged;
    }

    private void HandleOnGameStateChanged(SaveGame saveGame) {
        level.text = saveGame.CurrentLevel.ToString();
    }
}
