/*
 * Shows the opponent's avatar on whichever target is assigned, preferring the UI Image over the
 * SpriteRenderer. On enable, if an opponent with a non-empty avatar URL is known, the image is
 * loaded by a Helpers.LoadImage coroutine, passing the opponent's team. Otherwise a bot icon from
 * Resources is shown. After that, both the new-player and player-updated events reload the avatar
 * through one handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetOtherPlayerAvatar : MonoBehaviour {

    [SerializeField] private Image image;
    [SerializeField] private SpriteRenderer spriteRenderer;

    void OnEnable() {
        if (GameState.Instance.OtherPlayer != null && !string.IsNullOrEmpty(GameState.Instance.OtherPlayer.AvatarUrl)) {
            if (image != null) {
                StartCoroutine(Helpers.LoadImage(image, GameState.Instance.OtherPlayer.AvatarUrl, GameState.Instance.OtherPlayer.CurrentTeam));
            } else if (spriteRenderer != null) {
                StartCoroutine(Helpers.LoadImage(spriteRenderer, GameState.Instance.OtherPlayer.AvatarUrl, GameState.Instance.OtherPlayer.CurrentTeam));
            }
        } else if (image != null) {
            // The fallback icon is for the team opposite the local player: Bots/iconAvatarNative
            // when CurrentTeam is Maya, otherwise Bots/iconAvatarMaya.
            image.sprite = Resources.Load<Sprite>("Bots/" + (GameState.Instance.CurrentTeam == GameState.Team.Maya ? "iconAvatarNative" : "iconAvatarMaya"));
        } else if (spriteRenderer != null) {
            spriteRenderer.sprite = Resources.Load<Sprite>("Bots/" + (GameState.Instance.CurrentTeam == GameState.Team.Maya ? "iconAvatarNative" : "iconAvatarMaya"));
        }

        GameState.OnNewPlayerArrived += HandleOnNewPlayerArrived;
        GameState.OnOtherPlayerUpdated += HandleOnNewPlayerArrived;
    }

    void OnDisable() {
        GameState.OnNewPlayerArrived -= HandleOnNewPlayerArrived;
        GameState.OnOtherPlayerUpdated -= HandleOnNewPlayerArrived;
    }

    private void HandleOnNewPlayerArrived(MultiplayerInitPackage data) {
        // An empty URL leaves whatever sprite is already shown, such as the bot icon, rather than
        // clearing it.
        if (!string.IsNullOrEmpty(data.AvatarUrl)) {
            if (image != null) {
                StartCoroutine(Helpers.LoadImage(image, data.AvatarUrl, data.CurrentTeam));
            } else if (spriteRenderer != null) {
                StartCoroutine(Helpers.LoadImage(spriteRenderer, data.AvatarUrl, data.CurrentTeam));
            }
        }
    }
}
