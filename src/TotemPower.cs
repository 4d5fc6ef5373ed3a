/*
 * Tracks a charge count for the left and right player and turns a full bar into a randomly chosen
 * power-up. Callers add charge through DestroyTotems or MoveToTrash. After a delay, AnimateLeftBar
 * or AnimateRightBar clamps the count at MaxTotemCount, rolls one power-up per fill, raises
 * OnPowerUpAvailable and tweens the fill image toward count / 10. Using a power-up spawns its
 * effect, raises OnUsePowerUp and empties that bar; this happens through the button actions or,
 * for the opponent, through OtherPlayerUsePowerUp. Screen changes reset both bars and slide the
 * bar panel in or out, and team changes swap the bar sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class TotemPower : MonoBehaviour
{
	/// <summary>
	/// Charge at which a bar counts as full; the AnimateLeftBar and AnimateRightBar methods clamp
	/// the count to this value.
	/// </summary>
	private const int MaxTotemCount = 10;

	public delegate void PowerUpHandler(PowerUp powerUp, bool send);

	/// <summary>
	/// Raised by UsePowerUp with the power-up and the send flag: true for the local button actions,
	/// false for OtherPlayerUsePowerUp.
	/// </summary>
	public static event TotemPower.PowerUpHandler OnUsePowerUp;

	public delegate void PowerUpAvailableAction(PowerUp powerUp);

	/// <summary>
	/// Raised once each time a bar fills and rolls a new power-up, not on later charges while that
	/// power-up is still unused.
	/// </summary>
	public static event TotemPower.PowerUpAvailableAction OnPowerUpAvailable;

	/// <summary>
	/// Set in Awake so other code can reach the last-awakened instance.
	/// </summary>
	public static TotemPower Instance;

	[SerializeField]
	private RectTransform PowerBars;

	[SerializeField]
	private GameObject BarLeft;

	[SerializeField]
	private GameObject BarRight;

	[SerializeField]
	private GameObject PowerUpActiveFxLeft;

	[SerializeField]
	private GameObject PowerUpActiveFxRight;

	[SerializeField]
	private GameObject SpiritbarGlowFx;

	[SerializeField]
	private GameObject SpiritbarActiveFxLeft;

	[SerializeField]
	private GameObject SpiritbarActiveFxRight;

	[SerializeField]
	private Image SpriteFillbarLeft;

	[SerializeField]
	private Button PowerUpButtonLeft;

	[SerializeField]
	private Image SpriteFillbarRight;

	[SerializeField]
	private Button PowerUpButtonRight;

	[SerializeField]
	private Image ImagePowerBarLeft;

	[SerializeField]
	private Image ImagePowerButtonLeft;

	[SerializeField]
	private Image ImagePowerUpLeft;

	[SerializeField]
	private Image ImagePowerBarOverlayLeft;

	[SerializeField]
	private Image ImageObital;

	[SerializeField]
	private Image ImagePowerBarRight;

	[SerializeField]
	private Image ImagePowerButtonRight;

	[SerializeField]
	private Image ImagePowerUpRight;

	[SerializeField]
	private Image ImagePowerBarOverlayRight;

	[SerializeField]
	private Sprite OverlaySpriteMaya;

	[SerializeField]
	private Sprite OverlaySpriteNative;

	[SerializeField]
	private Sprite BarSpriteMaya;

	[SerializeField]
	private Sprite BarSpriteNative;

	[SerializeField]
	private Sprite OrbitSpriteMaya;

	[SerializeField]
	private Sprite OrbitSpriteNative;

	[SerializeField]
	private Sprite powerUpSpriteMaya;

	[SerializeField]
	private Sprite powerUpSpriteNative;

	[SerializeField]
	private Sprite powerUpActiveSprite;

	[SerializeField]
	private Sprite[] powerUpSprites;

	[SerializeField]
	private Animator powerBarAnimatorLeft;

	[SerializeField]
	private Animator powerBarAnimatorRight;

	/// <summary>
	/// Stored only while power-ups are enabled, and passed to PowerUp.GetRandomPowerUp and to the
	/// right button's local-multiplayer check.
	/// </summary>
	private GameState.GameScreen currentGameScreen;

	private int leftPlayerTotemCount;

	private int rightPlayerTotemCount;

	/// <summary>
	/// Kept from AdjustPowerbarStyle so the Animate*Bar methods can restore the team's button
	/// sprite when a bar is not full.
	/// </summary>
	private GameState.Team leftTeam;

	private GameState.Team rightTeam;

	private PowerUp powerUpLeft;

	private PowerUp powerUpRight;

	/// <summary>
	/// Cached in Awake because StartPowerBarAnimation moves BarLeft under the dialog root and
	/// StopPowerBarAnimation needs the old parent back.
	/// </summary>
	private Transform barLeftParentTransform;

	private void Awake()
	{
		TotemPower.Instance = this;
		GameState.OnGameScreenChanged += OnGameScreenChanged;
		GameState.OnSidesChanged += AdjustPowerbarStyle;
		GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;
		SortBordManager.OnLockPowerUps += LockPowerUpButtons;
		SortBordManager.OnUnLockPowerUps += UnlockPowerUpButtons;
		DefaultBoard.OnUnLockPowerUps += UnlockPowerUpButtons;
		TotemSlots.OnUnlockPowerUps += UnlockPowerUpButtons;
		// Must run before any StartPowerBarAnimation call, or StopPowerBarAnimation would reparent
		// BarLeft to null.
		barLeftParentTransform = BarLeft.transform.parent;
	}

	private void OnGameScreenChanged(GameState.GameScreen currentScreen)
	{
		// Runs on every screen change, even when power-ups are disabled, so leftover charge never
		// carries into the next screen.
		Reset();
		if (GameState.IsPowerUpEnabled)
		{
			currentGameScreen = currentScreen;
			switch (currentScreen)
			{
				case GameState.GameScreen.BotGame:
				case GameState.GameScreen.LocalMultiplayer:
				case GameState.GameScreen.NetworkRealTimeMultiplayer:
				case GameState.GameScreen.SinglePlayerGame:
					BarLeft.SetActive(true);
					BarRight.SetActive(true);
					ImageObital.gameObject.SetActive(true);
					AnimateIn();
					break;
				case GameState.GameScreen.Challenge:
					BarLeft.SetActive(true);
					// Challenge screens show only the left bar, shifted 100 units right; Reset
					// puts it back at zero on the next screen change.
					BarLeft.transform.localPosition = new Vector3(100f, 0f, 0f);
					BarRight.SetActive(false);
					ImageObital.gameObject.SetActive(false);
					AnimateIn();
					break;
				case GameState.GameScreen.NetworkChallengeChallenger:
				case GameState.GameScreen.NetworkChallengeChallenged:
					BarLeft.SetActive(true);
					BarLeft.transform.localPosition = new Vector3(0f, 0f, 0f);
					BarRight.SetActive(false);
					ImageObital.gameObject.SetActive(false);
					AnimateIn();
					break;
				default:
					BarLeft.SetActive(false);
					BarRight.SetActive(false);
					ImageObital.gameObject.SetActive(false);
					AnimateOut();
					break;
			}
		}
	}

	/// <summary>
	/// Clears both sides' count, fill, effects, button state and stored power-up. It also stops
	/// running fill tweens so a late tween cannot refill a bar. Delayed Invoke calls are not
	/// cancelled here.
	/// </summary>
	private void Reset()
	{
		BarLeft.transform.localPosition = Vector3.zero;
		leftPlayerTotemCount = 0;
		iTween.Stop(SpriteFillbarLeft.gameObject);
		SpriteFillbarLeft.fillAmount = 0f;
		PowerUpActiveFxLeft.SetActive(false);
		SpiritbarActiveFxLeft.SetActive(false);
		PowerUpButtonLeft.interactable = false;
		powerUpLeft = null;
		ImagePowerUpLeft.sprite = GetSpriteForPowerUp(PowerUp.PowerUpType.None);
		ImagePowerUpLeft.SetNativeSize();
		powerBarAnimatorLeft.SetTrigger("StartIdle");
		rightPlayerTotemCount = 0;
		iTween.Stop(SpriteFillbarRight.gameObject);
		SpriteFillbarRight.fillAmount = 0f;
		PowerUpActiveFxRight.SetActive(false);
		SpiritbarActiveFxRight.SetActive(false);
		PowerUpButtonRight.interactable = false;
		powerUpRight = null;
		ImagePowerUpRight.sprite = GetSpriteForPowerUp(PowerUp.PowerUpType.None);
		ImagePowerUpRight.SetNativeSize();
		powerBarAnimatorRight.SetTrigger("StartIdle");
		// Reshows both buttons in case a board had hidden them with LockPowerUpButtons.
		UnlockPowerUpButtons();
	}

	/// <summary>
	/// Available from the component's context menu in the editor. It sets the count and power-up
	/// but not the fill or the icon, so only the button changes.
	/// </summary>
	[ContextMenu("Test Power Up")]
	private void TestPowerUp()
	{
		leftPlayerTotemCount = MaxTotemCount;
		powerUpLeft = new PowerUp
		{
			PowerType = PowerUp.PowerUpType.ChangeTower
		};
		PowerUpButtonLeft.interactable = true;
	}

	/// <summary>
	/// Fires the stored power-up, if any, then empties the left bar.
	/// </summary>
	public void ActionUsePowerUpLeft()
	{
		powerBarAnimatorLeft.SetTrigger("StartIdle");
		if (powerUpLeft != null)
		{
			UsePowerUp(powerUpLeft.PowerType, AnimalPlayerSide.Side.Left, send: true);
		}
		leftPlayerTotemCount = 0;
		// Zeroed before AnimateLeftBar so its tween runs from 0 to 0 and the else branch there
		// swaps the button back to the team sprite.
		SpriteFillbarLeft.fillAmount = 0f;
		AnimateLeftBar();
		PowerUpButtonLeft.interactable = false;
		PowerUpActiveFxLeft.SetActive(false);
		SpiritbarActiveFxLeft.SetActive(false);
		powerUpLeft = null;
		ImagePowerUpLeft.sprite = GetSpriteForPowerUp(PowerUp.PowerUpType.None);
		ImagePowerUpLeft.SetNativeSize();
	}

	public void ActionUsePowerUpRight()
	{
		powerBarAnimatorRight.SetTrigger("StartIdle");
		if (powerUpRight != null)
		{
			UsePowerUp(powerUpRight.PowerType, AnimalPlayerSide.Side.Right, send: true);
		}
		rightPlayerTotemCount = 0;
		SpriteFillbarRight.fillAmount = 0f;
		AnimateRightBar();
		PowerUpActiveFxRight.SetActive(false);
		SpiritbarActiveFxRight.SetActive(false);
		PowerUpButtonRight.interactable = false;
		powerUpRight = null;
		ImagePowerUpRight.sprite = GetSpriteForPowerUp(PowerUp.PowerUpType.None);
		ImagePowerUpRight.SetNativeSize();
	}

	/// <summary>
	/// Same emptying as ActionUsePowerUpRight, but the type comes from the caller and not
	/// powerUpRight, and send is false.
	/// </summary>
	public void OtherPlayerUsePowerUp(PowerUp.PowerUpType powerUpType)
	{
		powerBarAnimatorRight.SetTrigger("StartIdle");
		UsePowerUp(powerUpType, AnimalPlayerSide.Side.Right, send: false);
		rightPlayerTotemCount = 0;
		SpriteFillbarRight.fillAmount = 0f;
		AnimateRightBar();
		PowerUpActiveFxRight.SetActive(false);
		SpiritbarActiveFxRight.SetActive(false);
		PowerUpButtonRight.interactable = false;
		powerUpRight = null;
		ImagePowerUpRight.sprite = GetSpriteForPowerUp(PowerUp.PowerUpType.None);
		ImagePowerUpRight.SetNativeSize();
	}

	/// <summary>
	/// Adds amount to one side without a bound. The rise sound plays after 0.4 s and the bar
	/// animates after 1 s, where overflow is clamped. Each call schedules its own Invoke, so
	/// several quick calls each animate.
	/// </summary>
	public void DestroyTotems(AnimalPlayerSide.Side side, int amount)
	{
		Invoke("PlayPowerBarSound", 0.4f);
		switch (side)
		{
			case AnimalPlayerSide.Side.Left:
				leftPlayerTotemCount += amount;
				Invoke("AnimateLeftBar", 1f);
				break;
			case AnimalPlayerSide.Side.Right:
				rightPlayerTotemCount += amount;
				Invoke("AnimateRightBar", 1f);
				break;
		}
	}

	/// <summary>
	/// Same as DestroyTotems with a fixed charge of 2 per call; five calls on an empty bar reach
	/// MaxTotemCount.
	/// </summary>
	public void MoveToTrash(AnimalPlayerSide.Side side)
	{
		Invoke("PlayPowerBarSound", 0.4f);
		switch (side)
		{
		case AnimalPlayerSide.Side.Left:
			leftPlayerTotemCount += 2;
			Invoke("AnimateLeftBar", 1f);
			break;
		case AnimalPlayerSide.Side.Right:
			rightPlayerTotemCount += 2;
			Invoke("AnimateRightBar", 1f);
			break;
		}
	}

	private void PlayPowerBarSound()
	{
		SoundController.Instance.PlayPowerbarRiseSound();
	}

	public void StartPowerBarAnimation()
	{
		// Moves the left bar under the dialog root and onto the Dialog layer so it shows above a
		// dialog while it pulses.
		BarLeft.transform.SetParent(DialogManager.Instance.transform);
		BarLeft.layer = LayerMask.NameToLayer("Dialog");
		BarLeft.GetComponent<ButtonScaleAnimation>().StartInitTweenType();
	}

	public void StopPowerBarAnimation()
	{
		BarLeft.transform.SetParent(barLeftParentTransform);
		// Returning as first sibling draws the bar behind its siblings again.
		BarLeft.transform.SetAsFirstSibling();
		BarLeft.layer = LayerMask.NameToLayer("UI");
		BarLeft.GetComponent<ButtonScaleAnimation>().StopButtonScale();
	}

	/// <summary>
	/// Builds a fresh PowerUp for the event instead of passing the stored one, so the remote path
	/// works without a stored power-up. Only Transform and ChangeTower spawn an effect here.
	/// </summary>
	private void UsePowerUp(PowerUp.PowerUpType powerUpType, AnimalPlayerSide.Side playerSide, bool send)
	{
		PowerUp powerUp = new PowerUp();
		powerUp.PowerType = powerUpType;
		powerUp.PlayerSide = playerSide;
		switch (powerUpType)
		{
			case PowerUp.PowerUpType.Transform:
				Object.Instantiate(FxController.Instance.SwitchAnimalsFx);
				break;
			case PowerUp.PowerUpType.ChangeTower:
				Object.Instantiate(FxController.Instance.TotemSwitchFx);
				break;
		}
		if (OnUsePowerUp != null)
		{
			OnUsePowerUp(powerUp, send);
		}
	}

	/// <summary>
	/// Called by Invoke, from ActionUsePowerUpLeft and so by name from elsewhere. Example: a count
	/// of 13 is clamped to 10, the button becomes usable, and a power-up is rolled only if none is
	/// stored, so later charges keep it.
	/// </summary>
	private void AnimateLeftBar()
	{
		if (leftPlayerTotemCount >= MaxTotemCount)
		{
			leftPlayerTotemCount = MaxTotemCount;
			PowerUpButtonLeft.interactable = true;
			PowerUpActiveFxLeft.SetActive(true);
			SpiritbarActiveFxLeft.SetActive(true);
			if (powerUpLeft == null)
			{
				powerUpLeft = PowerUp.GetRandomPowerUp(currentGameScreen);
				powerUpLeft.PlayerSide = AnimalPlayerSide.Side.Left;
				if (OnPowerUpAvailable != null)
				{
					OnPowerUpAvailable(powerUpLeft);
				}
				ImagePowerUpLeft.sprite = GetSpriteForPowerUp(powerUpLeft.PowerType);
				ImagePowerUpLeft.SetNativeSize();
				powerBarAnimatorLeft.SetTrigger("StartPowerup");
			}
			// Once full, the button always shows the active sprite, whatever the team.
			ImagePowerButtonLeft.sprite = powerUpActiveSprite;
		}
		else
		{
			PowerUpButtonLeft.interactable = false;
			switch (leftTeam)
			{
				case GameState.Team.Maya:
					ImagePowerButtonLeft.sprite = powerUpSpriteMaya;
					break;
				case GameState.Team.Native:
					ImagePowerButtonLeft.sprite = powerUpSpriteNative;
					break;
			}
		}
		if (BarLeft.activeSelf)
		{
			// The left glow uses a negative progress so it sits on the opposite side of the bar's
			// origin from the right glow. For example, count 5 gives -0.5 and x = -83.5.
			AddGlowEffect(SpriteFillbarLeft.gameObject, -leftPlayerTotemCount / 10f);
		}
		// This stops the left bar's running fill tween before the new one starts. Each bar's fill
		// tween runs on that bar's own fill object, so the right bar's tween is left running.
		iTween.Stop(SpriteFillbarLeft.gameObject);
		// The target is count / 10, so 7 gives 0.7; the tween calls UpdateLeftBar on this object
		// for each frame over 0.2 s.
		iTween.ValueTo(SpriteFillbarLeft.gameObject, iTween.Hash("from", SpriteFillbarLeft.fillAmount, "to", leftPlayerTotemCount / 10f, "onupdatetarget", base.gameObject, "onupdate", "UpdateLeftBar", "time", 0.2f, "easetype", iTween.EaseType.easeInOutBack));
	}

	private void AnimateRightBar()
	{
		if (rightPlayerTotemCount >= MaxTotemCount)
		{
			rightPlayerTotemCount = MaxTotemCount;
			PowerUpActiveFxRight.SetActive(true);
			SpiritbarActiveFxRight.SetActive(true);
			// Only in local multiplayer can the right button be pressed; elsewhere the right
			// side's power-up is used through OtherPlayerUsePowerUp.
			if (currentGameScreen == GameState.GameScreen.LocalMultiplayer)
			{
				PowerUpButtonRight.interactable = true;
			}
			if (powerUpRight == null)
			{
				powerUpRight = PowerUp.GetRandomPowerUp(currentGameScreen);
				powerUpRight.PlayerSide = AnimalPlayerSide.Side.Right;
				if (OnPowerUpAvailable != null)
				{
					OnPowerUpAvailable(powerUpRight);
				}
				ImagePowerUpRight.sprite = GetSpriteForPowerUp(powerUpRight.PowerType);
				ImagePowerUpRight.SetNativeSize();
				powerBarAnimatorRight.SetTrigger("StartPowerup");
			}
			ImagePowerButtonRight.sprite = powerUpActiveSprite;
		}
		else
		{
			PowerUpButtonRight.interactable = false;
			switch (rightTeam)
			{
				case GameState.Team.Maya:
					ImagePowerButtonRight.sprite = powerUpSpriteMaya;
					break;
				case GameState.Team.Native:
					ImagePowerButtonRight.sprite = powerUpSpriteNative;
					break;
			}
		}
		if (BarRight.activeSelf)
		{
			// Count 5 gives progress 0.5 and a glow at x = 187 * 0.5 - 10 = 83.5.
			AddGlowEffect(SpriteFillbarRight.gameObject, rightPlayerTotemCount / 10f);
		}
		iTween.Stop(SpriteFillbarRight.gameObject);
		iTween.ValueTo(SpriteFillbarRight.gameObject, iTween.Hash("from", SpriteFillbarRight.fillAmount, "to", rightPlayerTotemCount / 10f, "onupdatetarget", base.gameObject, "onupdate", "UpdateRightBar", "time", 0.2f, "easetype", iTween.EaseType.easeInOutBack));
	}

	/// <summary>
	/// Spawns a glow under the fill object at 187 units per full bar, pulled 10 units back toward
	/// the origin. A progress of 0 takes the else branch and lands at x = 10.
	/// </summary>
	private void AddGlowEffect(GameObject parent, float progress)
	{
		GameObject glowFx = Object.Instantiate(SpiritbarGlowFx);
		glowFx.transform.SetParent(parent.transform);
		glowFx.transform.localScale = Vector3.one;
		if (progress > 0f)
		{
			glowFx.transform.localPosition = new Vector3(187f * progress - 10f, 0f, 0f);
		}
		else
		{
			glowFx.transform.localPosition = new Vector3(187f * progress + 10f, 0f, 0f);
		}
	}

	private void UpdateLeftBar(float newValue)
	{
		SpriteFillbarLeft.fillAmount = newValue;
	}

	private void UpdateRightBar(float newValue)
	{
		SpriteFillbarRight.fillAmount = newValue;
	}

	/// <summary>
	/// The panel slides to y = 65 after a 2 s delay. Stopping first keeps an earlier slide from
	/// fighting this one.
	/// </summary>
	private void AnimateIn()
	{
		iTween.Stop(PowerBars.gameObject);
		iTween.ValueTo(PowerBars.gameObject, iTween.Hash("delay", 2f, "from", PowerBars.anchoredPosition3D.y, "to", 65f, "onupdatetarget", base.gameObject, "onupdate", "UpdatePowerBarPos", "easetype", iTween.EaseType.easeInOutBack));
	}

	private void AnimateOut()
	{
		iTween.Stop(PowerBars.gameObject);
		// Slides to y = -80 immediately, with no delay, when a screen has no power bars.
		iTween.ValueTo(PowerBars.gameObject, iTween.Hash("from", PowerBars.anchoredPosition3D.y, "to", -80f, "onupdatetarget", base.gameObject, "onupdate", "UpdatePowerBarPos", "easetype", iTween.EaseType.easeInOutBack));
	}

	private void UpdatePowerBarPos(float value)
	{
		// Sets x and z to 0, so only the y value from the tween survives.
		PowerBars.anchoredPosition3D = new Vector3(0f, value, 0f);
	}

	private void HandleOnSaveGameLoaded(SaveGame savegame)
	{
		// A loaded save gives one team, so both sides are styled with it until OnSidesChanged
		// supplies two.
		AdjustPowerbarStyle(savegame.CurrentTeam, savegame.CurrentTeam);
	}

	/// <summary>
	/// Team values other than Maya and Native keep the stored team but leave the sprites unchanged.
	/// The orbit image follows the left team only.
	/// </summary>
	private void AdjustPowerbarStyle(GameState.Team left, GameState.Team right)
	{
		leftTeam = left;
		switch (leftTeam)
		{
			case GameState.Team.Maya:
				ImagePowerButtonLeft.sprite = powerUpSpriteMaya;
				ImagePowerBarLeft.sprite = BarSpriteMaya;
				ImagePowerBarOverlayLeft.sprite = OverlaySpriteMaya;
				ImageObital.sprite = OrbitSpriteMaya;
				break;
			case GameState.Team.Native:
				ImagePowerButtonLeft.sprite = powerUpSpriteNative;
				ImagePowerBarLeft.sprite = BarSpriteNative;
				ImagePowerBarOverlayLeft.sprite = OverlaySpriteNative;
				ImageObital.sprite = OrbitSpriteNative;
				break;
		}
		rightTeam = right;
		switch (rightTeam)
		{
			case GameState.Team.Maya:
				ImagePowerButtonRight.sprite = powerUpSpriteMaya;
				ImagePowerBarRight.sprite = BarSpriteMaya;
				ImagePowerBarOverlayRight.sprite = OverlaySpriteMaya;
				break;
			case GameState.Team.Native:
				ImagePowerButtonRight.sprite = powerUpSpriteNative;
				ImagePowerBarRight.sprite = BarSpriteNative;
				ImagePowerBarOverlayRight.sprite = OverlaySpriteNative;
				break;
		}
	}

	/// <summary>
	/// powerUpSprites needs at least six entries; index 0 serves None and any type not listed.
	/// </summary>
	private Sprite GetSpriteForPowerUp(PowerUp.PowerUpType powerUpType)
	{
		switch (powerUpType)
		{
			case PowerUp.PowerUpType.Freeze:
				return powerUpSprites[1];
			case PowerUp.PowerUpType.Plopp:
				return powerUpSprites[2];
			case PowerUp.PowerUpType.Time:
				return powerUpSprites[3];
			case PowerUp.PowerUpType.ChangeTower:
				return powerUpSprites[4];
			case PowerUp.PowerUpType.Transform:
				return powerUpSprites[5];
			default:
				return powerUpSprites[0];
		}
	}

	/// <summary>
	/// Shows or hides the buttons' objects, unlike interactable, which only enables a visible
	/// button.
	/// </summary>
	private void UnlockPowerUpButtons()
	{
		PowerUpButtonLeft.gameObject.SetActive(true);
		PowerUpButtonRight.gameObject.SetActive(true);
	}

	private void LockPowerUpButtons()
	{
		PowerUpButtonLeft.gameObject.SetActive(false);
		PowerUpButtonRight.gameObject.SetActive(false);
	}
}
