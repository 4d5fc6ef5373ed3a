using UnityEngine;
using UnityEngine.UI;

public class SetOtherPlayerLevel : MonoBehaviour {

    [SerializeField] private Text level;

    /// <summary>
    /// "-" stands in until an opponent is known; later arrivals or updates overwrite it.
    /// </summary>
    void OnEnable() {
        if (GameState.Instance.OtherPlayer != null) {
            level.text = GameState.Instance.OtherPlayer.CurrentLevel.ToString();
        } else {
            level.text = "-";
        }

        GameState.OnNewPlayerArrived += new GameState.NewPlayerArrivedAction(HandleOnNewPlayerArrived);
        GameState.OnOtherPlayerUpdated += new GameState.OtherPlayerUpdatedAction(HandleOnNewPlayerArrived);
    }

    void OnDisable() {
        GameState.OnNewPlayerArrived -= new GameState.NewPlayerArrivedAction(HandleOnNewPlayerArrived);
        GameState.OnOtherPlayerUpdated -= new GameState.OtherPlayerUpdatedAction(HandleOnNewPlayerArrived);
    }

    private void HandleOnNewPlayerArrived(MultiplayerInitPackage data) {
        level.text = data.CurrentLevel.ToString();
    }
}
