/*
 * Shows the opponent's level as text, or "-" while no opponent is known. Both the arrival and the
 * update events share one handler, which rewrites the text from the incoming package.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetOtherPlayerLevel : MonoBehaviour {

    [SerializeField] private Text level;

    void OnEnable() {
        if (GameState.Instance.OtherPlayer != null) {
            level.text = GameState.Instance.OtherPlayer.CurrentLevel.ToString();
        } else {
            level.text = "-";
        }

        GameState.OnNewPlayerArrived += HandleOnNewPlayerArrived;
        GameState.OnOtherPlayerUpdated += HandleOnNewPlayerArrived;
    }

    void OnDisable() {
        GameState.OnNewPlayerArrived -= HandleOnNewPlayerArrived;
        GameState.OnOtherPlayerUpdated -= HandleOnNewPlayerArrived;
    }

    private void HandleOnNewPlayerArrived(MultiplayerInitPackage data) {
        level.text = data.CurrentLevel.ToString();
    }
}
