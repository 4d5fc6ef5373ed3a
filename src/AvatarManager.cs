/*
 * Places and scales a left and a right UI avatar in reaction to game screen changes and to events
 * from the result screen, tutorial, waiting room and multiplayer managers. It works in two modes:
 * MoveAndScaleToAnchorPosition tweens both avatars with iTween to the shared target position and
 * scale fields, while simulateTotemParenting makes Update pin them every frame to the screen
 * projection of two tagged 3D placeholders. Reset cancels the coroutines, tweens, pending invoke
 * and highscore subscription, and clears both flags, before most new modes start. Handlers that
 * use the canvas, its scale factor or the placeholders rely on Start having run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AvatarManager : MonoBehaviour {
    #region references

    [SerializeField]
    private GameObject avatarLeft;
    [SerializeField]
    private GameObject avatarRight;
    [SerializeField]
    private Image avatarImageLeft;
    [SerializeField]
    private Image avatarImageRight;

    /// <summary>
    /// At most one enemy mask is switched on, chosen by SortBordManager.AILevel values 1, 3 and 6.
    /// </summary>
    [SerializeField]
    private GameObject enemyMaskEasy;
    [SerializeField]
    private GameObject enemyMaskMedium;
    [SerializeField]
    private GameObject enemyMaskHard;

    private Transform totemPlaceholderLeft;
    private Transform totemPlaceholderRight;

    #endregion

    #region variables

    private Vector3 normalScale = Vector3.one;
    private Vector3 smallScale = Vector3.one * 0.6f;
    /// <summary>
    /// Near-zero scale keeps an active avatar invisible until ShowAvatarsAfterDelay sets
    /// smallScale.
    /// </summary>
    private Vector3 invisibleScale = Vector3.one * 0.001f;
    /// <summary>
    /// Captured in Start from the positions set up in the scene, and used as the result-screen
    /// resting positions.
    /// </summary>
    private Vector3 middleLeftPosition;
    private Vector3 middleRightPosition;
    private Vector3 middlePosition;
    private Vector3 targetLeftPosition;
    private Vector3 targetRightPosition;
    private Vector3 targetScale;
    /// <summary>
    /// Duration in seconds of each tween, and the wait before parenting starts.
    /// </summary>
    private float animationTime = 0.8f;
    private Canvas canvas;
    private float canvasScaleFactor;

    /// <summary>
    /// While true, Update overwrites the anchored positions every frame.
    /// </summary>
    private bool simulateTotemParenting;

    // hold on tweening left and right avatar when in weight game tutorial
    private bool playerPlayedTutorialWeightGame;
    /// <summary>
    /// Set by the tutorial single-game start and OnShowTotemMask events, and cleared on the Menu
    /// screen; it decides whether WaitingScreen shows an enemy mask.
    /// </summary>
    private bool playerPlayedTutorialSingleGame;

    private GameObject resultScreenAvatarWinnerFx;

    #endregion

    #region methods

    void Awake() {
        // Avatars start hidden, and static event subscriptions wire this object to the other
        // managers.
        ActivateAvatars(false);

        GameState.OnGameScreenChanged += HandleOnGameScreenChanged;

        ResultScreenManager.OnResultScreenEndAnimation += AnimateLeftAndRightToResultMiddlePosition;
        ResultScreenManager.OnResultScreenWinnerAnimation += HandleOnResultScreenWinnerAnimation;
        ResultScreenManager.OnResultScreenOpened += HandleOnResultScreenOpened;

        MultiplayerWaitingRoomManager.OnMultiplayerPlayerArrived += AnimateLeftAndRightToTotemPosition;

        TutorialResultScreenManager.OnMatchGameFinished += SetLeftToResultMiddlePosition;
        TutorialResultScreenManager.OnWeightGameFinished += AnimateLeftToResultMiddlePosition;
        TutorialResultScreenManager.OnWeightGameFinishedTotemAnimation += HoldOnSimulateParenting;
        TutorialResultScreenManager.OnTutorialSinglePlayerGameStart += HandleOnTutorialSinglePlayerGameStart;

        // Shares the tutorial handler, so this event also makes the waiting screen show an enemy
        // mask.
        GooglePlayMultiplayerManager.OnShowTotemMask += HandleOnTutorialSinglePlayerGameStart;
    }

    void Start() {
        totemPlaceholderLeft = GameObject.FindGameObjectWithTag("LeftAvatarPlaceholder").transform;
        totemPlaceholderRight = GameObject.FindGameObjectWithTag("RightAvatarPlaceholder").transform;

        canvas = GetComponentInParent<Canvas>();
        // The scale factor is read once here, so later changes to the canvas scale are not picked
        // up.
        canvasScaleFactor = canvas.scaleFactor;

        middleLeftPosition = avatarLeft.GetComponent<RectTransform>().anchoredPosition;
        middleRightPosition = avatarRight.GetComponent<RectTransform>().anchoredPosition;
    }

    void Update() {
        // calculate avatar positions to get them parented to the totems (2D <-> 3D conversion)
        if(simulateTotemParenting) {
            // WorldToScreenPoint gives pixels from the bottom-left. Subtracting half the canvas
            // pixel width measures x from the horizontal centre, and dividing by the scale factor
            // converts to canvas units. For example, with a width of 1080, a factor of 2 and a
            // point at (810, 400), the result is x = (810 - 540) / 2 = 135 and y = 200.
            targetLeftPosition = Camera.main.WorldToScreenPoint(totemPlaceholderLeft.position);
            targetLeftPosition.x -= canvas.pixelRect.width / 2;
            targetLeftPosition.x /= canvasScaleFactor;
            targetLeftPosition.y /= canvasScaleFactor;
            avatarLeft.GetComponent<RectTransform>().anchoredPosition = targetLeftPosition;

            targetRightPosition = Camera.main.WorldToScreenPoint(totemPlaceholderRight.position);
            targetRightPosition.x -= canvas.pixelRect.width / 2;
            targetRightPosition.x /= canvasScaleFactor;
            targetRightPosition.y /= canvasScaleFactor;
            avatarRight.GetComponent<RectTransform>().anchoredPosition = targetRightPosition;
        }
    }

    private void HandleOnResultScreenOpened(bool isOpen) {
        // Closing the result screen removes the winner confetti, if any was spawned.
        if(isOpen == false) {
            if(resultScreenAvatarWinnerFx != null) {
                Destroy(resultScreenAvatarWinnerFx);
            }
        }
    }

    private void HandleOnGameScreenChanged(GameState.GameScreen currentScreen) {
        switch(currentScreen) {
            case GameState.GameScreen.Menu:
                enemyMaskEasy.SetActive(false);
                enemyMaskMedium.SetActive(false);
                enemyMaskHard.SetActive(false);
                playerPlayedTutorialSingleGame = false;
                HideAvatars();
                break;
            // The enemy mask is shown only after the tutorial single game has started, and both
            // avatars then return to their middle positions.
            case GameState.GameScreen.WaitingScreen:
                if(playerPlayedTutorialSingleGame) {
                    enemyMaskEasy.SetActive(false);
                    enemyMaskMedium.SetActive(false);
                    enemyMaskHard.SetActive(false);

                    switch(SortBordManager.AILevel) {
                        case 1:
                            enemyMaskEasy.SetActive(true);
                            break;
                        case 3:
                            enemyMaskMedium.SetActive(true);
                            break;
                        case 6:
                            enemyMaskHard.SetActive(true);
                            break;
                    }
                }

                AnimateLeftAndRightToResultMiddlePosition();
                break;
            case GameState.GameScreen.NetworkRealTimeMultiplayer:
            case GameState.GameScreen.NetworkChallengeChallenger:
            case GameState.GameScreen.NetworkChallengeChallenged:
            case GameState.GameScreen.BotGame:
                // Reset clears parenting and any running tween, so the move to the totems starts
                // from a clean state.
                Reset();
            AnimateLeftAndRightToTotemPosition();
                break;
            case GameState.GameScreen.SinglePlayerGame:
                enemyMaskEasy.SetActive(false);
                enemyMaskMedium.SetActive(false);
                enemyMaskHard.SetActive(false);

                // An AILevel other than 1, 3 or 6 leaves all masks off.
                switch(SortBordManager.AILevel) {
                    case 1:
                        enemyMaskEasy.SetActive(true);
                        break;
                    case 3:
                        enemyMaskMedium.SetActive(true);
                        break;
                    case 6:
                        enemyMaskHard.SetActive(true);
                        break;
                }

                AnimateLeftAndRightToTotemPosition();
                break;
            case GameState.GameScreen.LocalMultiplayer:
            case GameState.GameScreen.Challenge:
            case GameState.GameScreen.Result:
                // No tween runs here: the avatars snap to the totems on the next Update through
                // parenting.
                Reset();
                ActivateAvatars(true);
                simulateTotemParenting = true;
                SetAvatarScale(smallScale);
                break;
            case GameState.GameScreen.MenuDailyHighscore:
                Reset();
                // Reset has just removed this handler, so entering this screen repeatedly never
                // subscribes it twice.
                HighscoreManager.OnSetTotemAvatar += SetAvatarImage;
                ActivateAvatars(true);
                simulateTotemParenting = true;
                SetAvatarScale(invisibleScale);
                // Invoke by name, so Reset can cancel it with CancelInvoke if the screen changes
                // within the half second.
                Invoke("ShowAvatarsAfterDelay", 0.5f);
                break;
            case GameState.GameScreen.WeightGame:
                // Unlike the other cases, this one neither calls Reset nor activates the avatars,
                // so their current active state is kept.
                simulateTotemParenting = true;
                SetAvatarScale(invisibleScale);
                Invoke("ShowAvatarsAfterDelay", 0.5f);
                break;
            case GameState.GameScreen.TutorialResult:
                // When HoldOnSimulateParenting has set the flag, the avatars stay visible on the
                // tutorial result screen.
                if(playerPlayedTutorialWeightGame == false) {
                    HideAvatars();
                }
                break;
            default:
                HideAvatars();
                break;
        }
    }

    /// <summary>
    /// Places only the left avatar at once, without a tween. The y value works out to half the
    /// canvas height in canvas units plus 42.5; for example, a height of 1920 and a factor of 2
    /// give (1920 + 170) / 2 / 2 = 522.5.
    /// </summary>
    private void SetLeftToResultMiddlePosition() {
        ActivateAvatars(true, true);

        middlePosition = Vector3.zero;
        // here we need the unscaled canvas height, because the avatar is oversized due to better animation
        middlePosition.y += (canvas.pixelRect.height + (85f * canvasScaleFactor)) / 2f;
        middlePosition.y /= canvasScaleFactor;

        avatarLeft.GetComponent<RectTransform>().anchoredPosition = middlePosition;
        SetAvatarScale(normalScale);
    }

    private void AnimateLeftAndRightToResultMiddlePosition() {
        // The coroutine is started by name so that Reset's StopCoroutine with the same string can
        // stop it.
        Reset();
        ActivateAvatars(true);

        targetLeftPosition = middleLeftPosition;
        targetRightPosition = middleRightPosition;
        targetScale = normalScale;

        StartCoroutine("MoveAndScaleToAnchorPosition");
    }

    private void AnimateLeftToResultMiddlePosition() {
        Reset();
        // Only the left avatar is activated, and targetRightPosition keeps whatever value it had
        // before.
        ActivateAvatars(true, true);

        middlePosition = Vector3.zero;
        // here we need the unscaled canvas height, because the avatar is oversized due to better animation
        middlePosition.y += (canvas.pixelRect.height + (85f * canvasScaleFactor)) / 2f;
        middlePosition.y /= canvasScaleFactor;

        targetLeftPosition = middlePosition;
        targetScale = normalScale;

        StartCoroutine("MoveAndScaleToAnchorPosition");
    }

    /// <summary>
    /// Both the move and the parenting start together, but parenting waits animationTime so Update
    /// takes over only once the tween has run its length.
    /// </summary>
    private void AnimateLeftAndRightToTotemPosition() {
        ActivateAvatars(true);

        targetLeftPosition = Camera.main.WorldToScreenPoint(totemPlaceholderLeft.position);
        targetLeftPosition.x -= canvas.pixelRect.width / 2;
        targetLeftPosition.x /= canvasScaleFactor;
        targetLeftPosition.y /= canvasScaleFactor;

        targetRightPosition = Camera.main.WorldToScreenPoint(totemPlaceholderRight.position);
        targetRightPosition.x -= canvas.pixelRect.width / 2;
        targetRightPosition.x /= canvasScaleFactor;
        targetRightPosition.y /= canvasScaleFactor;

        targetScale = smallScale;
        StartCoroutine("MoveAndScaleToAnchorPosition");
        StartCoroutine("StartSimulateParenting");
    }

    /// <summary>
    /// Both callers set simulateTotemParenting, so these raw world coordinates are replaced by the
    /// projected positions on the next Update.
    /// </summary>
    private void ShowAvatarsAfterDelay() {
        SetAvatarScale(smallScale);

        targetLeftPosition = totemPlaceholderLeft.position;
        avatarLeft.GetComponent<RectTransform>().anchoredPosition = new Vector3(targetLeftPosition.x, targetLeftPosition.y, 0);

        targetRightPosition = totemPlaceholderRight.position;
        avatarRight.GetComponent<RectTransform>().anchoredPosition = new Vector3(targetRightPosition.x, targetRightPosition.y, 0);
    }

    /// <summary>
    /// With onlyLeft, the right avatar's active state is left unchanged.
    /// </summary>
    private void ActivateAvatars(bool setToActive, bool onlyLeft = false) {
        avatarLeft.SetActive(setToActive);

        if(onlyLeft == false) {
            avatarRight.SetActive(setToActive);
        }
    }

    private void SetAvatarScale(Vector3 scale) {
        avatarLeft.transform.localScale = scale;
        avatarRight.transform.localScale = scale;
    }

    /// <summary>
    /// Handler for HighscoreManager.OnSetTotemAvatar: it loads the image at the URL into the image
    /// for that side, and any side other than Left goes to the right avatar.
    /// </summary>
    private void SetAvatarImage(string avatarUrl, AnimalPlayerSide.Side side) {
        if(side == AnimalPlayerSide.Side.Left) {
            StartCoroutine(Helpers.LoadImage(avatarImageLeft, avatarUrl, GameState.Instance.LeftTeam));
        } else {
            StartCoroutine(Helpers.LoadImage(avatarImageRight, avatarUrl, GameState.Instance.RightTeam));
        }
    }

    private IEnumerator MoveAndScaleToAnchorPosition() {
        // Stops earlier tweens first so two tweens do not drive the same avatar.
        StopTweens();

        // animate left
        Vector3 startPosition = new Vector3(avatarLeft.GetComponent<RectTransform>().anchoredPosition.x, avatarLeft.GetComponent<RectTransform>().anchoredPosition.y, 0);
        // ValueTo only interpolates a value; the onupdate callback on this object writes each
        // value into the anchored position.
        iTween.ValueTo(avatarLeft, iTween.Hash("from", startPosition, "to", targetLeftPosition, "islocal", true, "time", animationTime, "easetype", iTween.EaseType.easeInOutQuint, "onupdate", "SetAnchorPositionOfLeftAvatar", "onupdatetarget", gameObject));

        // animate right
        startPosition = new Vector3(avatarRight.GetComponent<RectTransform>().anchoredPosition.x, avatarRight.GetComponent<RectTransform>().anchoredPosition.y, 0);
        iTween.ValueTo(avatarRight, iTween.Hash("from", startPosition, "to", targetRightPosition, "islocal", true, "time", animationTime, "easetype", iTween.EaseType.easeInOutQuint, "onupdate", "SetAnchorPositionOfRightAvatar", "onupdatetarget", gameObject));

        iTween.ScaleTo(avatarLeft, iTween.Hash("scale", targetScale, "islocal", true, "time", animationTime));
        iTween.ScaleTo(avatarRight, iTween.Hash("scale", targetScale, "islocal", true, "time", animationTime));

        DebugController.Log("### targetLeftPosition: " + targetLeftPosition);

        yield return new WaitForSeconds(animationTime);

        // After the wait, the avatars are snapped to the exact targets and scale, so the end state
        // does not depend on where the tween stopped.
        StopTweens();

        avatarLeft.GetComponent<RectTransform>().anchoredPosition = targetLeftPosition;
        avatarRight.GetComponent<RectTransform>().anchoredPosition = targetRightPosition;
        SetAvatarScale(targetScale);
    }

    private void SetAnchorPositionOfLeftAvatar(Vector3 position) {
        avatarLeft.GetComponent<RectTransform>().anchoredPosition = position;
    }

    private void SetAnchorPositionOfRightAvatar(Vector3 position) {
        avatarRight.GetComponent<RectTransform>().anchoredPosition = position;
    }

    private void HandleOnResultScreenWinnerAnimation(AnimalPlayerSide.Side side) {
        // play confetti fx
        if(side == AnimalPlayerSide.Side.None || side == AnimalPlayerSide.Side.Middle) {
            return;
        }

        GameObject avatar = side == AnimalPlayerSide.Side.Left ? avatarLeft : avatarRight;
        // The confetti is placed at the avatar's world position and kept so
        // HandleOnResultScreenOpened can destroy it.
        resultScreenAvatarWinnerFx = Instantiate(FxController.Instance.ResultScreenAvatarWinnerFx, avatar.transform.position, Quaternion.identity);
    }

    private void HandleOnTutorialSinglePlayerGameStart() {
        playerPlayedTutorialSingleGame = true;
    }

    private void StopTweens() {
        iTween.Stop(avatarLeft);
        iTween.Stop(avatarRight);
    }

    private void HideAvatars() {
        Reset();
        ActivateAvatars(false);
    }

    private IEnumerator StartSimulateParenting() {
        yield return new WaitForSeconds(animationTime);
        simulateTotemParenting = true;
    }

    private void HoldOnSimulateParenting() {
        // Only sets the flag that keeps avatars visible on the tutorial result screen; Reset
        // clears it.
        playerPlayedTutorialWeightGame = true;
    }

    /// <summary>
    /// Restores a neutral state: no coroutine, tween or pending show, no parenting, no tutorial
    /// hold and no highscore subscription.
    /// </summary>
    private void Reset() {
        StopCoroutine("MoveAndScaleTo");
        StopCoroutine("MoveAndScaleToAnchorPosition");
        StopCoroutine("StartSimulateParenting");
        StopTweens();
        simulateTotemParenting = false;
        playerPlayedTutorialWeightGame = false;
        CancelInvoke("ShowAvatarsAfterDelay");
        HighscoreManager.OnSetTotemAvatar -= SetAvatarImage;
    }
    #endregion
}
