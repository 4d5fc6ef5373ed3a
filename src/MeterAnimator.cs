/*
 * Plays a meter animation matched to each selected animal's weight. On enable, the animator
 * restarts from the start of its idle state and rotation is zeroed. Each selection event plays the
 * balance sound and sets one trigger chosen by weight band.
 */
using UnityEngine;

public class MeterAnimator : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    private void OnEnable()
    {
        this.ResetAnimator();
        SortAnimal.OnAnimalSelected += HandleOnAnimalSelected;
    }

    private void OnDisable()
    {
        SortAnimal.OnAnimalSelected -= HandleOnAnimalSelected;
    }

    private void ResetAnimator()
    {
        this.animator.Play("Base Layer.IdleAnim", 0, 0);
        this.animator.SetTrigger("StartIdle");
        this.transform.localEulerAngles = Vector3.zero;
    }

    private void HandleOnAnimalSelected(int weight)
    {
        SoundController.Instance.PlayBalanceSound(weight);

        // Bands are checked top down: exactly 17, then 14 and up (other than 17), 10 to 13, 7 to
        // 9, 5 to 6, 1 to 4; zero or negative weights set no trigger.
        if (weight == 17)
        {
            this.animator.SetTrigger("StartWhaleOnlyAnim");
        }
        else if (weight >= 14)
        {
            this.animator.SetTrigger("StartMonstruousAnim");
        }
        else if (weight >= 10)
        {
            this.animator.SetTrigger("StartHeavyAnim");
        }
        else if (weight >= 7)
        {
            this.animator.SetTrigger("StartMediumAnim");
        }
        else if (weight >= 5)
        {
            this.animator.SetTrigger("StartSomeAnim");
        }
        else if (weight >= 1)
        {
            this.animator.SetTrigger("StartLightAnim");
        }
    }
}
