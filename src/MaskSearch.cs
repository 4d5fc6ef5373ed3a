/*
 * Animates a search circle and particle trail on the single-player board. When told a mask will
 * hit an animal in some seconds, it fades the circle in to 0.4 alpha and moves searchEmpty along
 * random points. A coroutine then moves it onto the target animal, waits a second and fades the
 * circle out. A totem placement cancels this: emission stops, the circle fades to zero, and
 * coroutines and pending invokes stop. Both handlers ignore events outside the single-player game
 * screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MaskSearch : MonoBehaviour
{
    [SerializeField]
    private GameObject searchEmpty;

    [SerializeField]
    private SpriteRenderer searchCircle;

    [SerializeField]
    private ParticleSystem searchParticle;

    private void OnEnable()
    {
        this.searchParticle.enableEmission = false;
        // Alpha starts at 0 on every enable, hiding the circle until a search begins.
        this.searchCircle.color = new Vector4(this.searchCircle.color.r, this.searchCircle.color.g, this.searchCircle.color.b, 0);
        SortBordManager.OnMaskHitsAnimalInThisAmountOfSeconds += HandleOnMaskHitsAnimalInThisAmountOfSeconds;
        DefaultBoard.AboutToPlaceTotemAnimal += HandleAboutToPlaceTotemAnimal;
    }

    private void OnDisable()
    {
        SortBordManager.OnMaskHitsAnimalInThisAmountOfSeconds -= HandleOnMaskHitsAnimalInThisAmountOfSeconds;
        DefaultBoard.AboutToPlaceTotemAnimal -= HandleAboutToPlaceTotemAnimal;
    }

    private void HandleAboutToPlaceTotemAnimal(SortAnimal animalToPlace, bool isTutorial)
    {
        if (GameState.Instance.CurrentScreen != GameState.GameScreen.SinglePlayerGame)
        {
            return;
        }

        this.searchParticle.enableEmission = false;
        // Tweening from the current alpha avoids a jump when a fade-in is still running;
        // FadeValueTo applies each value.
        iTween.ValueTo(this.searchCircle.gameObject, iTween.Hash(
            "from", this.searchCircle.color.a,
            "to", 0,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeInOutSine,
            "onupdate", "FadeValueTo",
            "onupdatetarget", this.gameObject));

        // Stops a running AnimateToAnimal so it cannot move the marker or fade again after
        // placement.
        this.StopAllCoroutines();
        this.CancelInvoke();
    }

    private void HandleOnMaskHitsAnimalInThisAmountOfSeconds(SortAnimal animalToPlace, float seconds)
    {
        if (GameState.Instance.CurrentScreen != GameState.GameScreen.SinglePlayerGame)
        {
            return;
        }

        iTween.ValueTo(this.searchCircle.gameObject, iTween.Hash(
            "from", this.searchCircle.color.a,
            "to", 0.4f,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeInOutSine,
            "onupdate", "FadeValueTo",
            "onupdatetarget", this.gameObject));

        this.searchParticle.enableEmission = true;
        List<Vector3> positionsToSearch = new List<Vector3>();
        // One random point per whole second; seconds below 1 give no points and no path move.
        for (int i = 0; i < (int)seconds; i++)
        {
            // Float bounds make both ends inclusive: x from 0 to 5, y from -2 to 3.
            positionsToSearch.Add(new Vector3(UnityEngine.Random.Range(0, 5f), UnityEngine.Random.Range(-2f, 3f)));
        }
        if (positionsToSearch.Count > 0)
        {
            // The path takes seconds - 1, so adding the final one-second move ends near the given
            // time. For example, 4 seconds gives four points over 3 seconds, then 1 second to the
            // animal.
            iTween.MoveTo(this.searchEmpty.gameObject, iTween.Hash(
                "path", positionsToSearch.ToArray(),
                "easetype", iTween.EaseType.easeInOutSine,
                "time", seconds - 1));
        }

        // For seconds below 1 the wait is zero or negative, so the move to the animal begins
        // almost at once.
        this.StartCoroutine(this.AnimateToAnimal(animalToPlace, seconds - 1));
    }

    private IEnumerator AnimateToAnimal(SortAnimal animalToPlace, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        iTween.MoveTo(this.searchEmpty, iTween.Hash(
        "position", animalToPlace.transform.position,
        "easetype", iTween.EaseType.easeInOutSine,
        "time", 1));
        yield return new WaitForSeconds(1);
        this.searchParticle.enableEmission = false;
        iTween.ValueTo(this.searchCircle.gameObject, iTween.Hash(
           "from", this.searchCircle.color.a,
           "to", 0,
           "time", 0.5f,
           "easetype", iTween.EaseType.easeInOutSine,
           "onupdate", "FadeValueTo",
           "onupdatetarget", this.gameObject));
    }

    /// <summary>
    /// iTween onupdate callback: keeps the RGB channels and replaces only alpha.
    /// </summary>
    private void FadeValueTo(float value)
    {
        this.searchCircle.color = new Vector4(this.searchCircle.color.r, this.searchCircle.color.g, this.searchCircle.color.b, value);
    }
}
