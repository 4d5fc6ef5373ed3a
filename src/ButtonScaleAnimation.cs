/*
 * Plays a looping iTween scale effect on its own GameObject, of a kind chosen in the Inspector.
 * OnEnable records the current scale and, if playOnEnable is set, starts the effect after 0.05
 * seconds. OnDisable stops the tween and restores the recorded scale, so every enable starts from
 * the original size.
 */
using UnityEngine;

public class ButtonScaleAnimation : MonoBehaviour {

	[SerializeField]
	private TweenScaleType tweenScaleType;

	private Vector3 buttonSpawnScale;
    /// <summary>
    /// ScaleBy multiplies the scale, so x shrinks to 90 percent and y grows to 110 percent before
    /// ping-ponging back.
    /// </summary>
    private Vector3 buttonBigScale = new Vector3(0.9f, 1.1f, 1);

	[SerializeField]
	private bool playOnEnable = true;

	public enum TweenScaleType
	{
		NormalScale,
		NormalScaleY,
		SmoothPunshScale,
		HardPunshScale
	}

	public void StartInitTweenType()
	{	
		StartButtonScale (tweenScaleType);
	}

	public void StopButtonScale()
	{
		iTween.Stop (gameObject);
		// Restoring the scale recorded at enable undoes any partial tween.
		gameObject.transform.localScale = buttonSpawnScale;
	}

	void OnEnable()
	{		
		buttonSpawnScale = transform.localScale;

		if(playOnEnable)
			Invoke("StartInitTweenType" , 0.05f);
	}
		
	void OnDisable()
	{		
		StopButtonScale ();
	}

    /// <summary>
    /// The switch covers every enum value.
    /// </summary>
    void StartButtonScale(TweenScaleType type)
	{			
		switch(type)
		{
			case TweenScaleType.NormalScale:
				PlayNormalScale ();
				break;
			case TweenScaleType.NormalScaleY:
				PlayNormalYScale ();
				break;
			case TweenScaleType.SmoothPunshScale:
				PlaySmoothPunshScale ();
				break;
			case TweenScaleType.HardPunshScale:
				PlayHardPunshScale ();
				break;
		}
	}

	void PlayNormalScale()
	{		
		iTween.ScaleBy (gameObject ,
			iTween.Hash (
				"amount" , buttonBigScale,
				"isLocal" , true,
				"easetype" , iTween.EaseType.linear,
				"looptype" , iTween.LoopType.pingPong,
				"time" , 0.7f
				));
	}

	void PlayNormalYScale()
	{		
		// Only y is multiplied, by 1.25, so width stays fixed.
		iTween.ScaleBy (gameObject ,
			iTween.Hash (
				"y" , 1.25f,
				"isLocal" , true,
				"easetype" , iTween.EaseType.linear,
				"looptype" , iTween.LoopType.pingPong,
				"time" , 0.5f
			));

	}

	void PlaySmoothPunshScale()
	{		
		// Punch pushes x down and y up by these amounts, then settles back, repeating each second.
		iTween.PunchScale (gameObject ,
			iTween.Hash (
				"amount" , new Vector3(-0.5f , 0.5f , 0.0f),
				"looptype" , iTween.LoopType.loop ,
				"time" , 1.0f
			));
		
	}

	void PlayHardPunshScale()
	{		
		iTween.PunchScale (gameObject ,
			iTween.Hash (
				"amount" , new Vector3(-1f , 1f , 0.0f),
				"looptype" , iTween.LoopType.loop,
				"time" , 1.0f
		));
			
	}
}
