/*
 * A single shared spawner that places shrooms as its own children and can send every active one
 * back for recycling.
 */
using UnityEngine;

public class ShroomSpawner : MonoBehaviour
{
    private static ShroomSpawner instance;

    [SerializeField] private Shroom shroomPrefab;

    public static ShroomSpawner Instance {
        get {
            if (instance == null) {
                ShroomSpawner spawner = FindObjectOfType<ShroomSpawner>();
                if (spawner == null) {
                    Debug.LogError("Couldn't find any Player instances in the scene");
                    return null;
                }
                // Runs Awake early so that instance is set when this getter is reached before
                // Unity has called Awake.
                spawner.Awake();
            }

            return instance;
        }
    }


    void Awake() {
        // The first spawner to register is kept; any later one destroys itself and leaves instance
        // unchanged.
        if (instance != null && instance != this) {
            Debug.LogError("Destroyed duplicate ShroomSpawner instance " + gameObject.name);
            Destroy(gameObject);
            return;
        }
        instance = this;
    }


    public Shroom SpawnShroom(Vector3 pos) {
        Shroom shroom = shroomPrefab.Spawn(transform, Vector3.zero, Quaternion.identity);
        // Keeps x and y from pos but takes z from the spawner, e.g. pos (3, 1, 9) with the spawner
        // at z 5 gives (3, 1, 5).
        shroom.transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        return shroom;
    }

    public void ClearAllShrooms() {
        // Spawned shrooms stay under this spawner; the active ones are in use.
        foreach (var shroom in GetComponentsInChildren<Shroom>()) {
            shroom.Recycle();
        }
    }
}
