/*
 * Fires the animator's StartWind trigger repeatedly, each time after a random 5 to 9 whole
 * seconds, while enabled.
 */
using UnityEngine;

public class BushAnimator : MonoBehaviour {

	[SerializeField]
	private Animator animator;

	void OnEnable () {
		CancelInvoke("AnimateBush");
		Invoke ("AnimateBush", Random.Range (5, 10));
	}
	
	void OnDisable () {
		CancelInvoke("AnimateBush");
	}

	void AnimateBush () {
		animator.SetTrigger ("StartWind");
		Invoke("AnimateBush", Random.Range (5,10));
	}
}
