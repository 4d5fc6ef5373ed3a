/*
 * Shows the opponent's first name, or the localized "Search.Opponent" placeholder while no
 * opponent is known. It updates whenever a player arrives or is updated.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SetOtherPlayerName : MonoBehaviour {

    [SerializeField] private Text name;

    void OnEnable() {
        if (GameState.Instance.OtherPlayer != null) {
            // Only the text before the first space is kept; a name with no space is shown whole,
            // and a name starting with a space shows as empty.
            name.text = GameState.Instance.OtherPlayer.PlayerName.Split(' ')[0];
        } else {
            name.text = ScriptLocalization.Get("Search.Opponent");
        }

        GameState.OnNewPlayerArrived += HandleOnNewPlayerArrived;
        GameState.OnOtherPlayerUpdated += HandleOnNewPlayerArrived;
    }

    void OnDisable() {
        GameState.OnNewPlayerArrived -= HandleOnNewPlayerArrived;
        GameState.OnOtherPlayerUpdated -= HandleOnNewPlayerArrived;
    }

    private void HandleOnNewPlayerArrived(MultiplayerInitPackage data) {
        name.text = data.PlayerName.Split(' ')[0];
    }
}
