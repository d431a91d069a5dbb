using UnityEngine;

/// <summary>
/// Makes effects from a prefab through a pool shared by every user of that prefab; each effect
/// goes back to the pool when it recycles itself.
/// </summary>
public class EffectInstantiator : MonoBehaviour
{
    public RecyclableObject effectPrefab;
    public int poolSize = 3;

    protected EntityPool<RecyclableObject> pool;

    /// <summary>
    /// Takes an effect from the pool (the pool is made on the first call). The caller places it.
    /// </summary>
    public RecyclableObject CreateEffect()
    {
        if (pool == null)
        {
            pool = EntityPool<RecyclableObject>.GetPoolForGameObject(effectPrefab.gameObject, poolSize);
        }

        RecyclableObject effect = pool.Create();
        // Lets Recycle return the effect to the pool it came from.
        effect.pool = pool;
        return effect;
    }
}
