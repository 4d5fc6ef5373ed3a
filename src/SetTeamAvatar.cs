/*
 * Swaps the progress-bar and avatar backgrounds to the team stored in the save data. It does this
 * on GameState changes and on saved-game loads from GoogleSavedGames, both handled by the same
 * method. Nothing is applied on enable, so the sprites wait for the first of these events.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetTeamAvatar : MonoBehaviour {
    public Image ProgressBackground;
    public Image AvatarBackground;
    public Sprite ProgressBackgroundMaya;
    public Sprite ProgressBackgroundNative;
    public Sprite AvatarMaya;
    public Sprite AvatarNative;

    void OnEnable() {
        GameState.OnGameStateChanged += HandleOnGameStateChanged;
        GoogleSavedGames.OnSaveGameLoaded += HandleOnGameStateChanged;
    }

    void OnDisable() {
        GameState.OnGameStateChanged -= HandleOnGameStateChanged;
        GoogleSavedGames.OnSaveGameLoaded -= HandleOnGameStateChanged;
    }

    private void HandleOnGameStateChanged(SaveGame saveGame) {
        // A team other than Native or Maya leaves both sprites as they were.
        if (saveGame.CurrentTeam == GameState.Team.Native) {
            ProgressBackground.sprite = ProgressBackgroundNative;
            AvatarBackground.sprite = AvatarNative;
        }

        if (saveGame.CurrentTeam == GameState.Team.Maya) {
            ProgressBackground.sprite = ProgressBackgroundMaya;
            AvatarBackground.sprite = AvatarMaya;
        }
    }
}
