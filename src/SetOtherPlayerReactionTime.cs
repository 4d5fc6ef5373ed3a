/*
 * Fills the Text with the opponent's CurrentLevel, or "-" while no opponent is known. It rewrites
 * the Text from each arrival or update package through the same handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetOtherPlayerReactionTime : MonoBehaviour {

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
