/*
 * Slides one side's totem to a horizontal world position chosen by GameState.OnMoveTotem.
 * Positions are given for the right side, and the left side mirrors them through the factor -1.
 * Only the latest move runs, because each event stops the previous animation coroutine. For Menu,
 * Challenge and ResultMiddle, the right totem stays off screen.
 */
using UnityEngine;
using System.Collections;
using ArabicSupport;
using I2.Loc;

public class SetTotemPosition : MonoBehaviour
{
	public AnimalPlayerSide.Side CurrentSide;

	void OnEnable ()
	{
		GameState.OnMoveTotem += HandleOnMoveTotem;
	}
	
	void OnDisable ()
	{
		GameState.OnMoveTotem -= HandleOnMoveTotem;
	}
	
	void HandleOnMoveTotem (GameState.TotemPosition totemPosition)
	{
		// The sign flips every target x for the left side. For example, MenuLoading gives x 5.55
		// on the right and -5.55 on the left.
		int side = CurrentSide == AnimalPlayerSide.Side.Left ? -1 : 1;

		// A move still waiting out its delays is dropped, so only the latest move adds tweens.
		StopAllCoroutines ();
		StartCoroutine (AnimateTotems (totemPosition, side));
	}

	IEnumerator AnimateTotems (GameState.TotemPosition totemPosition, int side)
	{
		// Stops any running move before the short wait. The 0.001-second wait puts at least one
		// frame between stopping the old tween and starting the new one.
		iTween.Stop (gameObject);
		
		yield return new WaitForSeconds (0.001f);
		
		// These cases are independent ifs, so a position that matches none of them leaves the
		// totem where the stop left it.
		if (totemPosition == GameState.TotemPosition.OffScreen) 
		{
			// 14 units out is the off-screen position. All moves take 0.5 seconds and use world
			// coordinates, because "islocal" is not set.
			iTween.MoveTo (gameObject, iTween.Hash ("x", 14.0f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
		}

		if (totemPosition == GameState.TotemPosition.MenuLoading) 
		{
			iTween.MoveTo (gameObject, iTween.Hash ("x", 5.55f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
		}

		if (totemPosition == GameState.TotemPosition.Menu) 
		{
			iTween.MoveTo (gameObject, iTween.Hash ("x", 5.55f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));

			// The right totem's move toward the menu spot is stopped at once and replaced by a
			// move to x 14, so on the menu only the left totem shows, at x -5.55.
			if (CurrentSide == AnimalPlayerSide.Side.Right) {
				iTween.Stop (gameObject);

				yield return new WaitForSeconds (0.001f);
				iTween.MoveTo (gameObject, iTween.Hash ("x", 14.0f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
			}
		}

		if (totemPosition == GameState.TotemPosition.Challenge) 
		{
			iTween.MoveTo (gameObject, iTween.Hash ("x", 6.2f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));

			if (CurrentSide == AnimalPlayerSide.Side.Right) {
				iTween.Stop (gameObject);
				
				yield return new WaitForSeconds (0.001f);
				iTween.MoveTo (gameObject, iTween.Hash ("x", 14.0f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
			}
		}

		if (totemPosition == GameState.TotemPosition.Result) 
		{
			iTween.MoveTo (gameObject, iTween.Hash ("x", 2.0f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
		}

		if (totemPosition == GameState.TotemPosition.Multiplayer) 
		{
			iTween.MoveTo (gameObject, iTween.Hash ("x", 7.0f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
		}

		// Here the left totem moves to the centre, x 0, and the right one leaves the screen.
		if (totemPosition == GameState.TotemPosition.ResultMiddle) 
		{
			iTween.MoveTo (gameObject, iTween.Hash ("x", 0.0f, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));

			if (CurrentSide == AnimalPlayerSide.Side.Right) {
				iTween.Stop (gameObject);
				
				yield return new WaitForSeconds (0.001f);
				iTween.MoveTo (gameObject, iTween.Hash ("x", 14.0f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
			}
		}

		if (totemPosition == GameState.TotemPosition.ChallengeMultiplayer) 
		{
			iTween.MoveTo (gameObject, iTween.Hash ("x", 7.0f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
		}

		if (totemPosition == GameState.TotemPosition.MultiplayerWaitingRoom) 
		{
			iTween.MoveTo (gameObject, iTween.Hash ("x", 7.0f * side, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.5f));
		}
	}
}
