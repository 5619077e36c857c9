/*
 * Spawns animals around the player's animal on a random timer and keeps a capped list of spawned
 * NPCs. MainSpawner waits, then SpawnRandomAnimal picks a prefab by weight, a side and a carcass
 * state. SpawnAnimal then takes the instance from the pool, places it and records it.
 * SetPlayerAnimal moves animals between the list and player control, and ResetAnimalInstanceList
 * recycles everything the list holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimalSpawner : MonoBehaviour
{
    private static AnimalSpawner instance;
    [SerializeField]
    private Animal flyPrefab;
    [SerializeField]
    private Animal seedPrefab;
    [SerializeField]
    private Animal ratPrefab;
    [SerializeField]
    private Animal foxPrefab;
    [SerializeField]
    private Animal pumaPrefab;
    /// <summary>
    /// The index order fly, seed, rat, fox, puma is what the weight chain in SpawnRandomAnimal and
    /// the type mapping in SpawnAnimal both rely on.
    /// </summary>
    private List<Animal> animalPrefabsList;
    /// <summary>
    /// NPCs spawned, oldest first. The animal under player control is kept out of it, so the pool
    /// cap never recycles it.
    /// </summary>
    private List<Animal> animalInstancesList;
    [SerializeField]
    private int flySpawnFactor;
    [SerializeField]
    private int seedSpawnFactor;
    [SerializeField]
    private int ratSpawnFactor;
    [SerializeField]
    private int foxSpawnFactor;
    [SerializeField]
    private int pumaSpawnFactor;
    private Coroutine coroutine;
    private bool active = false;
    private int cyclingZIndex;

    [SerializeField]
    [Range(0, 1)]
    private float spawnAsCarcassChance = 0.1f;
    [SerializeField]
    [Range(0, 1)]
    private float spawnBehindChange = 0.1f;
    [SerializeField]
    private bool allowRandomSpawn = true;
    [SerializeField]
    private float minAnimalSpawnTime = 0.75f;
    [SerializeField]
    private float maxAnimalSpawnTime = 3;
    [SerializeField]
    private int animalPoolMaxSize = 10;
    [SerializeField]
    private float heigthOffset = 5f;
       
    /// <summary>
    /// Looks the spawner up on first use and runs its Awake directly, so callers that arrive before
    /// Unity's Awake still get the instance. Logs an error and returns null when none exists.
    /// </summary>
    public static AnimalSpawner Instance { 
        get
        {
            if (instance == null)
            {
                var nullOrAnimalSpawner = FindObjectOfType<AnimalSpawner>();
                if (nullOrAnimalSpawner == null)
                {
                    Debug.LogError("Couldn't find any AnimalSpawner instances in the scene");
                }
                else
                {
                    nullOrAnimalSpawner.Awake();
                }
            }
            return instance; }
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogError("Destroyed duplicate AnimalSpawner instance " + gameObject.name);
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }


	void Start()
    {
        this.animalPrefabsList = new List<Animal>
        {
            flyPrefab,
            seedPrefab,
            ratPrefab,
            foxPrefab,
            pumaPrefab
        };
        animalInstancesList = new List<Animal>();

        ActivateSpawner(true);
    }

    public void ActivateSpawner(bool value)
    {
        // Repeated calls with the same value are ignored, so at most one spawn loop runs.
        if (active == value) return;
        active = value;
        if (active)
        {
            coroutine = StartCoroutine(MainSpawner());
        }
        else
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }
    }

    IEnumerator MainSpawner()
    {
        while (true)
        {
            float randomTime = Random.Range(minAnimalSpawnTime, maxAnimalSpawnTime);
            yield return new WaitForSeconds(randomTime);

            // With no player animal, the loop skips this round and starts a new random wait.
            if (Player.Instance.currentControllingAnimal == null)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }

            if (allowRandomSpawn)
            {
                SpawnRandomAnimal();
            }
        }//while
    }//MainSpawner

    public void SpawnRandomAnimal(Vector2? spawnPosition = null)
    {
        if (Player.Instance.currentControllingAnimal == null) return;
        int total = flySpawnFactor + seedSpawnFactor + ratSpawnFactor + foxSpawnFactor + pumaSpawnFactor;
        if (total == 0) return;

        // Weighted pick over cumulative ranges, with an exclusive upper bound. With factors 2, 3,
        // 0, 1, 4 (total 10): 0–1 gives fly, 2–4 seed, 5 fox and 6–9 puma, and rat is never
        // chosen.
        int choice = Random.Range(0, total);
        int prefabIndex = 0;
        if (choice < flySpawnFactor)
        {
            prefabIndex = 0;
        }
        else if (choice < flySpawnFactor + seedSpawnFactor)
        {
            prefabIndex = 1;
        }
        else if (choice < flySpawnFactor + seedSpawnFactor + ratSpawnFactor)
        {
            prefabIndex = 2;
        }
        else if (choice < flySpawnFactor + seedSpawnFactor + ratSpawnFactor + foxSpawnFactor)
        {
            prefabIndex = 3;
        }
        else if (choice < flySpawnFactor + seedSpawnFactor + ratSpawnFactor + foxSpawnFactor + pumaSpawnFactor)
        {
            prefabIndex = 4;
        }

        float probability = Random.Range(0f, 1f);
        bool spawnAsCarcass = probability < spawnAsCarcassChance;

        // When the list is full, the oldest entry is recycled if still active, and in every case
        // it is dropped from the list.
        if (animalInstancesList.Count >= animalPoolMaxSize)
        {
            if (animalInstancesList[0].isActiveAndEnabled)
            {
                animalInstancesList[0].Recycle(false);
            }
            animalInstancesList.RemoveAt(0);
        }

        probability = Random.Range(0f, 1f);
        bool spawnBehind = probability < spawnBehindChange;

        // Ahead of the player the spawn faces opposite to the player, and behind it faces the same
        // way. A player facing right gives left, or right if behind. A player facing left gives
        // right, or left if behind.
        var spawnDirection = Animal.AnimalDirection.left;
        if (Player.Instance.currentControllingAnimal.AnimalDirectionProperty == Animal.AnimalDirection.right)
        {
            if (spawnBehind)
            {
                spawnDirection = Animal.AnimalDirection.right;
            }
        }
        else
        {//if player is looking left
            if (!spawnBehind)
            {
                spawnDirection = Animal.AnimalDirection.right;
            }
        }

        // The default spot is 50 units along the player's facing, or against it when behind, at
        // the spawner's own height. A given position is used unchanged.
        var position = spawnPosition == null ?
            new Vector2(Player.Instance.currentControllingAnimal.transform.position.x + 50 * (int)Player.Instance.currentControllingAnimal.AnimalDirectionProperty * (spawnBehind ? -1 : 1),
                transform.position.y) :
            spawnPosition.GetValueOrDefault();
        SpawnAnimal(prefabIndex, position, spawnDirection, spawnAsCarcass);
    }//spawnRandomAnimal

    public Animal SpawnAnimal(Animal.AnimalType type, Vector3 position, Animal.AnimalDirection direction, bool spawnAsCarcass)
    {
        // Converts the type to a list index by subtracting one.
        return SpawnAnimal((int)type - 1, position, direction, spawnAsCarcass);
    }

    Animal SpawnAnimal(int prefabIndex, Vector3 position, Animal.AnimalDirection direction, bool spawnAsCarcass)
    {
        // Each spawn is raised by heigthOffset and pushed back by 0.1 × cyclingZIndex. The index
        // wraps after ten, so the 11th spawn shares the depth of the 1st.
        position += Vector3.up * heigthOffset + Vector3.back * 0.1f * cyclingZIndex;
        cyclingZIndex++;
        cyclingZIndex %= 10;
        var animal = animalPrefabsList[prefabIndex].Spawn(transform, position, Quaternion.identity);
        if (animal == null)
        {
            Debug.LogWarning("It was not possible to spawn animal with index " + prefabIndex);
            return null;
        }
        animal.AnimalDirectionProperty = direction;
        // Removing and then adding keeps a pooled instance listed once and moves it to the newest
        // end.
        animalInstancesList.Remove(animal);
        animalInstancesList.Add(animal);
        if (spawnAsCarcass && animal.animalType != Animal.AnimalType.seed)
        {//a seed can't be spawned as carcass
            animal.Die();
        }
        return animal;
    }

    public void SetPlayerAnimal(Animal newAnimal)
    {
        // The previous animal has its name suffix removed and its AI enabled again. If it is still
        // active, it also rejoins the list.
        var previousAnimal = Player.Instance.currentControllingAnimal;
        if (previousAnimal != null)
        {
            previousAnimal.name = previousAnimal.name.Replace("-PLAYER", string.Empty);
            if (previousAnimal.isActiveAndEnabled)
            {
                previousAnimal.animalAI.EnableAI();
                animalInstancesList.Add(previousAnimal);
            }
        }

        // Takes the new animal out of the list so that the pool cap cannot recycle it while it is
        // controlled.
        animalInstancesList.Remove(animalInstancesList.Find(x => x == newAnimal));
        newAnimal.transform.SetAsFirstSibling();
        newAnimal.name += "-PLAYER";
        newAnimal.animalAI.DisableAI();
        Player.Instance.currentControllingAnimal = newAnimal;
    }

    public void ResetAnimalInstanceList()
    {
        foreach (var animal in animalInstancesList)
        {
            // Null and inactive entries are skipped, but the whole list is cleared.
            if (animal != null && animal.isActiveAndEnabled)
            {
                animal.Recycle();
            }
        }
        animalInstancesList.Clear();
        ShroomSpawner.Instance.ClearAllShrooms();
    }
}
