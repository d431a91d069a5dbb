using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of one prefab: Create activates a pooled instance or clones a new one, Destroy
/// deactivates it and keeps it for later. There is one pool per prefab and component type.
/// </summary>
public class EntityPool<T> : IEntityPool<T> where T : Component
{
    protected static Dictionary<GameObject, EntityPool<T>> poolsPerPrefab = new Dictionary<GameObject, EntityPool<T>>();

    protected GameObject prefab;
    protected Stack<T> available;

    protected EntityPool(GameObject prefab, int poolSize)
    {
        this.prefab = prefab;
        available = new Stack<T>(poolSize);
    }

    /// <summary>
    /// The shared pool for prefab, made on first request with room for poolSize instances.
    /// </summary>
    public static EntityPool<T> GetPoolForGameObject(GameObject prefab, int poolSize = 3)
    {
        EntityPool<T> pool;
        if (!poolsPerPrefab.TryGetValue(prefab, out pool))
        {
            pool = new EntityPool<T>(prefab, poolSize);
            poolsPerPrefab.Add(prefab, pool);
        }
        return pool;
    }

    /// <summary>
    /// An active instance: a pooled one that still exists, else a new clone of the prefab.
    /// </summary>
    public T Create()
    {
        while (available.Count > 0)
        {
            T pooled = available.Pop();
            if (pooled != null)
            {
                pooled.gameObject.SetActive(true);
                return pooled;
            }
        }
        GameObject instance = Object.Instantiate(prefab);
        instance.SetActive(true);
        return instance.GetComponent<T>();
    }

    /// <summary>
    /// Deactivates instance and keeps it for a later Create.
    /// </summary>
    public void Destroy(T instance)
    {
        if (instance == null || available.Contains(instance))
        {
            return;
        }
        instance.gameObject.SetActive(false);
        available.Push(instance);
    }

    /// <summary>
    /// Destroys the instances waiting in the pool.
    /// </summary>
    public void Clear()
    {
        while (available.Count > 0)
        {
            T pooled = available.Pop();
            if (pooled != null)
            {
                Object.Destroy(pooled.gameObject);
            }
        }
    }
}
