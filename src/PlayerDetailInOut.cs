using UnityEngine;

/// <summary>
/// Scales a UI panel up from nothing to the size the scene gave it, and back down. Each call stops
/// the running tween, and AnimateIn always starts from the out state, so both can be called again
/// at any time.
/// </summary>
public class PlayerDetailInOut : MonoBehaviour
{
	public float Duration = 0.5f;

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

		transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
		iTween.ScaleTo(gameObject, iTween.Hash("scale", restScale, "time", Duration, "easetype", iTween.EaseType.easeOutBack));
	}

	public void AnimateOut()
	{
		RecordRest();
		iTween.Stop(gameObject);

		iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(0.001f, 0.001f, 0.001f), "time", Duration, "easetype", iTween.EaseType.easeInBack));
	}

	// The rest state is taken once, before any tween has scaled the panel; AnimateIn can come
	// before Awake when the panel has not been active yet.
	private void RecordRest()
	{
		if (restRecorded)
			return;

		restScale = transform.localScale;
		restRecorded = true;
	}
}
