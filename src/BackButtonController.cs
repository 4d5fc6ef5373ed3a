/*
 * Turns each Escape key press, which Unity also reports for the Android back button, into the
 * static OnBackButtonPressed event.
 */
using UnityEngine;

public class BackButtonController : MonoBehaviour {
    public delegate void BackButtonPressedAction();
    public static event BackButtonPressedAction OnBackButtonPressed;

    void Update() {
        if(Input.GetKeyDown(KeyCode.Escape)) {
            if(OnBackButtonPressed != null) {
                OnBackButtonPressed();
            }
        }
    }
}
