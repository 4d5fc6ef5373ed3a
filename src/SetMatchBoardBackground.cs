/*
 * Sets the left, right and middle board sprites from the current team each time this component is
 * enabled, and flashes the right background when the match board reports a click on the wrong
 * side. The left side shows the current team and the right side shows the other one. A wrong-side
 * click stops any running flash and starts an iTween ping-pong between white and dark grey. The
 * tween calls SetBackgroundColor by name on every update, and ResetBackgroundColor is scheduled
 * 1.2 seconds later to stop the tween and restore white.
 */
using UnityEngine;

public class SetMatchBoardBackground : MonoBehaviour {

    [SerializeField] private SpriteRenderer backgroundLeft;
    [SerializeField] private SpriteRenderer backgroundRight;
    [SerializeField] private SpriteRenderer backgroundMiddle;

    [SerializeField] private Sprite backgroundMaya;
    [SerializeField] private Sprite backgroundNative;
    [SerializeField] private Sprite backgroundMiddleMaya;
    [SerializeField] private Sprite backgroundMiddleNative;
    [SerializeField] private Sprite backgroundMiddleMix;

    void OnEnable() {
        MatchGameBordManager.OnClickOnWrongSide += HandleOnClickOnWrongSide;

        GameState.Team leftBackgroundTeam = GameState.Instance.CurrentTeam;
        // The right team is Native when the left is Maya and Maya otherwise, so with a Maya or
        // Native current team the two sides always differ.
        GameState.Team rightBackgroundTeam = leftBackgroundTeam == GameState.Team.Maya ? GameState.Team.Native : GameState.Team.Maya;

        if (leftBackgroundTeam == GameState.Team.Maya) {
            backgroundLeft.sprite = backgroundMaya;
        }
        if (leftBackgroundTeam == GameState.Team.Native) {
            backgroundLeft.sprite = backgroundNative;
        }
        if (rightBackgroundTeam == GameState.Team.Maya) {
            backgroundRight.sprite = backgroundMaya;
        }
        if (rightBackgroundTeam == GameState.Team.Native) {
            backgroundRight.sprite = backgroundNative;
        }
        // Both mixed orders share one middle sprite: it is rotated 180 degrees around Z for
        // Maya-left/Native-right and left unrotated for the opposite order.
        if (leftBackgroundTeam != rightBackgroundTeam) {
            backgroundMiddle.sprite = backgroundMiddleMix;
            if (leftBackgroundTeam == GameState.Team.Maya && rightBackgroundTeam == GameState.Team.Native) {
                backgroundMiddle.transform.localEulerAngles = new Vector3(0, 0, 180);
            } else {
                backgroundMiddle.transform.localEulerAngles = Vector3.zero;
            }
        }
        if (leftBackgroundTeam == GameState.Team.Maya && rightBackgroundTeam == GameState.Team.Maya) {
            backgroundMiddle.sprite = backgroundMiddleMaya;
        }
        if (leftBackgroundTeam == GameState.Team.Native && rightBackgroundTeam == GameState.Team.Native) {
            backgroundMiddle.sprite = backgroundMiddleNative;
        }
    }

    void OnDisable() {
        MatchGameBordManager.OnClickOnWrongSide -= HandleOnClickOnWrongSide;
    }

    private void HandleOnClickOnWrongSide() {
        // Resetting first means a repeated click restarts the flash from white and drops the
        // earlier pending reset instead of stacking a second tween and timer.
        ResetBackgroundColor();
        AnimateBackgroundColor();
    }

    private void AnimateBackgroundColor() {
        // With a time of 0.2 s per ping-pong leg, the 1.2 s timer allows about six legs (three
        // grey pulses). The onupdatetarget makes iTween send SetBackgroundColor to this component,
        // even though the tween runs on the right background's object.
        iTween.ValueTo(backgroundRight.gameObject, iTween.Hash("from", Color.white, "to", new Color(0.35f, 0.35f, 0.35f), "looptype", iTween.LoopType.pingPong, "time", 0.2f, "onupdate", "SetBackgroundColor", "onupdatetarget", gameObject));
        Invoke("ResetBackgroundColor", 1.2f);
    }

    /// <summary>
    /// Invoked by name from iTween's onupdate, so renaming it or changing its parameter type
    /// silently stops the flash.
    /// </summary>
    private void SetBackgroundColor(Color newColor) {
        backgroundRight.color = newColor;
    }

    private void ResetBackgroundColor() {
        // The pending Invoke is cancelled as well, so a manual reset does not trigger a second,
        // later reset.
        iTween.Stop(backgroundRight.gameObject);
        CancelInvoke("ResetBackgroundColor");
        SetBackgroundColor(Color.white);
    }
}
