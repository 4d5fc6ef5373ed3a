/*
 * Loads the effect prefabs from Resources once, in Awake, and exposes them through public fields
 * on the static Instance so other code can spawn them.
 */
using UnityEngine;

public class FxController : MonoBehaviour
{
    public static FxController Instance;

    public GameObject CorrectHitFxResource;
    public GameObject HideFxResource;
    public GameObject TotemAnimalOverNewAnimalFxResource;
    public GameObject TotemAnimalUnderNewAnimalFxResource;
    public GameObject FreezeFx;
    public GameObject TotemSpiritFx;
    public GameObject ResultScreenAvatarWinnerFx;
    public GameObject BoardLandingFx;
    public GameObject TotemSwitchFx;
    public GameObject SwitchAnimalsFx;

    /// <summary>
    /// These loads overwrite any values assigned in the inspector. A path that is not found leaves
    /// its field null, because a missing resource cannot be cast to GameObject.
    /// </summary>
    private void Awake () 
    {
        Instance = this;
        CorrectHitFxResource = Resources.Load("Fx/AnimalMatch_Fx") as GameObject;
        HideFxResource = Resources.Load("Fx/AnimalHide_Fx") as GameObject;
        TotemAnimalOverNewAnimalFxResource = Resources.Load("Fx/AnimalOverGlow_ Fx") as GameObject;
        TotemAnimalUnderNewAnimalFxResource = Resources.Load("Fx/AnimalUnderGlow_ Fx") as GameObject;
        FreezeFx = Resources.Load("Fx/TotemFreeze_Fx") as GameObject;
        TotemSpiritFx = Resources.Load("Fx/TotemSpirit_Fx") as GameObject;
        ResultScreenAvatarWinnerFx = Resources.Load("Fx/ResultScreenAvatarWinner_Fx") as GameObject;
        BoardLandingFx = Resources.Load("Fx/BoardLanding_Fx") as GameObject;
        TotemSwitchFx = Resources.Load("Fx/SwitchTower_Fx") as GameObject;
        SwitchAnimalsFx = Resources.Load("Fx/SwitchAnimals_Fx") as GameObject;
    }
}
