/*
 * Swings a meter pointer to an angle proportional to the selected animal's weight. Each selection
 * sets weightAngle and starts the AnimatePointer coroutine, which tweens the pointer's z rotation
 * with a bounce. Enabling or disabling resets the pointer's rotation, position and scale.
 */
using UnityEngine;
using System.Collections;

public class MeterPointer : MonoBehaviour
{
    [SerializeField]
    private GameObject pointer;

    private float weightAngle;

    private void OnEnable()
    {
        SortAnimal.OnAnimalSelected += HandleOnAnimalSelected;

        this.ResetMeterPointer();
    }

    private void OnDisable()
    {
        this.ResetMeterPointer();

        SortAnimal.OnAnimalSelected -= HandleOnAnimalSelected;
    }

    private void ResetMeterPointer()
    {
        // Stopping by name works because the coroutine is started with its string name.
        this.StopCoroutine("AnimatePointer");
        iTween.Stop(this.gameObject);
        this.pointer.transform.localEulerAngles = Vector3.zero;
        this.pointer.transform.localPosition = new Vector3(-0.008f, -0.06f, 0);
        this.pointer.transform.localScale = Vector3.one;
    }

    private void HandleOnAnimalSelected(int weight)
    {
        // Half of weight / 18 of a full turn; weight 9 gives 90 degrees, applied as -90 so the
        // pointer turns clockwise.
        this.weightAngle = (weight / 18f * 360f) / 2f;

        this.StartCoroutine("AnimatePointer");
    }

    private IEnumerator AnimatePointer()
    {
        // Stops the previous tween so a new selection starts from wherever the pointer currently
        // rests.
        iTween.Stop(this.gameObject);
        yield return new WaitForEndOfFrame();
        // Euler z reads 0 to 360, so a resting negative angle is turned back below zero before
        // the tween starts from it.
        float fromAngle = this.pointer.transform.localEulerAngles.z;
        // Euler z reads back in 0 to 360, so 270 becomes -90 and the tween does not spin the long
        // way round.
        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", fromAngle > 180f ? fromAngle - 360f : fromAngle,
            "to", -this.weightAngle,
            "easetype", iTween.EaseType.easeOutBounce,
            "time", 1,
            "onupdate", "AnimatePointerValue",
            "onupdatetarget", this.gameObject));
    }

    private void AnimatePointerValue(float value)
    {
        this.pointer.transform.localEulerAngles = new Vector3(0, 0, value);
    }

}
