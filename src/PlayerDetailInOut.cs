using UnityEngine;

/// <summary>
/// Slides a UI panel in from OutOffset (local units) to where the scene put it, and back out; with
/// OutOffset zero it scales the panel up from nothing and back down instead. Each call stops the
/// running tween, and AnimateIn always starts from the out state, so both can be called again at
/// any time.
/// </summary>
public class PlayerDetailInOut : MonoBehaviour
{
	public Vector3 OutOffset = Vector3.zero;
	public float Delay = 0f;
	public float Duration = 0.5f;

	private Vector3 restPosition;
	private Vector3 restScale;
	private bool restRecorded;

	void Awake()
	{
		RecordRest();
	}

	public void AnimateIn()
	{
		RecordRest();
		iTween.Stop(gameObject);

		if (OutOffset != Vector3.zero)
		{
			transform.localPosition = restPosition + OutOffset;
			iTween.MoveTo(gameObject, iTween.Hash("position", restPosition, "islocal", true, "delay", Delay, "time", Duration, "easetype", iTween.EaseType.easeOutBack));
		}
		else
		{
			transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
			iTween.ScaleTo(gameObject, iTween.Hash("scale", restScale, "delay", Delay, "time", Duration, "easetype", iTween.EaseType.easeOutBack));
		}
	}

	public void AnimateOut()
	{
		RecordRest();
		iTween.Stop(gameObject);

		if (OutOffset != Vector3.zero)
		{
			iTween.MoveTo(gameObject, iTween.Hash("position", restPosition + OutOffset, "islocal", true, "time", Duration, "easetype", iTween.EaseType.easeInBack));
		}
		else
		{
			iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(0.001f, 0.001f, 0.001f), "time", Duration, "easetype", iTween.EaseType.easeInBack));
		}
	}

	// The rest state is taken once, before any tween has moved the panel; AnimateIn can come
	// before Awake when the panel has not been active yet.
	private void RecordRest()
	{
		if (restRecorded)
			return;

		restPosition = transform.localPosition;
		restScale = transform.localScale;
		restRecorded = true;
	}
}
