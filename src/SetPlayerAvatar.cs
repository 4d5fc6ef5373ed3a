/*
 * Loads the local player's avatar into the assigned Image or, failing that, the SpriteRenderer.
 * This happens on enable and again each time GooglePlayMultiplayerManager raises OnConnected.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerAvatar : MonoBehaviour {

    [SerializeField] private Image image;
    [SerializeField] private SpriteRenderer spriteRenderer;

    void OnEnable() {
        OnPlayerConnected();
        GooglePlayMultiplayerManager.OnConnected += OnPlayerConnected;
    }

    void OnDisable() {
        GooglePlayMultiplayerManager.OnConnected -= OnPlayerConnected;
    }

    private void OnPlayerConnected() {
        // Before GameState or its Player exists, nothing is loaded; the next OnConnected event
        // retries.
        if (GameState.Instance != null && GameState.Instance.Player != null) {
            if (image != null) {
                StartCoroutine(Helpers.LoadImage(image, GameState.Instance.Player.AvatarUrl, GameState.Instance.Player.CurrentTeam));
            } else if (spriteRenderer != null) {
                StartCoroutine(Helpers.LoadImage(spriteRenderer, GameState.Instance.Player.AvatarUrl, GameState.Instance.Player.CurrentTeam));
            }
        }
    }
}
