/*
 * Keeps a meter's sprite on the team that owns its side, refreshing whenever GameState raises
 * OnSidesChanged. Left and Right meters follow LeftTeam and RightTeam. A Middle meter is set only
 * on enable, from CurrentTeam, because the side-change handler ignores it.
 */
using UnityEngine;

public class SetMeterBackground : MonoBehaviour {
    public SpriteRenderer MeterBackground;
    public Sprite MeterMaya;
    public Sprite MeterNative;
    public AnimalPlayerSide.Side CurrentSide;

    private Vector3 initScale;
    private Vector3 initPosition;

    private void Awake() {
        initScale = transform.localScale;
        initPosition = transform.localPosition;
    }

    void OnEnable() {
        GameState.OnSidesChanged += HandleOnSidesChanged;
        // The handler is called directly so the sprite is correct before the first side-change
        // event arrives.
        HandleOnSidesChanged(GameState.Instance.LeftTeam, GameState.Instance.RightTeam);

        // The handler never touches a Middle meter, so its sprite is chosen only here.
        if (CurrentSide == AnimalPlayerSide.Side.Middle) {
            if (GameState.Instance.CurrentTeam == GameState.Team.Maya) {
                MeterBackground.sprite = MeterMaya;
            }
            if (GameState.Instance.CurrentTeam == GameState.Team.Native) {
                MeterBackground.sprite = MeterNative;
            }
        }
    }

    void OnDisable() {
        GameState.OnSidesChanged -= HandleOnSidesChanged;
    }

    private void HandleOnSidesChanged(GameState.Team leftTeam, GameState.Team rightTeam) {
        if (CurrentSide == AnimalPlayerSide.Side.Left) {
            if (leftTeam == GameState.Team.Maya) {
                MeterBackground.sprite = MeterMaya;
            }
            if (leftTeam == GameState.Team.Native) {
                MeterBackground.sprite = MeterNative;
            }
        }

        if (CurrentSide == AnimalPlayerSide.Side.Right) {
            if (rightTeam == GameState.Team.Maya) {
                MeterBackground.sprite = MeterMaya;
            }
            if (rightTeam == GameState.Team.Native) {
                MeterBackground.sprite = MeterNative;
            }
        }
    }
}
