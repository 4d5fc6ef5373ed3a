/*
 * Shows the avatar and its background only on the three network multiplayer screens, hiding them
 * on every other screen. It also swaps the background to the team on this component's side when
 * sides change. Nothing is applied on enable, so both wait for the first GameScreen or sides
 * event.
 */
using UnityEngine;

public class SetPlayerSideAvatar : MonoBehaviour {

    public SpriteRenderer AvatarBackground;
    public Sprite AvatarBackgroundMaya;
    public Sprite AvatarBackgroundNative;
    public GameObject Avatar;
    public AnimalPlayerSide.Side CurrentSide;

    void OnEnable() {
        GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
        GameState.OnSidesChanged += HandleOnSidesChanged;
    }

    void OnDisable() {
        GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
        GameState.OnSidesChanged -= HandleOnSidesChanged;
    }

    private void HandleOnSidesChanged(GameState.Team leftTeam, GameState.Team rightTeam) {
        // Only Left and Right are handled; a Middle avatar keeps its background on side changes.
        if (CurrentSide == AnimalPlayerSide.Side.Left) {
            if (leftTeam == GameState.Team.Maya) {
                AvatarBackground.sprite = AvatarBackgroundMaya;
            }
            if (leftTeam == GameState.Team.Native) {
                AvatarBackground.sprite = AvatarBackgroundNative;
            }
        }

        if (CurrentSide == AnimalPlayerSide.Side.Right) {
            if (rightTeam == GameState.Team.Maya) {
                AvatarBackground.sprite = AvatarBackgroundMaya;
            }
            if (rightTeam == GameState.Team.Native) {
                AvatarBackground.sprite = AvatarBackgroundNative;
            }
        }
    }

    private void HandleOnGameScreenChanged(GameState.GameScreen currentScreen) {
        // Both are hidden first and re-shown only for the network screens, so any other screen,
        // including future ones, leaves them hidden.
        Avatar.SetActive(false);
        AvatarBackground.gameObject.SetActive(false);

        if (currentScreen == GameState.GameScreen.NetworkRealTimeMultiplayer ||
            currentScreen == GameState.GameScreen.NetworkChallengeChallenger ||
            currentScreen == GameState.GameScreen.NetworkChallengeChallenged) {

            Avatar.SetActive(true);
            AvatarBackground.gameObject.SetActive(true);
        }
    }
}
