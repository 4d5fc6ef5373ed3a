/*
 * Runs the tribe choice screen. It shows the chosen tribe's localized name, button sprite and
 * outline colour, and lets the player switch tribe or confirm it. Switching updates the label at
 * once to the other tribe. A coroutine then moves the totems off screen, flips GameState's current
 * team and brings the totems back. The label is also set from a save game when one is loaded, or
 * when one already exists as the component is enabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;

public class SetTribe : MonoBehaviour
{
  [SerializeField] Text TeamDescriptionText;
  [SerializeField] Outline TeamDescriptionTextOutline;
  [SerializeField] Image TeamBackgroundButtonImage;
  [SerializeField] Sprite TeamBackgroundButtonNativeImage;
  [SerializeField] Sprite TeamBackgroundButtonMayaImage;

	public void ActionChangeTeam ()
	{
		// Sends the totems off screen first, so the team flip 0.5 seconds later happens while they
		// are hidden.
		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.OffScreen;

		// The label shows the team that CurrentTeam is about to become. For example, when
		// CurrentTeam is Maya, the Wood text and Native sprite appear before the flip to Native.
		if (GameState.Instance.CurrentTeam == GameState.Team.Maya) {
			TeamDescriptionText.text = ScriptLocalization.Get ("Tribe.Wood");
			TeamBackgroundButtonImage.sprite = TeamBackgroundButtonNativeImage;
			TeamDescriptionTextOutline.effectColor = new Color (0.5411765f, 0.1411765f, 0.0f);
		} else {
			TeamDescriptionText.text = ScriptLocalization.Get ("Tribe.Maya");
			TeamBackgroundButtonImage.sprite = TeamBackgroundButtonMayaImage;
			TeamDescriptionTextOutline.effectColor = new Color (0.2509804f, 0.1921569f, 0.1490196f);
		}

		// Restarts the timing on repeated presses. Since CurrentTeam only changes inside the
		// coroutine, two presses within 0.5 seconds give one flip, not two.
		StopAllCoroutines ();
		StartCoroutine (ChangeTeamAnimation ());
	}

	public void ActionChooseTeam ()
	{
		// Marks the tribe as chosen before UpdateGameState, so the update includes the flag. The
		// menu is then closed, the event logged and a match started.
		GameState.Instance.CurrentSaveGame.IsTribeChoosen = true;
		GameState.Instance.UpdateGameState ();
		GUIManager.Instance.CloseMainMenu ();

		AnalyticsController.Instance.LogEvent ("ChooseTeam", "Team", GameState.Instance.CurrentTeam.ToString(), true);

		GooglePlayMultiplayerManager.Instance.StartMatchGame ();
	}

	void OnEnable ()
	{
		// Fills the label from a save game that is already loaded, since the load event may have
		// fired before this component was enabled.
		if (GameState.Instance.CurrentSaveGame != null)
			HandleOnSaveGameLoaded (GameState.Instance.CurrentSaveGame);
		
		GoogleSavedGames.OnSaveGameLoaded += HandleOnSaveGameLoaded;
	}

	void OnDisable ()
	{
		GoogleSavedGames.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
	}

	void HandleOnSaveGameLoaded (SaveGame saveGame)
	{
		// Any team other than Maya is shown as the Wood tribe.
		if (saveGame.CurrentTeam == GameState.Team.Maya) {
			TeamDescriptionText.text = ScriptLocalization.Get ("Tribe.Maya");
			TeamBackgroundButtonImage.sprite = TeamBackgroundButtonMayaImage;
			TeamDescriptionTextOutline.effectColor = new Color (0.2509804f, 0.1921569f, 0.1490196f);
		} else {
			TeamDescriptionText.text = ScriptLocalization.Get ("Tribe.Wood");
			TeamBackgroundButtonImage.sprite = TeamBackgroundButtonNativeImage;
			TeamDescriptionTextOutline.effectColor = new Color (0.5411765f, 0.1411765f, 0.0f);
		}
	}

	IEnumerator ChangeTeamAnimation ()
	{
		yield return new WaitForSeconds (0.5f);

		// Both sides get the new team, and the 0.5-second wait that follows lets the backgrounds
		// change before the totems return to the menu position.
		GameState.Instance.CurrentTeam = GameState.Instance.CurrentTeam == GameState.Team.Maya ? GameState.Team.Native : GameState.Team.Maya;
		GameState.Instance.SetTeams (GameState.Instance.CurrentTeam, GameState.Instance.CurrentTeam);

		yield return new WaitForSeconds (0.5f);

		GameState.Instance.CurrentTotemPosition = GameState.TotemPosition.Menu;
	}
}
