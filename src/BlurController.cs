using UnityEngine;

public class BlurController :  MonoBehaviour {

	private UnityStandardAssets.ImageEffects.BlurOptimized blurEffect;

	void OnEnable(){
		blurEffect = this.gameObject.GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized> ();

		DialogManager.OnDialogOpenClosed += HandleOnDialogOpenClosed;
		MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomChanged += HandleOnDialogOpenClosed;
		ResultScreenManager.OnResultScreenOpened += HandleOnDialogOpenClosed;
		TutorialResultScreenManager.OnTutorialResultScreenOpened += HandleOnDialogOpenClosed;
		DialogTutorialMask.OnDialogTutorialMaskShown += HandleOnDialogOpenClosed;
	}

	void OnDisable(){
		DialogManager.OnDialogOpenClosed -= HandleOnDialogOpenClosed;
		MultiplayerWaitingRoomManager.OnMultiplayerWaitingRoomChanged -= HandleOnDialogOpenClosed;
		ResultScreenManager.OnResultScreenOpened -= HandleOnDialogOpenClosed;
		TutorialResultScreenManager.OnTutorialResultScreenOpened -= HandleOnDialogOpenClosed;
		DialogTutorialMask.OnDialogTutorialMaskShown -= HandleOnDialogOpenClosed;
	}

	/// <summary>
	/// One handler serves all five events, and each passes true when its screen opens.
	/// </summary>
	void HandleOnDialogOpenClosed (bool isOpen) {
		if(isOpen){
			// A fade-out still running would disable the blur at its end.
			iTween.Stop(this.gameObject);
			// The tween value reaches blurSize through FadeInOutBlur, which doubles it, so a
			// target of 1 gives a final blur size of 2.
			iTween.ValueTo (this.gameObject,iTween.Hash("from", blurEffect.blurSize, "to", 1, "easetype", iTween.EaseType.easeInOutQuint,"time", 1, "onupdatetarget", this.gameObject, "onupdate", "FadeInOutBlur"));
			blurEffect.enabled = true;
		}
		else{
			// Starting at half the current size makes the first update write that size back
			// unchanged, since FadeInOutBlur doubles the value. For example, 2 becomes a start of
			// 1 and is written as 2.
			// The blur is disabled once the fade-out has finished.
			iTween.ValueTo (this.gameObject,iTween.Hash("from", blurEffect.blurSize/2, "to", 0, "easetype", iTween.EaseType.easeInOutQuint,"time", 1, "onupdatetarget", this.gameObject, "onupdate", "FadeInOutBlur", "oncomplete", "DisableBlurEffect"));
		}
	}

	void DisableBlurEffect () {
		blurEffect.enabled = false;
	}

	void FadeInOutBlur(float value){
		blurEffect.blurSize = value*2;
	}
}
