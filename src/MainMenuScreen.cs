/*
 * Drives the main menu's connection-dependent buttons and labels. OnEnable picks the online or
 * offline layout from the current Google Play connection, then follows connect and disconnect
 * events until disabled. In the offline layout the buttons in OfflineButtons become
 * non-interactive and faded, and the connect button is shown. Localize rewrites three button
 * labels with spaces turned into line breaks, and runs again on every localization change.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class MainMenuScreen : MonoBehaviour
{
    public delegate void ShowLoginBarAction();

    /// <summary>
    /// Raised only when the player connects while the menu shows its offline layout.
    /// </summary>
    public static event ShowLoginBarAction OnShowLoginBar;

    [SerializeField]
    private Text TextOfflineModeButton;

    [SerializeField]
    private Text TextBattleFriends;

    [SerializeField]
    private Text TextInviteFriends;

    [SerializeField]
    private Button[] OfflineButtons;

    [SerializeField]
    private Button ConnectButton;

    [SerializeField]
    private GameObject ConnectSpinner;

    private bool isInOfflineMode = false;

    public void ActionConnect()
    {
        // With no network the tap does nothing; otherwise the connection is disconnected,
        // reconnected and the spinner shown until the layout changes.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        SA_Singleton<GooglePlayConnection>.instance.disconnect();
        SA_Singleton<GooglePlayConnection>.instance.connect();
        this.ConnectSpinner.SetActive(true);
    }

    void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so language changes relabel the buttons
        // even while the menu is disabled.
        LocalizationManager.OnLocalizeEvent += this.Localize;
    }
    void OnEnable()
    {
        this.ConnectSpinner.SetActive(false);
        // Both are reset before a layout is chosen, so a spinner or connect button from an earlier
        // visit does not carry over.
        this.ConnectButton.gameObject.SetActive(false);

        GooglePlayConnection.ActionPlayerConnected += EnableOnlineButtons;
        GooglePlayConnection.ActionPlayerDisconnected += DisableOnlineButtons;
        // The online layout needs both the connected state and the multiplayer manager's connected
        // flag.
        if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED && GooglePlayMultiplayerManager.Instance.IsPlayerConnected)
        {
            this.EnableOnlineButtons();
        }
        else
        {
            this.DisableOnlineButtons();
        }

        this.Localize();
    }

    void OnDisable()
    {
        GooglePlayConnection.ActionPlayerConnected -= EnableOnlineButtons;
        GooglePlayConnection.ActionPlayerDisconnected -= DisableOnlineButtons;
    }

    void OnDestroy()
    {
        LocalizationManager.OnLocalizeEvent -= this.Localize;
    }

    void Localize()
    {
        string battleFriendsText = ScriptLocalization.Get("Button.BattleFriends");
        // Every space becomes a line break, so a two-word label shows on two lines.
        battleFriendsText = battleFriendsText.Replace(" ", System.Environment.NewLine);
        this.TextBattleFriends.text = battleFriendsText;

        string offlineText = ScriptLocalization.Get("Button.OfflineMode");
        offlineText = offlineText.Replace(" ", System.Environment.NewLine);
        this.TextOfflineModeButton.text = offlineText;

        string inviteFriendsText = ScriptLocalization.Get("Button.InviteFriends");
        inviteFriendsText = inviteFriendsText.Replace(" ", System.Environment.NewLine);
        this.TextInviteFriends.text = inviteFriendsText;
    }

    void EnableOnlineButtons()
    {
        // OnShowLoginBar fires only on a change from the offline layout to the online one.
        if (this.isInOfflineMode && OnShowLoginBar != null)
        {
            OnShowLoginBar();
        }
        this.isInOfflineMode = false;

        foreach (Button button in this.OfflineButtons)
        {
            button.interactable = true;
            CanvasGroup canvasGroup = button.GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                // The group alpha copies the alpha of the button's normal tint, so children fade
                // along with the button.
                canvasGroup.alpha = button.colors.normalColor.a;
            }
        }

        this.ConnectButton.gameObject.SetActive(false);
    }

    void DisableOnlineButtons()
    {
        this.isInOfflineMode = true;

        foreach (Button button in this.OfflineButtons)
        {
            button.interactable = false;

            CanvasGroup canvasGroup = button.GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                // Same as above but with the disabled tint's alpha, dimming the whole button.
                canvasGroup.alpha = button.colors.disabledColor.a;
            }
        }

        this.ConnectButton.gameObject.SetActive(true);
    }
}
