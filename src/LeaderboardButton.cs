/*
 * Keeps the leaderboard button disabled until the save game has loaded and the player is connected
 * to Google Play, following connection and save-load events while enabled. The canvas group alpha
 * is copied from the button's normal or disabled colour, so the whole group fades with the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardButton : MonoBehaviour
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private CanvasGroup canvasGroup;

    private void Awake()
    {
        this.button.interactable = false;
    }

    void OnEnable()
    {
        this.button.interactable = false;

        // Reads the save that is already present, since its load event may have fired before this
        // subscription.
        if (GameState.Instance != null)
        {
            HandleOnSaveGameLoaded(GameState.Instance.CurrentSaveGame);
        }

        GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        GooglePlayConnection.ActionPlayerConnected += EnableButton;
        GooglePlayConnection.ActionPlayerDisconnected += DisableButton;
    }

    void OnDisable()
    {
        GooglePlayConnection.ActionPlayerConnected -= EnableButton;
        GooglePlayConnection.ActionPlayerDisconnected -= DisableButton;
        GoogleSavedGames.OnSaveGameLoaded -= HandleOnSaveGameLoaded;

        StopAllCoroutines();
    }

    void EnableButton()
    {
        // A connection before the save game has loaded leaves the button disabled.
        if (!GameState.Instance.CurrentSaveGame.IsLoaded)
            return;
        this.button.interactable = true;
        this.canvasGroup.alpha = this.button.colors.normalColor.a;
    }
    void DisableButton()
    {
        this.button.interactable = false;
        this.canvasGroup.alpha = this.button.colors.disabledColor.a;
    }

    /// <summary>
    /// An unloaded save changes nothing; a loaded save enables or disables the button by the
    /// current connection state.
    /// </summary>
    private void HandleOnSaveGameLoaded(SaveGame saveGame)
    {
        if (saveGame.IsLoaded == false)
            return;

        if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
        {
            EnableButton();
        }
        else
        {
            DisableButton();
        }
    }
}
