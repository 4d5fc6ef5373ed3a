/*
 * Controls one animal on the play field. It wanders by random physics pushes, looks around at
 * other animals it touches, grows in and shrinks out with iTween coroutines, flies to a slot when
 * selected, and gets smashed, sped up or frozen by powerups. The public flags IsInTotem, IsAlive
 * and IsHidden decide what FixedUpdate does each physics tick. The Animator is found once among
 * the children and cached. GoToMiddle ends by raising the static OnAnimalSelected event with the
 * animal's AnimalWeight value, and Smash ends by disabling the object and removing this component
 * and its sibling components.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SortAnimal : MonoBehaviour {

    public int Id;
    public bool IsMatch;
    public GameObject InstantiatedFrom;
    /// <summary>
    /// Lets FixedUpdate run the wandering code. Hide, GoToMiddle and Deactivate's callers clear it;
    /// Show and SetIsPowerUpCopy set it.
    /// </summary>
    public bool IsAlive = true;
    public bool WasCorrectHit;
    /// <summary>
    /// FixedUpdate checks this before IsAlive, so an animal in the totem only idles and falls
    /// asleep and never wanders.
    /// </summary>
    public bool IsInTotem;
    /// <summary>
    /// Set only when HideTask finishes and cleared only when ShowTask finishes, so it trails the
    /// scale tweens; Hide returns early while it is set.
    /// </summary>
    public bool IsHidden;

    private Vector2 direction;
    private Rigidbody2D rigidBody;
    /// <summary>
    /// Copied from AnimalWeight in Start when that component exists, otherwise stays 1.
    /// </summary>
    private int weight = 1;
    private float timeTillStep;
    private float timeTillIdleAnimation;
    /// <summary>
    /// Divides the step interval in FixedUpdate: 8 makes steps eight times as frequent, 0.125 eight
    /// times as rare.
    /// </summary>
    private float speed = 1;
    private float timeInTotem;
    private bool isPowerUpCopy;
    private bool isShown;
    private bool isFreezed;
    private bool isAsleepTriggered = false;

    private GameObject correctHitFx;
    private GameObject hideFx;
    private GameObject freezeFx;
    private GameObject totemAnimalOverNewAnimalFx;
    private GameObject totemAnimalUnderNewAnimalFx;
    private GameObject totemSpiritFx;

    /// <summary>
    /// The event is static, so one subscriber hears every animal's selection, with the weight
    /// passed as the argument.
    /// </summary>
    public delegate void AnimalSelectedAction(int weight);
    public static event AnimalSelectedAction OnAnimalSelected;

    /// <summary>
    /// Seconds a collision-triggered look-around lasts, counted down in FixedUpdate rather than by
    /// Invoke.
    /// </summary>
    private float resetLookAtIn;
    private bool isLookAtActive;
    /// <summary>
    /// Cooldown before a collision may start another look-around; Show sets 1 to 4 seconds and
    /// FixedUpdate sets 7 after a look ends.
    /// </summary>
    private float canShowLookAtIn;
    
    public void Hide(bool withEffect = false)
    {
        if (IsHidden) return;


        // Puts the body to sleep so physics stops moving the animal while it shrinks.
        if (rigidBody) rigidBody.Sleep(); // force it to go to sleep

        if (withEffect)
        {
            PlayHideFx();
        }


        // Resets the scale to full size so the shrink tween always starts from 1.
        gameObject.transform.localScale = Vector3.one * 1f;
        IsAlive = false;
        IsMatch = false;
        WasCorrectHit = false;

        // Powerup copies are destroyed outright instead of being hidden. StartCoroutine cannot run
        // on an inactive object, so the hide tween only starts when the object is active.
        if (isPowerUpCopy)
        {
           Destroy(gameObject); 
        }
        else if (gameObject.activeInHierarchy == true)
        {            
            StartCoroutine(HideTask(0, 0.5f));
        }
    }

    public void Show()
    {
        // Starts almost invisible so that ShowTask can grow it to full size.
        gameObject.transform.localScale = Vector3.one * 0.01f;

        IsAlive = true;

        // The integer overload of Random.Range excludes the maximum, so this gives 1, 2, 3 or 4.
        canShowLookAtIn = UnityEngine.Random.Range(1, 5);
        int idleIndex = UnityEngine.Random.Range(0, 3);
        // The index 0, 1 or 2 becomes the blend value 0, 0.5 or 1.
        GetAnimator().SetFloat("IdleIndex", idleIndex / 2.0f);
        if (rigidBody) rigidBody.WakeUp();
        timeInTotem = 0;
        isAsleepTriggered = false;

        // Stopping by name only affects coroutines started by name, which is why both calls use
        // the string. The restart keeps two grow tweens from overlapping.
        StopCoroutine("ShowTask");
        StartCoroutine("ShowTask");
    }

    public void GoToMiddle(AnimalPlayerSide.Side side)
    {
        // Sleeping the body and clearing IsAlive stop physics and FixedUpdate's wandering while
        // the tween flies the animal to its slot.
        if (rigidBody) rigidBody.Sleep();
        GetAnimator().SetBool("DoLookAround", false);
        IsAlive = false;
        GetAnimator().SetTrigger("StartFound");
        StartCoroutine(GoToMiddleTask(side));
    }

    public void Smash(bool initSmash, bool withSpiritEffect)
    {
        // Without an Animator the animal simply shrinks away at once.
        if (GetAnimator() == null)
        {
            StartCoroutine(HideTask(0, 0.5f));
        }
        else
        {
            if (GameState.IsPowerUpEnabled && withSpiritEffect)
            {
                StartSpiritFlowAnimation();
            }

            GetAnimator().SetBool("DoLookAround", false);

            // The first smash sets a persistent bool; later contacts only fire a one-shot trigger.
            if (initSmash)
            {
                GetAnimator().SetBool("DoSmash", true);
            }
            else
            {
                GetAnimator().SetTrigger("DoSmashContact");
            }

            // Shrinking waits 0.6 s for the smash animation. Deactivate at 1.5 s comes after the
            // 0.6 + 0.25 s hide sequence has finished.
            StartCoroutine(HideTask(0.6f, 0.25f));
        }
        SoundController.Instance.PlayAnimalSmashedSound();
        Invoke("Deactivate", 1.5f);
    }

    public void LookAtDirection(Vector2 direction) {

        // Cancelling the pending stop means repeated calls extend the look instead of ending it
        // early.
        CancelInvoke("StopLookAtTarget");
        GetAnimator().SetBool("DoLookAround", true);

        GetAnimator().SetFloat("LookAroundPosX", direction.x);
        GetAnimator().SetFloat("LookAroundPosY", direction.y);

        Invoke("StopLookAtTarget", 1.5f);
    }

    public void LookAtTarget(Vector3 atPosition) {

        CancelInvoke("StopLookAtTarget");

        if (GetAnimator() == null || gameObject == null)
        {
            return;
        }

        GetAnimator().SetBool("DoLookAround", true);
        // For example, a target at (3,4) from an animal at the origin gives a normalized direction
        // of (0.6,0.8), which goes to the blend parameters.
        Vector3 dir = atPosition - gameObject.transform.position;

        dir.Normalize();

        GetAnimator().SetFloat("LookAroundPosX", dir.x);
        GetAnimator().SetFloat("LookAroundPosY", dir.y);

        Invoke("StopLookAtTarget", 1.5f);
    }
    
    /// <summary>
    /// Resets a reused object to a clean state: removes effects and tweens, resets the animator,
    /// moves it to the origin at full scale, and gives it a small punch.
    /// </summary>
    void OnEnable()
    {
        DestroyEffects();
        iTween.Stop(gameObject);

        if (GetAnimator() != null)
        {
            GetAnimator().SetTrigger("StartReset");
        }

        transform.position = Vector3.zero;
        transform.localScale = Vector3.one;
        iTween.PunchScale(gameObject, iTween.Hash("amount", new Vector3(0.2f, 0.2f, 0f), "time", 0.1f));
        if (rigidBody) rigidBody.WakeUp();
        if (GetAnimator() != null) GetAnimator().gameObject.transform.localScale = Vector3.one;
        WasCorrectHit = false;
        IsMatch = false; 
    }

    void OnDisable()
    {
        if (rigidBody) rigidBody.Sleep();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // A collision starts a look only when no look is running, the cooldown has run out and the
        // other body is an animal.
        if (isLookAtActive)
        {
            return;
        }

        if (canShowLookAtIn > 0)
        {
            return;
        }

        if (collision.gameObject.GetComponent<SortAnimal>() == null)
        {
            return; // not animal, return
        }
        
        isLookAtActive = true;
        // The look lasts 2 s. FixedUpdate then clears it and starts the 7 s cooldown.
        resetLookAtIn = 2;        
        GetAnimator().SetBool("DoLookAround", true);

        Vector3 dir = collision.transform.position - gameObject.transform.position;

        dir.Normalize();

        GetAnimator().SetFloat("LookAroundPosX", dir.x);
        GetAnimator().SetFloat("LookAroundPosY", dir.y);

    }

    private void StopLookAtTarget() {
        GetAnimator().SetBool("DoLookAround", false);
    }

    private void StartSpiritFlowAnimation()
    {
        // Spawns the spirit effect at the animal's position and flies it to the filled end of that
        // side's spirit bar.
        totemSpiritFx = Instantiate(FxController.Instance.TotemSpiritFx, transform.position, Quaternion.identity);

        AnimalPlayerSide.Side animalSide = GetComponent<AnimalPlayerSide>().CurrentSide;
        var targetPosition = Vector3.zero;
        switch (animalSide)
        {
            case AnimalPlayerSide.Side.Left:
                GameObject goLeft = GameObject.FindGameObjectWithTag("SpiritFillbarLeft");
                if (goLeft != null)
                {
                    Image leftSpiritFillbar = goLeft.GetComponent<Image>();
                    // The offset is the filled width less 10, measured in the parent's space. With
                    // preferredWidth 200 and fillAmount 0.5, the target is 90 units left of the
                    // left bar; the right bar adds the same offset.
                    var adjustedLeftSpiritPosition = goLeft.transform.localPosition - new Vector3(leftSpiritFillbar.preferredWidth * leftSpiritFillbar.fillAmount - 10.0f, 0, 0);
                    // TransformPoint turns the parent-space position into world space for iTween.
                    targetPosition = goLeft.transform.parent.TransformPoint(adjustedLeftSpiritPosition);
                }
                break;
            case AnimalPlayerSide.Side.Right:
                GameObject goRight = GameObject.FindGameObjectWithTag("SpiritFillbarRight");
                if (goRight != null)
                {
                    Image rightSpiritFillbar = goRight.GetComponent<Image>();                    
                    
                    var adjustedRightSpiritPosition = goRight.transform.localPosition + new Vector3(rightSpiritFillbar.preferredWidth * rightSpiritFillbar.fillAmount - 10.0f, 0, 0);
                    targetPosition = goRight.transform.parent.TransformPoint(adjustedRightSpiritPosition);
                }
                break;
            case AnimalPlayerSide.Side.Middle:
                // For Middle, or when no bar is tagged, the target stays at the world origin.
                break;
            default:
                break;
        }
        
        iTween.MoveTo(totemSpiritFx, iTween.Hash("position", targetPosition, "easetype", iTween.EaseType.easeOutSine, "time", 1));
    }

    public void PlayIdle()
    {
        if (GetAnimator() != null)
        {
            var idleIndex = UnityEngine.Random.Range(0, 3);
            GetAnimator().SetFloat("IdleIndex", idleIndex / 2.0f);
        }
    }

    public void PlayWontBeSmashed(bool withEffect = true)
    {
        GetAnimator().SetTrigger("StartConfirm");

        if (withEffect)
        {
            // Parented to the animal so the effect follows it. DestroyEffects only removes
            // correctHitFx and hideFx.
            totemAnimalOverNewAnimalFx = Instantiate(FxController.Instance.TotemAnimalOverNewAnimalFxResource, transform.position, FxController.Instance.TotemAnimalOverNewAnimalFxResource.transform.rotation);
            totemAnimalOverNewAnimalFx.transform.parent = transform;
        }

    }

    public void PlayCouldBeSmashed(bool withEffect = true)
    {
        GetAnimator().SetTrigger("StartUnhappy");

        if (withEffect)
        {
            totemAnimalUnderNewAnimalFx = Instantiate(FxController.Instance.TotemAnimalUnderNewAnimalFxResource, transform.position, FxController.Instance.TotemAnimalUnderNewAnimalFxResource.transform.rotation);
            totemAnimalUnderNewAnimalFx.transform.parent = transform;
        }

    }

    public void SetIsPowerUpCopy()
    {
        // Copies start matched and alive; Hide destroys them instead of hiding them.
        isPowerUpCopy = true;
        IsMatch = true;
        IsAlive = true;
    }

    #region Powerup

    public void SpeedUp()
    {
        speed = 8;
        // Zeroing the timer makes the next FixedUpdate take a step at once and draw a new interval
        // scaled by the new speed.
        timeTillStep = 0;
    }

    public void SlowDown()
    {
        speed = 0.125f;
        timeTillStep = 0;
    }

    public void Freeze()
    {
        // The guard keeps a second freeze effect from being created while one is showing.
        if (isFreezed)
        {
            return;
        }

        isFreezed = true;
        PlayFreezeFx();
    }

    public void DeFreeze()
    {
        isFreezed = false;
        Destroy(freezeFx);
    }

    private void PlayFreezeFx()
    {
        freezeFx = Instantiate(FxController.Instance.FreezeFx, transform.position, Quaternion.identity);
        freezeFx.transform.parent = transform;
    }

    public bool IsFreezed()
    {
        return this.isFreezed;
    }

    #endregion



    /// <summary>
    /// Called by Smash after a delay. It disables the object first, then removes the weight, side
    /// and animal components.
    /// </summary>
    void Deactivate()
    {
        gameObject.SetActive(false);
        Destroy(GetComponent<AnimalWeight>());
        Destroy(GetComponent<AnimalPlayerSide>());
        Destroy(this);
    }

    IEnumerator HideTask(float delay, float animateTime)
    {
        // Flags and the correct-hit effect are cleared at once, before the delay.
        IsMatch = false;
        WasCorrectHit = false;
        if (correctHitFx)
        {
            Destroy(correctHitFx);
        }
		yield return new WaitForSeconds(delay);
		// Running tweens are stopped and the end of the frame is awaited before the shrink tween
		// starts.
		iTween.Stop(gameObject);
        yield return new WaitForEndOfFrame();
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one * 0.01f, "easetype", iTween.EaseType.easeOutQuint, "time", animateTime));
        yield return new WaitForSeconds(animateTime);
        IsHidden = true;
        gameObject.SetActive(false);
    }
    
    IEnumerator ShowTask()
    {
        // A random delay of 0 to 0.2 s staggers animals that are shown together.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.2f));
        iTween.Stop(gameObject);
        yield return new WaitForEndOfFrame();
        
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "easetype", iTween.EaseType.easeOutQuint, "time", 0.2f));
        yield return new WaitForSeconds(0.2f);
        // Snaps to exactly 1 after the tween so no rounding error is left in the scale.
        iTween.Stop(gameObject);
        transform.localScale = Vector3.one;
        isShown = true;
        IsHidden = false;
    }
    
    IEnumerator GoToMiddleTask(AnimalPlayerSide.Side side)
    {
        iTween.Stop(gameObject);        
        // Grows to 1.2 while moving in two legs: 0.4 s rising to y 2 or 3, then 0.1 s dropping to
        // y 1.3. The event fires after about 0.55 s.
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one * 1.2f, "easetype", iTween.EaseType.easeOutQuint, "time", 0.5f));
        if (side == AnimalPlayerSide.Side.Middle)
        {
            iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(0.2f, 2f, 0), "easetype", iTween.EaseType.easeOutSine, "time", 0.4f));
            yield return new WaitForSeconds(0.45f);
            iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(0.2f, 1.3f, 0), "easetype", iTween.EaseType.linear, "time", 0.1f));

            yield return new WaitForSeconds(0.1f);

            if (OnAnimalSelected != null)
            {
                OnAnimalSelected.Invoke(gameObject.GetComponent<AnimalWeight>().Weight);
            }
        }
        else
        {
            // Left and right slots sit at x -2.75 and 2.75; the middle slot uses x 0.2.
            iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3((side == AnimalPlayerSide.Side.Left ? -2.75f : 2.75f), 3, 0), "easetype", iTween.EaseType.easeOutSine, "time", 0.4f));
            yield return new WaitForSeconds(0.45f);
            iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3((side == AnimalPlayerSide.Side.Left ? -2.75f : 2.75f), 1.3f, 0), "easetype", iTween.EaseType.linear, "time", 0.1f));

            yield return new WaitForSeconds(0.1f);

            if (OnAnimalSelected != null)
            {
                OnAnimalSelected.Invoke(gameObject.GetComponent<AnimalWeight>().Weight);
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // A random first direction and random timers keep animals from stepping and idling in
        // sync.
        rigidBody = transform.GetComponent<Rigidbody2D>();
        RandomizePosition();
        timeTillStep = UnityEngine.Random.Range(0f, 1f);
        timeTillIdleAnimation = UnityEngine.Random.Range(0f, 5f);
        if (gameObject.GetComponent<AnimalWeight>() != null)
        {
            weight = gameObject.GetComponent<AnimalWeight>().Weight;
        }
    }


    private void ResetAsleep() {
        isAsleepTriggered = false;
    }


    void FixedUpdate()
    {
        if (IsInTotem)
        {
            timeTillIdleAnimation -= Time.fixedDeltaTime;
            if (timeTillIdleAnimation < 0)
            {
                PlayIdle();
                timeTillIdleAnimation = UnityEngine.Random.Range(5f, 10f);  
            }
            timeInTotem += Time.fixedDeltaTime;
            // Once timeInTotem passes 20 s the sleep trigger fires. ResetAsleep re-arms it 10 s
            // later, and because the time keeps growing, the animal falls asleep again about every
            // 10 s.
            if (timeInTotem > 20 && !isAsleepTriggered)
            {
                isAsleepTriggered = true;
                GetAnimator().SetTrigger("StartAsleep");
                Invoke("ResetAsleep", 10);
            }
        }
        else if (IsAlive)
        {
            if (isLookAtActive) {
                resetLookAtIn -= Time.fixedDeltaTime;

                if (resetLookAtIn < 0) {
                    isLookAtActive = false;
                    canShowLookAtIn = 7;
                    GetAnimator().SetBool("DoLookAround", false);
                }
            }

            // The cooldown keeps counting below zero; only its sign matters in OnCollisionEnter2D.
            canShowLookAtIn -= Time.fixedDeltaTime;

            timeTillStep -= Time.fixedDeltaTime;
            if (timeTillStep < 0 && !isLookAtActive)
            {
                GetAnimator().SetBool("DoWalk", true);
                // The interval is 2 to 10 s divided by speed; at speed 8 that is 0.25 to 1.25 s.
                // The push comes 0.5 s after the walk animation starts, and walking stops at 1.25
                // s.
                timeTillStep = UnityEngine.Random.Range(2f, 10f)/speed;
                RandomizePosition();
                Invoke("DoStep", 0.5f);
                Invoke("StopWalking", 1.25f);
            }

            timeTillIdleAnimation -= Time.fixedDeltaTime;
            if (timeTillIdleAnimation < 0)
            {
                PlayIdle();
                timeTillIdleAnimation = UnityEngine.Random.Range(5f, 10f);
            }
        }
    }


    void StopWalking() {
        GetAnimator().SetBool("DoWalk", false);
    }

    void DoStep()
    {
        // Applies a force of 10 along the unit direction chosen by RandomizePosition.
        rigidBody.AddForce(direction * 10);
    }

    void RandomizePosition()
    {
        direction = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
        direction.Normalize();
    }

    public void PlayCorrectHitFx()
    {
        correctHitFx = Instantiate(FxController.Instance.CorrectHitFxResource, transform.position, Quaternion.identity);
        correctHitFx.transform.parent = transform;
        correctHitFx.transform.localScale = Vector3.one;
    }

    private void PlayHideFx()
    {
        hideFx = Instantiate(FxController.Instance.HideFxResource, transform.position, Quaternion.identity);
        hideFx.transform.parent = transform;
    }

    private Animator currentAnimator;

    /// <summary>
    /// Caches the first Animator found in the children. If none exists it returns null and looks
    /// again on the next call.
    /// </summary>
    private Animator GetAnimator()
    {
        if (currentAnimator != null)
        {
            return currentAnimator;
        }

        if (gameObject.GetComponentInChildren<Animator>() != null)
        {
            currentAnimator = gameObject.GetComponentInChildren<Animator>();
        }

        return currentAnimator;
    }

    public void DestroyEffects()
    {
        if (correctHitFx)
        {
            Destroy(correctHitFx);
        }

        if (hideFx)
        {
            Destroy(hideFx);
        }

        
    }
}
