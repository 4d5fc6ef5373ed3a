/*
 * Plays a shake animation on one side's totem tower whenever a totem is placed on that side,
 * picking the strength from the animal's weight.
 */
using UnityEngine;

public class ShakeTotemTower : MonoBehaviour
{
	[SerializeField] AnimalPlayerSide.Side currentSide;
	[SerializeField] Animator currentAnimator;

	void OnEnable ()
	{
		TotemSlots.OnTotemPlaced += HandleOnTotemPlaced;
	}
	
	void OnDisable ()
	{
		TotemSlots.OnTotemPlaced -= HandleOnTotemPlaced;
	}

	void HandleOnTotemPlaced (int animalWeight, AnimalPlayerSide.Side side)
	{
		if (side != currentSide)
			return;

		// Clears all three triggers first, so a trigger left unused from an earlier placement
		// cannot fire together with the new one.
		currentAnimator.ResetTrigger ("StartAnimHeavy");
		currentAnimator.ResetTrigger ("StartAnimMedium");
		currentAnimator.ResetTrigger ("StartAnimLight");

		// Weight above 15 gives the heavy shake, 11 to 15 the medium shake and 6 to 10 the light
		// shake. A weight of 5 or less plays nothing.
		if (animalWeight > 15) {
			currentAnimator.SetTrigger ("StartAnimHeavy");
			return;
		}

		if (animalWeight > 10) {
			currentAnimator.SetTrigger ("StartAnimMedium");
			return;
		}

		if (animalWeight > 5) {
			currentAnimator.SetTrigger ("StartAnimLight");
			return;
		}
	}
}
