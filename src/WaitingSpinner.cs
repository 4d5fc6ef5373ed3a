/*
 * Animates a row of dots as a waiting indicator. A chain of coroutines lights one dot at a time to
 * opaque white every 0.1 s, cycling through Dots, while Update lowers every dot's alpha by one
 * unit per second. With 10 dots, each dot is relit once per second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WaitingSpinner : MonoBehaviour {
    public List<Image> Dots;

    private float timer;

    private void OnEnable() {
        timer = 0f;
        // Dots must hold at least one image, since index 0 is read at once.
        StartCoroutine(HighlightDot(0));
    }

    private void OnDisable() {
        StopAllCoroutines();
    }

    private void Update() {
        timer += Time.deltaTime;

        for (var i = 0; i < Dots.Count; i++) {
            Dots[i].color = new Color(
                Dots[i].color.r,
                Dots[i].color.g,
                Dots[i].color.b,
                Dots[i].color.a - Time.deltaTime
            );
        }
    }

    private IEnumerator HighlightDot(int i) {
        Dots[i].color = new Color(1, 1, 1, 1);

        yield return new WaitForSeconds(0.1f);

        i += 1;
        if (i > Dots.Count - 1) {
            i = 0;
        }
        StartCoroutine(HighlightDot(i));
    }
}
