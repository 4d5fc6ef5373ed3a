/*
 * Chooses the sprite and brightness of one side's totem background from team, screen and
 * multiplayer events. Sprites follow the team on that side. On the menu, the left side shows the
 * current team and the right side shows the other team. Brightness is faded only on the right
 * side, through FadeInOut, which sets the colour to equal grey levels. Objects marked IsGround
 * skip every screen, waiting-room and challenge handler, and only react to the two team-change
 * handlers.
 */
using UnityEngine;

public class SetTotemBackground : MonoBehaviour
{
	public SpriteRenderer TotemBackground;
	public Sprite TotemBackgroundMaya;
	public Sprite TotemBackgroundNative;
	public AnimalPlayerSide.Side CurrentSide;
	[SerializeField] bool IsGround;

	void OnEnable ()
	{
		GameState.OnSidesChanged += HandleOnSidesChanged;
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
		HighscoreManager.OnSetTotemTeam += HandleOnSidesChanged;
    // Resets the colour to full white on enable, so a dimming left over from an earlier screen
    // does not carry over.
    TotemBackground.color = new Vector4 (1.0f, 1.0f, 1.0f, 1.0f);
		// Also subscribes to HighscoreManager.OnSetTotemTeam, which uses the (team, side) overload
		// of HandleOnSidesChanged.
		MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomPlayerDataArrived += HandleOnMultiplayerWaitingRoomPlayerDataArrived;
		ResultScreenManager.OnResultScreenChallengeSend += HandleOnResultScreenChallengeSend;
	}

	void OnDisable ()
	{
		GameState.OnSidesChanged -= HandleOnSidesChanged;
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
		HighscoreManager.OnSetTotemTeam -= HandleOnSidesChanged;
		MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomPlayerDataArrived -= HandleOnMultiplayerWaitingRoomPlayerDataArrived;
		ResultScreenManager.OnResultScreenChallengeSend -= HandleOnResultScreenChallengeSend;
	}

  /// <summary>
  /// An unknown opponent dims the right totem to 0.25 brightness, and a known one brings it back to
  /// 1, over 1 second.
  /// </summary>
  void HandleOnMultiplayerWaitingRoomPlayerDataArrived (bool isUnknown)
  {
    if (IsGround)
      return;

    if (CurrentSide != AnimalPlayerSide.Side.Right)
      return;

    if (isUnknown) {
      // The tween starts from the red channel, which stands for the whole colour because FadeInOut
      // keeps red, green and blue equal. For example, going from 1 to 0.25 leaves the sprite at a
      // quarter of its brightness.
      iTween.ValueTo (this.gameObject, iTween.Hash ("from", TotemBackground.color.r, "to", 0.25f, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f, "onupdate", "FadeInOut", "onupdatetarget", this.gameObject));
    } else {
      iTween.ValueTo (this.gameObject, iTween.Hash ("from", TotemBackground.color.r, "to", 1, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f, "onupdate", "FadeInOut", "onupdatetarget", this.gameObject));
		}
	}

	void HandleOnResultScreenChallengeSend ()
	{
		if (IsGround)
			return;
	
		if (CurrentSide != AnimalPlayerSide.Side.Right)
			return;

		iTween.ValueTo (this.gameObject, iTween.Hash ("from", TotemBackground.color.r, "to", 0.25f, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f, "onupdate", "FadeInOut", "onupdatetarget", this.gameObject));
		
	}

	void HandleOnGameScreenChanged (GameState.GameScreen currentScreen)
	{
		if (IsGround)
			return;

		// Each screen change first sets the sprite from the team now on this side.
		if (CurrentSide == AnimalPlayerSide.Side.Left) {
			if (GameState.Instance.LeftTeam == GameState.Team.Maya)
				TotemBackground.sprite = TotemBackgroundMaya;
			if (GameState.Instance.LeftTeam == GameState.Team.Native)
				TotemBackground.sprite = TotemBackgroundNative;
		}
		
		if (CurrentSide == AnimalPlayerSide.Side.Right) {
			if (GameState.Instance.RightTeam == GameState.Team.Maya)
				TotemBackground.sprite = TotemBackgroundMaya;
			if (GameState.Instance.RightTeam == GameState.Team.Native)
				TotemBackground.sprite = TotemBackgroundNative;
		}
		
		// The menu restores full brightness and overrides the sprite set above. For example, with
		// CurrentTeam Maya, the left side shows the Maya sprite and the right side shows the
		// Native sprite.
		if (currentScreen == GameState.GameScreen.Menu) {
      TotemBackground.color = new Vector4 (1.0f, 1.0f, 1.0f, 1.0f);

			if (CurrentSide == AnimalPlayerSide.Side.Left) {
				if (GameState.Instance.CurrentTeam == GameState.Team.Maya)
					TotemBackground.sprite = TotemBackgroundMaya;
				if (GameState.Instance.CurrentTeam == GameState.Team.Native)
					TotemBackground.sprite = TotemBackgroundNative;
			}
			
			if (CurrentSide == AnimalPlayerSide.Side.Right) {
				if (GameState.Instance.CurrentTeam == GameState.Team.Maya)
					TotemBackground.sprite = TotemBackgroundNative;
				if (GameState.Instance.CurrentTeam == GameState.Team.Native)
					TotemBackground.sprite = TotemBackgroundMaya;
			}
		}

		// The waiting screen and the challenger screen dim the right totem to 0.25, while the
		// challenged screen brings it back to full brightness.
		if (currentScreen == GameState.GameScreen.WaitingScreen && CurrentSide == AnimalPlayerSide.Side.Right) {
			iTween.ValueTo (this.gameObject, iTween.Hash ("from", TotemBackground.color.r, "to", 0.25f, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f, "onupdate", "FadeInOut", "onupdatetarget", this.gameObject));
		}
		
		if (currentScreen == GameState.GameScreen.NetworkChallengeChallenger && CurrentSide == AnimalPlayerSide.Side.Right) {
			iTween.ValueTo (this.gameObject, iTween.Hash ("from", TotemBackground.color.r, "to", 0.25f, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f, "onupdate", "FadeInOut", "onupdatetarget", this.gameObject));
		}
		
		if (currentScreen == GameState.GameScreen.NetworkChallengeChallenged && CurrentSide == AnimalPlayerSide.Side.Right) {
			iTween.ValueTo (this.gameObject, iTween.Hash ("from", TotemBackground.color.r, "to", 1.0f, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f, "onupdate", "FadeInOut", "onupdatetarget", this.gameObject));
		}
	}
	
	void HandleOnSidesChanged (GameState.Team leftTeam, GameState.Team rightTeam)
	{
		// On the menu, non-ground totems take the menu layout from HandleOnGameScreenChanged, not
		// the event's team pairing. Ground totems fall through and use the pairing.
		if (GameState.Instance.CurrentScreen == GameState.GameScreen.Menu && !IsGround) {
			HandleOnGameScreenChanged (GameState.GameScreen.Menu);
			return;
		}

		if (CurrentSide == AnimalPlayerSide.Side.Left) {
			if (leftTeam == GameState.Team.Maya)
				TotemBackground.sprite = TotemBackgroundMaya;
			if (leftTeam == GameState.Team.Native)
				TotemBackground.sprite = TotemBackgroundNative;
		}
		
		if (CurrentSide == AnimalPlayerSide.Side.Right) {
			if (rightTeam == GameState.Team.Maya)
				TotemBackground.sprite = TotemBackgroundMaya;
			if (rightTeam == GameState.Team.Native)
				TotemBackground.sprite = TotemBackgroundNative;
		}
	}
	
	/// <summary>
	/// Overload for events aimed at one side: only the totem whose CurrentSide matches changes its
	/// sprite.
	/// </summary>
	void HandleOnSidesChanged (GameState.Team team, AnimalPlayerSide.Side side)
	{
		if (CurrentSide == side) {
			if (team == GameState.Team.Maya)
				TotemBackground.sprite = TotemBackgroundMaya;
			if (team == GameState.Team.Native)
				TotemBackground.sprite = TotemBackgroundNative;
		}
	}

	void FadeInOut (float value)
	{
		TotemBackground.color = new Vector4 (value, value, value, 1.0f);
	}
}
