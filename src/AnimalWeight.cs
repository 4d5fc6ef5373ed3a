using UnityEngine;

/// <summary>
/// The weight of an animal prefab: unique from 0 to 17, heavier is higher, 17 is the whale. It is
/// also the animal's index in AnimalsManager.ResourcesAnimalsWeight.
/// </summary>
public class AnimalWeight : MonoBehaviour
{
	public int Weight;
}
