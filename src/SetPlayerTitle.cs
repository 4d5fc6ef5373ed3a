/*
 * Sets a localized title from a player's level and team, once on enable. The left side uses the
 * local player and the right side uses the opponent, showing an empty string when there is none. A
 * Middle side, or Left without a Player, leaves the text untouched.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerTitle : MonoBehaviour {

    [SerializeField] private Text playerTitle;
    [SerializeField] private AnimalPlayerSide.Side currentSide;

    void OnEnable() {
        if (currentSide == AnimalPlayerSide.Side.Left && GameState.Instance.Player != null) {
            int level = GameState.Instance.Player.CurrentLevel;
            // The level is clamped to 0..5 before indexing, so level 9 uses entry 5 and a negative
            // level uses entry 0. The team enum is appended by its name, giving keys like
            // "<title>.Maya".
            playerTitle.text = ScriptLocalization.Get(PlayerTitles.PlayerTitle[Mathf.Clamp(level, 0, 5)] + "." + GameState.Instance.Player.CurrentTeam);
        }
        if (currentSide == AnimalPlayerSide.Side.Right) {
            if (GameState.Instance.OtherPlayer != null) {
                int level = GameState.Instance.OtherPlayer.CurrentLevel;
                playerTitle.text = ScriptLocalization.Get(PlayerTitles.PlayerTitle[Mathf.Clamp(level, 0, 5)] + "." + GameState.Instance.OtherPlayer.CurrentTeam);
            } else {
                playerTitle.text = string.Empty;
            }
        }
    }
}
