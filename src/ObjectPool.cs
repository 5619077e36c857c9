using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses inactive copies of prefabs instead of creating new ones.
/// </summary>
public static class ObjectPool
{
    private static readonly Dictionary<Component, List<Component>> pools = new Dictionary<Component, List<Component>>();

    /// <summary>
    /// Places an inactive copy of the prefab (a new one when none is free) under the parent at this
    /// local position and rotation, and activates it.
    /// </summary>
    public static T Spawn<T>(this T prefab, Transform parent, Vector3 position, Quaternion rotation) where T : Component
    {
        List<Component> pool;
        if (!pools.TryGetValue(prefab, out pool))
        {
            pool = new List<Component>();
            pools[prefab] = pool;
        }
        pool.RemoveAll(copy => copy == null);

        T spawned = (T)pool.Find(copy => !copy.gameObject.activeSelf);
        if (spawned == null)
        {
            spawned = Object.Instantiate(prefab, parent.TransformPoint(position), parent.rotation * rotation, parent);
            pool.Add(spawned);
        }
        spawned.transform.SetParent(parent, false);
        spawned.transform.localPosition = position;
        spawned.transform.localRotation = rotation;
        spawned.gameObject.SetActive(true);
        return spawned;
    }

    /// <summary>
    /// Deactivates the object; a copy made by Spawn is then free for reuse.
    /// </summary>
    public static void Recycle(this GameObject gameObject)
    {
        gameObject.SetActive(false);
    }
}
