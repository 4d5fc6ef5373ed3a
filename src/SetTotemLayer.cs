/*
 * Moves the totem into the Dialog layer while the waiting room, the result screen or the tutorial
 * result screen is open, and back to the Default layer when one of them closes.
 */
using UnityEngine;

public class SetTotemLayer : MonoBehaviour
{
	void OnEnable ()
	{
		MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomChanged += HandleOnMultiplayerWaitingRoomChanged;
		ResultScreenManager.OnResultScreenOpened += HandleOnMultiplayerWaitingRoomChanged;
		TutorialResultScreenManager.OnTutorialResultScreenOpened += HandleOnMultiplayerWaitingRoomChanged;
	}
	
	void OnDisable ()
	{
		MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomChanged -= HandleOnMultiplayerWaitingRoomChanged;
		ResultScreenManager.OnResultScreenOpened -= HandleOnMultiplayerWaitingRoomChanged;
		TutorialResultScreenManager.OnTutorialResultScreenOpened -= HandleOnMultiplayerWaitingRoomChanged;
	}
	
	void HandleOnMultiplayerWaitingRoomChanged (bool isOpen)
	{
    if (isOpen) {
			// Cancels a switch back to Default still queued from an earlier close, so it cannot
			// undo the Dialog layer if a screen opens again within one second.
			CancelInvoke ("ChangeLayerToDefault");
      gameObject.layer = LayerMask.NameToLayer ("Dialog");
		}else {
			Invoke ("ChangeLayerToDefault", 1.0f);
			ChangeLayerToDefault ();
		}
	}

	void ChangeLayerToDefault ()
	{
		gameObject.layer = LayerMask.NameToLayer ("Default");
	}
}
