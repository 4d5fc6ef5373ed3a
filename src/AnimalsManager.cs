/*
 * Builds lookup tables of animal prefabs and their instances, keyed by the Weight value on each
 * prefab's AnimalWeight component. Awake loads every listed prefab from Resources and records it
 * in the prefab list and the weight table. It then creates two separate inactive instances of each
 * prefab, kept in Animals and AnimalCopies. The two getters look up those instances by weight.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimalsManager : MonoBehaviour {
    public static AnimalsManager Instance;

    public static List<GameObject> ResourcesAnimals;
    public static Dictionary<int, GameObject> ResourcesAnimalsWeight;
    public static Dictionary<int, GameObject> Animals;
    public static Dictionary<int, GameObject> AnimalCopies;

    void Awake() {
        Instance = this;

		ResourcesAnimalsWeight = new Dictionary<int, GameObject>();
		ResourcesAnimals = new List<GameObject>();
		Animals = new Dictionary<int, GameObject>();
		AnimalCopies = new Dictionary<int, GameObject>();

        List<string> resourceList = new List<string>();
        resourceList.InsertRange(resourceList.Count, new List<string>{
            "Bear_Rig", "Bull_Rig",
            "Cat_Rig", "Dog_Rig", "Elephant_Rig",
            "Fox_Rig", "Giraffe_Rig", "Hippo_Rig", "Horse_Rig",
            "Mouse_Rig", "Owl_Rig", "Pig_Rig", "Rabbit_Rig",
            "Sheep_Rig", "Spider_Rig", "Snake_Rig", "Whale_Rig", "Wolf_Rig"
        });

        for(int i = 0; i < resourceList.Count; i++) {
            GameObject resourceAnimal =  Resources.Load(resourceList[i]) as GameObject;
            // Weights must be unique across all listed prefabs, because Dictionary.Add throws
            // ArgumentException on a duplicate key. If a name is not found, the as-cast yields
            // null and GetComponent throws.
            ResourcesAnimalsWeight.Add(resourceAnimal.GetComponent<AnimalWeight>().Weight, resourceAnimal);
            ResourcesAnimals.Add(resourceAnimal);

            // ResourcesAnimals[i] is the prefab added just above, because the list grows by one
            // entry per iteration.
            GameObject animal = Instantiate(ResourcesAnimals[i]);
            animal.SetActive(false);
            Animals.Add(animal.GetComponent<AnimalWeight>().Weight, animal);
        }

        // A second pass loads each prefab again and makes another independent inactive instance,
        // so Animals and AnimalCopies never share an object.
        for(int i = 0; i < resourceList.Count; i++) {
            GameObject resourceAnimalCopy =  Resources.Load(resourceList[i]) as GameObject;
            GameObject animalCopy = Instantiate(resourceAnimalCopy);
            animalCopy.SetActive(false);
            AnimalCopies.Add(animalCopy.GetComponent<AnimalWeight>().Weight, animalCopy);
        }
    }

    public GameObject GetAnimalByWeight(int weight) {
        // An unknown weight throws KeyNotFoundException rather than returning null.
        return Animals[weight];
    }

    public GameObject GetAnimalCopyByWeight(int weight) {
        return AnimalCopies[weight];
    }
}
