/*
 * Shows the player's progress in the current league round: a fill bar of points over the points
 * needed to rank up, a "points / needed" text and a localized level title. It slides the player
 * detail panel in and out on screen changes, save loads and point changes, and animates the bar
 * with iTween while a particle effect follows the fill edge. isShown tracks whether the panel is
 * in, tempCurrentPointsInThisRound holds the last points value handled, and fillAmountFx holds the
 * running effect. Point, screen and result handlers return early while the player is not
 * connected.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;

public class LeagueProgressManager : MonoBehaviour
{
    public delegate void AnimateInPlayerDetailsAction();
    public delegate void AnimateOutPlayerDetailsAction();

    public static event AnimateInPlayerDetailsAction OnAnimateInPlayerDetails;
    public static event AnimateOutPlayerDetailsAction OnAnimateOutPlayerDetails;

    public Image CurrentPointsInThisRoundFillSprite;
    public Text CurrentPointsInThisRoundText;
    public Text CurrentLevelText;

    [SerializeField]
    PlayerDetailInOut playerDetailInOut;
    [SerializeField]
    Canvas canvas;

    bool isShown = false;
    /// <summary>
    /// A value of -1 means no points have been handled yet.
    /// </summary>
    int tempCurrentPointsInThisRound = -1;
    /// <summary>
    /// Created by InitProgress and kept while it exists, so only one fill animation runs at a time.
    /// </summary>
    GameObject fillAmountFx = null;
    GameObject fillAmountFxResource;

    void OnEnable()
    {
        GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        GameState.OnGameStateChanged += HandleOnGameStateChanged;

        GameState.OnPointsChanged += HandleOnPointsChanged;
        GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
        MainMenuScreen.OnShowLoginBar += HandleOnShowLoginBar;
    }

    void OnDisable()
    {
        GoogleSavedGames.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        GameState.OnGameStateChanged -= HandleOnGameStateChanged;

        GameState.OnPointsChanged -= HandleOnPointsChanged;
        GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
        MainMenuScreen.OnShowLoginBar -= HandleOnShowLoginBar;
    }

    void Awake()
    {
        // Loaded once here; InitProgress instantiates it.
        this.fillAmountFxResource = Resources.Load("Fx/LeagueProgressFill_Fx") as GameObject;
    }

    /// <summary>
    /// Slides the panel in only on the menu screen.
    /// </summary>
    void HandleOnShowLoginBar()
    {
        if (GameState.Instance.CurrentScreen == GameState.GameScreen.Menu)
        {
            this.playerDetailInOut.AnimateIn();
            this.isShown = true;
        }
    }

    void HandleOnSaveGameLoaded(SaveGame saveGame)
    {
        // Waits one second before treating the loaded save like a state change.
        StartCoroutine(this.HandleOnGameStateChangedTask(saveGame));
    }

    IEnumerator HandleOnGameStateChangedTask(SaveGame saveGame)
    {
        yield return new WaitForSeconds(1);
        HandleOnGameStateChanged(saveGame);
    }

    void HandleOnGameStateChanged(SaveGame saveGame)
    {
        // Nothing is shown until a tribe has been chosen.
        if (saveGame.IsTribeChoosen == false)
            return;

        HandleOnPointsChanged(saveGame.CurrentPointsInThisRound);
    }

    void HandleOnPointsChanged(int points)
    {
        if (GooglePlayMultiplayerManager.Instance.IsPlayerConnected == false)
            return;

        // A repeated value is skipped.
        if (this.tempCurrentPointsInThisRound == points)
        {
            return;
        }

        // The bar first jumps to the previous value, for example 3 of 10 gives 0.3, so the
        // animation starts from there. On the first call the -1 start would give a negative fill,
        // so the fill is set to 0 instead.
        this.CurrentPointsInThisRoundFillSprite.fillAmount = (float)this.tempCurrentPointsInThisRound / GameState.Instance.GetPointsNeededToRankUp();

        if (tempCurrentPointsInThisRound == -1)
        {
            CurrentPointsInThisRoundFillSprite.fillAmount = 0;
            tempCurrentPointsInThisRound = points;
        }

        this.tempCurrentPointsInThisRound = points;

        // When the panel is already in, the bar animates at once.
        if (this.isShown)
        {
            StartCoroutine(ShowProgress(points, GameState.Instance.GetPointsNeededToRankUp(), 0f));
        }

        // Otherwise the canvas moves to the second entry of Camera.allCameras, which must exist,
        // the panel slides in, and the bar animates after one second. isShown stays false in this
        // branch.
        if (this.isShown == false)
        {
            // Enter the Menu with animation
            this.canvas.worldCamera = Camera.allCameras[1];

            if (OnAnimateInPlayerDetails != null)
            {
                OnAnimateInPlayerDetails();
            }

            this.playerDetailInOut.AnimateIn();
            StartCoroutine(ShowProgress(points, GameState.Instance.GetPointsNeededToRankUp(), 1f));
        }
    }

    /// <summary>
    /// The bar animates across one point only: 4 points of 10 goes from 0.3 to 0.4.
    /// </summary>
    IEnumerator ShowProgress(int points, int pointsNeeded, float delay)
    {
        yield return new WaitForSeconds(delay);

        InitProgress((float)(points - 1) / pointsNeeded, (float)points / pointsNeeded);

        // The title key is the PlayerTitle entry for the level clamped to 0..5, then a dot, then
        // the team name.
        this.CurrentLevelText.text = ScriptLocalization.Get(PlayerTitles.PlayerTitle[Mathf.Clamp(GameState.Instance.CurrentLevel, 0, 5)] + "." + GameState.Instance.CurrentTeam, false);
        this.CurrentPointsInThisRoundText.text = points + " / " + pointsNeeded;
    }

    void HandleOnGameScreenChanged(GameState.GameScreen currentScreen)
    {
        if (GooglePlayMultiplayerManager.Instance.IsPlayerConnected == false)
            return;

        // On the menu the canvas returns to the first camera and the values are set directly,
        // without animation; any other screen slides the panel out.
        if (currentScreen == GameState.GameScreen.Menu)
        {
            this.canvas.worldCamera = Camera.allCameras[0];

            this.CurrentLevelText.text = ScriptLocalization.Get(PlayerTitles.PlayerTitle[Mathf.Clamp(GameState.Instance.CurrentLevel, 0, 5)] + "." + GameState.Instance.CurrentTeam, false);
            this.CurrentPointsInThisRoundText.text = GameState.Instance.CurrentPointsInThisRound + " / " + GameState.Instance.GetPointsNeededToRankUp();
            this.CurrentPointsInThisRoundFillSprite.fillAmount = (float)GameState.Instance.CurrentPointsInThisRound / GameState.Instance.GetPointsNeededToRankUp();

            this.playerDetailInOut.AnimateIn();
            this.isShown = true;
        }
        else
        {
            this.playerDetailInOut.AnimateOut();
            this.isShown = false;
        }
    }

    /// <summary>
    /// Same entry path as HandleOnPointsChanged, but reads points from the save game and marks the
    /// panel as shown.
    /// </summary>
    void HandleOnResultScreenAnimationStarted()
    {
        if (GooglePlayMultiplayerManager.Instance.IsPlayerConnected == false)
            return;

        this.canvas.worldCamera = Camera.allCameras[1];

        if (OnAnimateInPlayerDetails != null)
        {
            OnAnimateInPlayerDetails();
        }

        this.playerDetailInOut.AnimateIn();
        StartCoroutine(ShowProgress(GameState.Instance.CurrentSaveGame.CurrentPointsInThisRound, GameState.Instance.GetPointsNeededToRankUp(), 1f));
        this.isShown = true;
    }

    void HandleOnResultScreenAnimationFinished()
    {
        if (GooglePlayMultiplayerManager.Instance.IsPlayerConnected == false)
            return;

        if (OnAnimateOutPlayerDetails != null)
        {
            OnAnimateOutPlayerDetails();
        }

        this.playerDetailInOut.AnimateOut();
        this.isShown = false;
    }

    void InitProgress(float preFillAmount, float postFillAmount)
    {
        // Returns while a previous effect object still exists, so a second call during an
        // animation neither starts another tween nor spawns another effect.
        if (this.fillAmountFx != null)
            return;

        this.fillAmountFx = Instantiate(this.fillAmountFxResource, this.CurrentPointsInThisRoundFillSprite.transform.position, Quaternion.identity);
        this.fillAmountFx.transform.parent = this.CurrentPointsInThisRoundFillSprite.transform;

        Vector3 localPosition = this.CurrentPointsInThisRoundFillSprite.transform.localPosition;
        // The effect starts half the bar's preferred width left of the bar's local x, at the empty
        // end.
        localPosition.x += -this.CurrentPointsInThisRoundFillSprite.preferredWidth / 2f;

        this.fillAmountFx.transform.localPosition = localPosition;
        // Duration grows with the change: going from 0.3 to 0.4 takes 0.5 + 0.1 * 1.5 = 0.65
        // seconds.
        float increaseTime = 0.5f + Mathf.Abs(postFillAmount - preFillAmount) * 1.5f;
        // iTween calls AnimateProgress by name on this object with each interpolated value.
        iTween.ValueTo(this.CurrentPointsInThisRoundFillSprite.gameObject, iTween.Hash(
            "from", preFillAmount,
            "to", postFillAmount,
            "easetype", iTween.EaseType.linear,
            "time", increaseTime,
            "onupdate", "AnimateProgress",
            "onupdatetarget", this.gameObject));

        StartCoroutine(StopEffectAndHideProgressBar(increaseTime));
    }

    /// <summary>
    /// Keeps the effect at the fill edge: with width 200 and fill 0.4, x moves by 80 - 100 = -20
    /// from the bar's local x.
    /// </summary>
    void AnimateProgress(float value)
    {
        this.CurrentPointsInThisRoundFillSprite.fillAmount = Mathf.Clamp(value, 0f, 1f);

        Vector3 localPosition = this.CurrentPointsInThisRoundFillSprite.transform.localPosition;
        localPosition.x += (this.CurrentPointsInThisRoundFillSprite.preferredWidth * this.CurrentPointsInThisRoundFillSprite.fillAmount) - (this.CurrentPointsInThisRoundFillSprite.preferredWidth / 2);
        this.fillAmountFx.transform.localPosition = localPosition;
    }

    IEnumerator StopEffectAndHideProgressBar(float waitingTime)
    {
        yield return new WaitForSeconds(waitingTime);

        if (this.fillAmountFx)
        {
            // Turning off looping lets the particles already emitted run out.
            this.fillAmountFx.GetComponent<ParticleSystem>().loop = false;
        }

        // On the menu the panel stays in. Elsewhere it slides out 1.5 seconds later, and the
        // canvas returns to the first camera two seconds after that.
        if (GameState.Instance.CurrentScreen == GameState.GameScreen.Menu)
            yield break;

        yield return new WaitForSeconds(1.5f);

        if (OnAnimateOutPlayerDetails != null)
        {
            OnAnimateOutPlayerDetails();
        }

        this.playerDetailInOut.AnimateOut();

        yield return new WaitForSeconds(2f);

        this.canvas.worldCamera = Camera.allCameras[0];
    }
}
