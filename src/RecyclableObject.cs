using UnityEngine;

/// <summary>
/// An object that goes back to the pool it came from when it is done.
/// </summary>
public class RecyclableObject : MonoBehaviour
{
    /// <summary>
    /// The pool that Recycle returns this object to.
    /// </summary>
    public EntityPool<RecyclableObject> pool;

    /// <summary>
    /// Returns this object to its pool, or destroys it when it has none.
    /// </summary>
    public void Recycle()
    {
        if (pool != null)
        {
            pool.Destroy(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
