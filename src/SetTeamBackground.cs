/*
 * Cross-fades the full-screen team backgrounds when the left and right teams change, and slides
 * them sideways for the network challenge screens. HandleOnSidesChanged picks one of four team
 * pairings, tweens the fill of the two single-team images toward 0 or 1, and schedules
 * DisableBackground to deactivate whatever should no longer show. The fill tweens report each step
 * through FadeInMaya and FadeInNative on this object. HandleOnGameScreenChanged moves all four
 * background objects together, so they stay lined up.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using ArabicSupport;
using I2.Loc;

public class SetTeamBackground : MonoBehaviour
{
	public Image BackgroundMaya;
	public Image BackgroundNative;
	public GameObject BackgroundMayaNativeMix;
	public GameObject BackgroundNativeMayaMix;

	// Use this for initialization
	void Start ()
	{
		GameState.Team teamPref = (GameState.Team)PlayerPrefs.GetInt ("team", 0);

		if (teamPref == GameState.Team.Maya || teamPref == GameState.Team.Native) {

		}
	}

	void OnEnable ()
	{
		GameState.OnSidesChanged += HandleOnSidesChanged;
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
	}

	void OnDisable ()
	{
		GameState.OnSidesChanged -= HandleOnSidesChanged;
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
	}

	void HandleOnSidesChanged (GameState.Team leftTeam, GameState.Team rightTeam)
	{
		// Cancels DisableBackground runs still pending from an earlier change, so they cannot
		// deactivate a background that this change has just turned back on.
		StopAllCoroutines ();

		if (leftTeam == GameState.Team.Maya && rightTeam == GameState.Team.Native) {
			// Both mixed backgrounds are switched off before the matching one is switched on, so
			// only one mix is active, and the chosen one is re-enabled even if it was already
			// active.
			BackgroundMayaNativeMix.SetActive (false);
			BackgroundNativeMayaMix.SetActive (false);

			BackgroundMayaNativeMix.SetActive (true);
			
			// Both single-team fills shrink to 0 over 2 seconds, uncovering the mixed background
			// that sits behind them.
			iTween.ValueTo (BackgroundNative.gameObject, iTween.Hash ("from", BackgroundNative.fillAmount, "to", 0, "easetype", iTween.EaseType.easeInQuint, "time", 2.0f, "onupdate", "FadeInNative", "onupdatetarget", this.gameObject));
			iTween.ValueTo (BackgroundMaya.gameObject, iTween.Hash ("from", BackgroundMaya.fillAmount, "to", 0, "easetype", iTween.EaseType.easeInQuint, "time", 2.0f, "onupdate", "FadeInMaya", "onupdatetarget", this.gameObject));
			
			// The 4-second delay is longer than the 2-second fade, so each image is deactivated
			// only after its fill has reached 0.
			StartCoroutine (DisableBackground (BackgroundNative.gameObject, 4.0f));
			StartCoroutine (DisableBackground (BackgroundMaya.gameObject, 4.0f));
		}

		if (leftTeam == GameState.Team.Native && rightTeam == GameState.Team.Maya) {
			BackgroundMayaNativeMix.SetActive (false);
			BackgroundNativeMayaMix.SetActive (false);
			
			BackgroundNativeMayaMix.SetActive (true);
			
			iTween.ValueTo (BackgroundNative.gameObject, iTween.Hash ("from", BackgroundNative.fillAmount, "to", 0, "easetype", iTween.EaseType.easeInQuint, "time", 2.0f, "onupdate", "FadeInNative", "onupdatetarget", this.gameObject));
			iTween.ValueTo (BackgroundMaya.gameObject, iTween.Hash ("from", BackgroundMaya.fillAmount, "to", 0, "easetype", iTween.EaseType.easeInQuint, "time", 2.0f, "onupdate", "FadeInMaya", "onupdatetarget", this.gameObject));
			
			StartCoroutine (DisableBackground (BackgroundNative.gameObject, 4.0f));
			StartCoroutine (DisableBackground (BackgroundMaya.gameObject, 4.0f));
		}

		// Maya on both sides: the Maya image is activated and filled to 1 while the Native fill
		// drops to 0. Both mixes and the Native image are switched off 4 seconds later, once the
		// Maya fill covers them. A pairing that matches none of the four cases changes nothing,
		// apart from the coroutines stopped above.
		if (leftTeam == GameState.Team.Maya && rightTeam == GameState.Team.Maya) {
			
			// The image is reactivated first because an earlier change may have deactivated it,
			// and a tween on an inactive object would not run.
			BackgroundMaya.gameObject.SetActive(true);
			iTween.ValueTo (BackgroundNative.gameObject, iTween.Hash ("from", BackgroundNative.fillAmount, "to", 0, "easetype", iTween.EaseType.easeInQuint, "time", 2.0f, "onupdate", "FadeInNative", "onupdatetarget", this.gameObject));
			iTween.ValueTo (BackgroundMaya.gameObject, iTween.Hash ("from", BackgroundMaya.fillAmount, "to", 1, "easetype", iTween.EaseType.easeInQuint, "time", 2.0f, "onupdate", "FadeInMaya", "onupdatetarget", this.gameObject));

			StartCoroutine (DisableBackground (BackgroundMayaNativeMix.gameObject, 4.0f));
			StartCoroutine (DisableBackground (BackgroundNativeMayaMix.gameObject, 4.0f));
			StartCoroutine (DisableBackground (BackgroundNative.gameObject, 4.0f));
		}
		
		// Mirror of the Maya-Maya case with the two single-team images swapped.
		if (leftTeam == GameState.Team.Native && rightTeam == GameState.Team.Native) {

			BackgroundNative.gameObject.SetActive(true);
			iTween.ValueTo (BackgroundNative.gameObject, iTween.Hash ("from", BackgroundNative.fillAmount, "to", 1, "easetype", iTween.EaseType.easeInQuint, "time", 2.0f, "onupdate", "FadeInNative", "onupdatetarget", this.gameObject));
			iTween.ValueTo (BackgroundMaya.gameObject, iTween.Hash ("from", BackgroundMaya.fillAmount, "to", 0, "easetype", iTween.EaseType.easeInQuint, "time", 2.0f, "onupdate", "FadeInMaya", "onupdatetarget", this.gameObject));

			StartCoroutine (DisableBackground (BackgroundMayaNativeMix.gameObject, 4.0f));
			StartCoroutine (DisableBackground (BackgroundNativeMayaMix.gameObject, 4.0f));
			StartCoroutine (DisableBackground (BackgroundMaya.gameObject, 4.0f));
		}
	}

	void HandleOnGameScreenChanged (GameState.GameScreen currentScreen)
	{
		// Both network challenge screens shift every background to local x 250 over 1 second. Any
		// other screen moves them back to local x 0.
		if (currentScreen == GameState.GameScreen.NetworkChallengeChallenger || currentScreen == GameState.GameScreen.NetworkChallengeChallenged) {
			
			iTween.MoveTo (BackgroundMaya.gameObject, iTween.Hash ("x", 250.0f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f));
			iTween.MoveTo (BackgroundNative.gameObject, iTween.Hash ("x", 250.0f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f));
			iTween.MoveTo (BackgroundMayaNativeMix.gameObject, iTween.Hash ("x", 250.0f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f));
			iTween.MoveTo (BackgroundNativeMayaMix.gameObject, iTween.Hash ("x", 250.0f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f));

		} else {
			
			iTween.MoveTo (BackgroundMaya.gameObject, iTween.Hash ("x", 0.0f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f));
			iTween.MoveTo (BackgroundNative.gameObject, iTween.Hash ("x", 0.0f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f));
			iTween.MoveTo (BackgroundMayaNativeMix.gameObject, iTween.Hash ("x", 0.0f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f));
			iTween.MoveTo (BackgroundNativeMayaMix.gameObject, iTween.Hash ("x", 0.0f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 1.0f));

		}
	}

	/// <summary>
	/// Called by the iTween ValueTo started above, once per frame of the tween, with the current
	/// fill value between the start fill and the target.
	/// </summary>
	void FadeInMaya (float value)
	{
		BackgroundMaya.fillAmount = value;
	}

	void FadeInNative (float value)
	{
		BackgroundNative.fillAmount = value;
	}

	/// <summary>
	/// After the delay, stops every iTween on the object, including a pending fill or move. It
	/// waits one frame end before deactivating the object so the stop has taken effect.
	/// </summary>
	IEnumerator DisableBackground (GameObject backgroundGO, float delay)
	{
		yield return new WaitForSeconds (delay);
		iTween.Stop (backgroundGO);
		yield return new WaitForEndOfFrame ();
		backgroundGO.SetActive (false);
	}
}
