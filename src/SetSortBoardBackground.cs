/*
 * Keeps the sort board's left, right and middle backgrounds and each side's match overlay (body,
 * top and bottom) matched to the teams on each side. It reapplies them on enable and on every
 * OnSidesChanged. When DefaultBoard raises MatchEffect, that side's overlay is shown and tinted
 * green for a match or red for a miss, or hidden when the effect is off. A wrong-side click from
 * SortBordManager flashes the right background through the same iTween, Invoke and reset sequence
 * used by the match board.
 */
using UnityEngine;

public class SetSortBoardBackground : MonoBehaviour {
    public SpriteRenderer BackgroundLeft;
    public SpriteRenderer BackgroundRight;
    public SpriteRenderer BackgroundMiddle;

    [SerializeField]
    private GameObject backgroundLeftMatchGameObject;
    [SerializeField]
    private GameObject backgroundRightMatchGameObject;

    [SerializeField]
    private SpriteRenderer backgroundLeftMatch;
    [SerializeField]
    private SpriteRenderer backgroundLeftMatchTop;
    [SerializeField]
    private SpriteRenderer backgroundLeftMatchBottom;

    [SerializeField]
    private SpriteRenderer backgroundRightMatch;
    [SerializeField]
    private SpriteRenderer backgroundRightMatchTop;
    [SerializeField]
    private SpriteRenderer backgroundRightMatchBottom;

    public Sprite BackgroundMaya;
    public Sprite BackgroundNative;
    public Sprite BackgroundMiddleMaya;
    public Sprite BackgroundMiddleNative;
    public Sprite BackgroundMiddleMix;

    [SerializeField]
    private Sprite backgroundMaya;
    [SerializeField]
    private Sprite backgroundMayaTopAndBottom;

    [SerializeField]
    private Sprite backgroundNative;
    [SerializeField]
    private Sprite backgroundNativeTopAndBottom;

    /// <summary>
    /// Color.green and Color.red convert to Color32 as pure green (0,255,0,255) and pure red
    /// (255,0,0,255).
    /// </summary>
    private Color32 backgroundMatchColor = Color.green;
    private Color32 backgroundMissColor = Color.red;

    void OnEnable() {
        // The right background starts white, with no flash tween or pending reset left over from
        // earlier.
        ResetBackgroundColor();

        // The current sides are applied before subscribing, so the board is correct even if no
        // side-change event follows.
        HandleOnSidesChanged(GameState.Instance.LeftTeam, GameState.Instance.RightTeam);

        GameState.OnSidesChanged += HandleOnSidesChanged;
        DefaultBoard.MatchEffect += SetColorOfMatchBackgrounds;
        SortBordManager.OnClickOnWrongSide += HandleOnClickOnWrongSide;
    }

    void OnDisable() {
        GameState.OnSidesChanged -= HandleOnSidesChanged;
        DefaultBoard.MatchEffect -= SetColorOfMatchBackgrounds;
        SortBordManager.OnClickOnWrongSide -= HandleOnClickOnWrongSide;
    }

    private void HandleOnSidesChanged(GameState.Team leftTeam, GameState.Team rightTeam) {
        // Both overlays are switched on while their sprites are set and switched off at the end,
        // so after any side change both overlays stay hidden until a MatchEffect shows them.
        SetVisibilityOfMatchBackgrounds(AnimalPlayerSide.Side.Left, true);
        SetVisibilityOfMatchBackgrounds(AnimalPlayerSide.Side.Right, true);

        // Each side's plain background, overlay body and overlay top and bottom are switched to
        // the team's sprites together. A team that is neither Maya nor Native leaves that side
        // unchanged.
        if (leftTeam == GameState.Team.Maya) {
            BackgroundLeft.sprite = BackgroundMaya;
            backgroundLeftMatch.sprite = backgroundMaya;
            backgroundLeftMatchTop.sprite = backgroundMayaTopAndBottom;
            backgroundLeftMatchBottom.sprite = backgroundMayaTopAndBottom;
        }
        if (leftTeam == GameState.Team.Native) {
            BackgroundLeft.sprite = BackgroundNative;
            backgroundLeftMatch.sprite = backgroundNative;
            backgroundLeftMatchTop.sprite = backgroundNativeTopAndBottom;
            backgroundLeftMatchBottom.sprite = backgroundNativeTopAndBottom;
        }
        if (rightTeam == GameState.Team.Maya) {
            BackgroundRight.sprite = BackgroundMaya;
            backgroundRightMatch.sprite = backgroundMaya;
            backgroundRightMatchTop.sprite = backgroundMayaTopAndBottom;
            backgroundRightMatchBottom.sprite = backgroundMayaTopAndBottom;
        }
        if (rightTeam == GameState.Team.Native) {
            BackgroundRight.sprite = BackgroundNative;
            backgroundRightMatch.sprite = backgroundNative;
            backgroundRightMatchTop.sprite = backgroundNativeTopAndBottom;
            backgroundRightMatchBottom.sprite = backgroundNativeTopAndBottom;
        }
        if (leftTeam != rightTeam) {
            BackgroundMiddle.sprite = BackgroundMiddleMix;

            // The middle rotation is set only in the mixed case; the two same-team cases keep
            // whatever rotation was last applied.
            if (leftTeam == GameState.Team.Maya && rightTeam == GameState.Team.Native) {
                BackgroundMiddle.transform.localEulerAngles = new Vector3(0, 0, 180);
            } else {
                BackgroundMiddle.transform.localEulerAngles = Vector3.zero;
            }
        }
        if (leftTeam == GameState.Team.Maya && rightTeam == GameState.Team.Maya) {
            BackgroundMiddle.sprite = BackgroundMiddleMaya;
        }
        if (leftTeam == GameState.Team.Native && rightTeam == GameState.Team.Native) {
            BackgroundMiddle.sprite = BackgroundMiddleNative;
        }

        SetVisibilityOfMatchBackgrounds(AnimalPlayerSide.Side.Left, false);
        SetVisibilityOfMatchBackgrounds(AnimalPlayerSide.Side.Right, false);
    }

    /// <summary>
    /// Any side other than Left, including Middle, toggles the right overlay.
    /// </summary>
    private void SetVisibilityOfMatchBackgrounds(AnimalPlayerSide.Side side, bool active) {
        if (side == AnimalPlayerSide.Side.Left) {
            backgroundLeftMatchGameObject.SetActive(active);
        } else {
            backgroundRightMatchGameObject.SetActive(active);
        }
    }

    /// <summary>
    /// When showEffect is false, only that side's overlay is hidden, and miss and animal are
    /// ignored. Otherwise the overlay is shown and coloured.
    /// </summary>
    private void SetColorOfMatchBackgrounds(AnimalPlayerSide.Side side, bool showEffect, bool miss, SortAnimal animal) {
        SetVisibilityOfMatchBackgrounds(side, showEffect);
        if (!showEffect) {
            return;
        }
        // A miss tints red and anything else tints green; all three renderers of the side get the
        // same colour. The colour stays until the next effect, since hiding does not reset it.
        Color32 color = !miss ? backgroundMatchColor : backgroundMissColor;
        if (side == AnimalPlayerSide.Side.Left) {
            backgroundLeftMatch.color = color;
            backgroundLeftMatchTop.color = color;
            backgroundLeftMatchBottom.color = color;
        } else {
            backgroundRightMatch.color = color;
            backgroundRightMatchTop.color = color;
            backgroundRightMatchBottom.color = color;
        }
    }

    private void HandleOnClickOnWrongSide() {
        // Resetting first restarts the flash from white and cancels the earlier reset timer, so
        // rapid clicks never stack tweens.
        ResetBackgroundColor();
        AnimateBackgroundColor();
    }

    private void AnimateBackgroundColor() {
        // Each 0.2 s ping-pong leg moves between white and dark grey; the reset 1.2 s later ends
        // the flash after about six legs.
        iTween.ValueTo(BackgroundRight.gameObject, iTween.Hash("from", Color.white, "to", new Color(0.35f, 0.35f, 0.35f), "looptype", iTween.LoopType.pingPong, "time", 0.2f, "onupdate", "SetBackgroundColor", "onupdatetarget", gameObject));
        Invoke("ResetBackgroundColor", 1.2f);
    }

    /// <summary>
    /// Called by name from iTween's onupdate message, so its name and Color parameter must stay as
    /// they are.
    /// </summary>
    private void SetBackgroundColor(Color newColor) {
        BackgroundRight.color = newColor;
    }

    private void ResetBackgroundColor() {
        // Stopping the tween and cancelling the pending Invoke before painting white keeps a later
        // tween update or timer from overriding the reset.
        iTween.Stop(BackgroundRight.gameObject);
        CancelInvoke("ResetBackgroundColor");
        SetBackgroundColor(Color.white);
    }
}
