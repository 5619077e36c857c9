/*
 * Places burrows ahead of the player's animal on a random timer, and trees on burrows. Each kind
 * is kept in a list capped at three, where the oldest is recycled to make room. Start also
 * recycles the menu's burrow and tree two seconds in. A carcass can be turned into a burrow at its
 * spot, and ResetBurrowInstanceList recycles all listed burrows together with their trees.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BurrowSpawner : MonoBehaviour
{
    /// <summary>
    /// Every spawned burrow is placed at this world z, whatever position it is given.
    /// </summary>
    const float BURROW_WORLD_Z = -1;

    private static BurrowSpawner instance;
    [SerializeField]
    private Burrow burrowPrefab;
    [SerializeField]
    private MapleTree treePrefab;
    private Coroutine coroutine;
    private bool active = false;
    private List<Burrow> burrowInstancesList;
    private List<MapleTree> treeInstancesList;
    [SerializeField]
    private float minSpawnTime = 5;
    [SerializeField]
    private float maxSpawnTime = 10;


    /// <summary>
    /// Same lazy lookup as the other singletons: it runs Awake on the found object and returns null
    /// after an error when none exists.
    /// </summary>
    public static BurrowSpawner Instance
    {
        get
        {
            if (instance == null)
            {
                var nullOrBurrowSpawner = FindObjectOfType<BurrowSpawner>();
                if (nullOrBurrowSpawner == null)
                {
                    Debug.LogError("Couldn't find any BurrowSpawner instances in the scene");
                }
                else
                {
                    nullOrBurrowSpawner.Awake();
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogError("Destroyed duplicate BurrowSpawner instance " + gameObject.name);
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    void Start()
    {
        burrowInstancesList = new List<Burrow>();
        treeInstancesList = new List<MapleTree>();
        StartCoroutine(RecycleMenuBurrowAndTree());
        ActivateSpawner(true);
    }


    /// <summary>
    /// Takes the first Burrow and the first MapleTree among the children, so both must exist at
    /// Start.
    /// </summary>
    IEnumerator RecycleMenuBurrowAndTree() {
        var menuBurrow = GetComponentInChildren<Burrow>();
        var menuTree = GetComponentInChildren<MapleTree>();
        yield return new WaitForSeconds(2);
        menuTree.Recycle();
        menuBurrow.Recycle(true);
    }

    IEnumerator MainSpawner()
    {
        while (true)
        {
            float randomTime = Random.Range(minSpawnTime, maxSpawnTime);
            yield return new WaitForSeconds(randomTime);
            SpawnBurrow();
        }//while
    }//MainSpawner

    public void ActivateSpawner(bool value)
    {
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

    public Burrow SpawnBurrow(Vector2? spawnPosition = null)
    {
        // Without a player animal, a burrow can only be placed at an explicit position.
        if (Player.Instance.currentControllingAnimal == null && !spawnPosition.HasValue) return null;

        // Three burrows at most. The oldest is recycled if still active, and in every case it is
        // dropped from the list.
        if (burrowInstancesList.Count >= 3)
        {
            if (burrowInstancesList[0] != null && burrowInstancesList[0].isActiveAndEnabled)
            {
                burrowInstancesList[0].Recycle();
            }
            burrowInstancesList.RemoveAt(0);
        }

        // The default spot is 50 units along the player's facing, at y 0. Either way z is
        // discarded and then set to BURROW_WORLD_Z.
        Vector3 v3NoZ = spawnPosition == null ?
            new Vector2(Player.Instance.currentControllingAnimal.transform.position.x + 50 * (int)Player.Instance.currentControllingAnimal.AnimalDirectionProperty, 0) :
            spawnPosition.GetValueOrDefault();

        var burrow = burrowPrefab.Spawn(transform, Vector2.zero, burrowPrefab.transform.rotation);
        if (burrow == null) return null;
        v3NoZ += Vector3.forward * BURROW_WORLD_Z;

        burrow.transform.position = v3NoZ;
        burrowInstancesList.Add(burrow);
        return burrow;
    }

    public MapleTree SpawnTree(Burrow burrow)
    {
        if (treeInstancesList.Count >= 3)
        {
            if (treeInstancesList[0] != null && treeInstancesList[0].isActiveAndEnabled)
            {
                treeInstancesList[0].Recycle();
            }
            treeInstancesList.RemoveAt(0);
        }
        // The tree takes the burrow's local x and y and the prefab's own z. It is then linked to
        // the burrow, so that the burrow's recycle waits for the tree.
        var burrowV3 = burrow.transform.localPosition;

        var tree = treePrefab.Spawn(transform, new Vector3(burrowV3.x, burrowV3.y, treePrefab.transform.position.z), treePrefab.transform.rotation);
        if (tree == null) return null;
        burrow.SetTree(tree);
        treeInstancesList.Add(tree);
        return tree;
    }

    public Burrow CarcassToBurrow(Animal carcass)
    {
        var position = carcass.transform.position;
        // The Vector3 position narrows to Vector2, so only x and y carry over.
        var burrow = SpawnBurrow(position);
        carcass.Recycle(true);
        return burrow;
    }

    public void ResetBurrowInstanceList()
    {
        foreach (var burrow in burrowInstancesList)
        {
            if (burrow != null && burrow.isActiveAndEnabled)
            {
                // Passing true also recycles each burrow's tree.
                burrow.Recycle(true);
            }
        }
        burrowInstancesList.Clear();
    }
}
