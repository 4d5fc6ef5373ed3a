/*
 * Shows the first word of the local player's name once on enable; without a Player the text is
 * left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerName : MonoBehaviour {
    [SerializeField] private Text name;

    void OnEnable() {
        if (GameState.Instance.Player != null) {
            name.text = GameState.Instance.Player.PlayerName.Split(' ')[0];
        }
    }
}
