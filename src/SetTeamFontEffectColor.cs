/*
 * Sets the outline colour of a text label to its team colour: dark brown for Maya, dark red for
 * Native. It tracks the left team, the right team, or for the middle side the current team in
 * GameState. It applies the current sides at once when it is enabled, and again on each sides
 * change after that.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetTeamFontEffectColor : MonoBehaviour
{
  [SerializeField] Outline FontOutline;
  [SerializeField] AnimalPlayerSide.Side CurrentSide;

  void OnEnable ()
  {
    // Applies the present pairing before subscribing, so a label enabled between sides changes
    // still shows the right colour.
    if (GameState.Instance != null)
      HandleOnSidesChanged (GameState.Instance.LeftTeam, GameState.Instance.RightTeam);

    GameState.OnSidesChanged += HandleOnSidesChanged;
  }

  void OnDisable ()
  {
    GameState.OnSidesChanged -= HandleOnSidesChanged;
  }

  void HandleOnSidesChanged (GameState.Team leftTeam, GameState.Team rightTeam)
  {
    // Any team value other than Maya or Native leaves the outline colour as it was.
    Color effectColorMaya = new Color(0.2f, 0.15f, 0.11f, 1);
    Color effectColorNative = new Color (0.41f, 0.08f, 0.00f, 1);

    if (CurrentSide == AnimalPlayerSide.Side.Left) {
      if (leftTeam == GameState.Team.Maya)
        FontOutline.effectColor = effectColorMaya;
      if (leftTeam == GameState.Team.Native)
        FontOutline.effectColor = effectColorNative;
        
    }

    if (CurrentSide == AnimalPlayerSide.Side.Right) {
      if (rightTeam == GameState.Team.Maya)
        FontOutline.effectColor = effectColorMaya;
      if (rightTeam == GameState.Team.Native)
        FontOutline.effectColor = effectColorNative;
        
    }

    // The middle side ignores the event arguments and follows GameState.Instance.CurrentTeam
    // instead.
    if (CurrentSide == AnimalPlayerSide.Side.Middle) {
      if (GameState.Instance.CurrentTeam == GameState.Team.Maya)
        FontOutline.effectColor = effectColorMaya;
      if (GameState.Instance.CurrentTeam == GameState.Team.Native)
        FontOutline.effectColor = effectColorNative;
    }

  }
}
