/*
 * Spawns RailingsFollower instances from entity pools onto one Railings, either on a timer or on
 * request, and recycles each follower when it reports the end of its path. Update spawns every
 * spawnSeconds unless delegated mode is on. SpawnFromNextPool takes a queued pool first and
 * otherwise the default pool that Awake builds from followerPrefab. Spawn lets creatorDelegate
 * swap or cancel the pool, subscribes to the follower's end event, tracks it in currentFollowers,
 * starts it at the first railings point and notifies createdListeners.
 */
using UnityEngine;
using System.Collections.Generic;

// Responsible for creating RailingsFollower on the fly, and delegating events
// Provides a more complex, but robust API for RailingsFollower management
public class RailingsFollowerCreator : MonoBehaviour, IDelegatedCreator
{
    public delegate void CreationEvent(RailingsFollowerCreator creator, RailingsFollower follower);

    [SerializeField]
    protected Railings railingsToFollow;
    public Railings railings
    {
        get { return railingsToFollow; }
        set { railingsToFollow = value; }
    }

    [SerializeField]
    protected RailingsFollower followerPrefab;
    /// <summary>
    /// Followers spawned and not yet ended; an entry is removed only in OnFollowerEnded.
    /// </summary>
    public List<RailingsFollower> currentFollowers { get; protected set; }
    /// <summary>
    /// Also false before the first spawn, so CreationEnded is true then as well.
    /// </summary>
    public bool areFollowersPending
    {
        get { return (currentFollowers.Count > 0); }
    }

    [SerializeField]
    protected float spawnSeconds = 4.0f;
    /// <summary>
    /// Pools waiting their turn; each spawn from SpawnFromNextPool consumes one, in first-in,
    /// first-out order.
    /// </summary>
    protected Queue<EntityPool<RecyclableObject>> queuedPools = new Queue<EntityPool<RecyclableObject>>(2);
    /// <summary>
    /// Compared with InGameTime.time; a timed spawn is due once the time is strictly past this
    /// value.
    /// </summary>
    protected float nextSpawnTime;
    /// <summary>
    /// Stays null when no followerPrefab is set; Spawn then returns null unless the delegate
    /// supplies a pool.
    /// </summary>
    protected EntityPool<RecyclableObject> defaultPool;

    public CreationEvent createdListeners;

    [SerializeField]
    protected Animator creatorAnimator;
    [SerializeField]
    protected Animator endAnimator;

    // Delegated creation
    protected bool delegated = false;
    public RailingsFollowerCreatorDelegate creatorDelegate;

    // Methods
    protected void Awake()
    {
        currentFollowers = new List<RailingsFollower>(4);

        if (followerPrefab != null)
        {
            defaultPool = EntityPool<RecyclableObject>.GetPoolForGameObject(followerPrefab.gameObject, 3);
        }
    }

    protected void Start()
    {
        // The first timed spawn comes spawnSeconds after Start, e.g. 4 s with the default value.
        nextSpawnTime = InGameTime.time + spawnSeconds;
    }

    protected void OnDestroy()
    {
        // Detaches from followers that are still running so they stop calling back into this
        // creator; the followers themselves are left in place.
        for(int i=0; i< currentFollowers.Count; i++)
        {
            RailingsFollower follower = currentFollowers[i];
            if (follower == null) continue;
            follower.endReachedListeners -= OnFollowerEnded;
        }
    }

    protected void Update()
    {
        // In delegated mode the timer is ignored, and spawning happens only through explicit
        // calls.
        if (!delegated && InGameTime.time > nextSpawnTime)
        {
            SpawnFromNextPool();
        }
    }

    public GameObject SpawnFromNextPool()
    {
        // Use default if not enqueued pools available
        EntityPool<RecyclableObject> pool = defaultPool;
        if (queuedPools.Count > 0)
        {
            pool = queuedPools.Dequeue();
        }

        // Spawn
        return Spawn(pool);
    }

    public GameObject Spawn(EntityPool<RecyclableObject> pool, bool resetSpawnTime = true)
    {
        // Call the delegate
        if (creatorDelegate != null)
        {
            // Passed by ref so the delegate can replace the pool, or set it to null to cancel this
            // spawn.
            creatorDelegate.WillSpawn(this, ref pool);
        }

        // The pool may have been modified by the delegate
        if (pool == null) return null;

        // Create the follower from the pool
        RecyclableObject recyclableObject = pool.Create();
        RailingsFollower follower = recyclableObject.GetComponent<RailingsFollower>();

        // Save info
        follower.endReachedListeners += OnFollowerEnded;
        currentFollowers.Add(follower);

        // Set up
        follower.railings = this.railings;
        // Re-enables a possibly recycled follower and snaps it to the first railings point.
        follower.MoveToStart();

        // Make sure that the follower can be recycled afterwards
        RecyclableObject asRecyclable = follower.GetComponent<RecyclableObject>();
        if (asRecyclable != null)
        {
            // Records the pool on the object, so Recycle in OnFollowerEnded returns it to the pool
            // it came from, which may differ from defaultPool.
            asRecyclable.pool = pool;
        }

        // Mark next spawn time
        if (resetSpawnTime)
        {
            // Manual spawns with resetSpawnTime also push back the next timed spawn.
            nextSpawnTime = InGameTime.time + spawnSeconds;
        }

        // Notify listeners
        if (createdListeners != null)
        {
            createdListeners(this, follower);
        }

        // Animator
        if (creatorAnimator != null)
        {
            creatorAnimator.SetTrigger(HashedParameters.TR_GENERIC);
        }

        return follower.gameObject;
    }

    public void Enqueue(EntityPool<RecyclableObject> pool)
    {
        queuedPools.Enqueue(pool);
    }

    protected void OnFollowerEnded(RailingsFollower follower)
    {
        // Unsubscribes before recycling, so a follower spawned again carries only the single
        // subscription added by its next Spawn.
        follower.endReachedListeners -= OnFollowerEnded;

        if(currentFollowers.Contains(follower))
        {
            currentFollowers.Remove(follower);
        }
       
        if(endAnimator != null)
        {
            endAnimator.SetTrigger(HashedParameters.TR_GENERIC);
        }

        // Recyle
        RecyclableObject recyclable = follower.GetComponent<RecyclableObject>();
        if (recyclable != null)
        {
            // The follower goes back to the pool that Spawn stored on it.
            recyclable.Recycle();
        }
    }

    /// <summary>
    /// Uses the default pool and resets the spawn timer.
    /// </summary>
    public GameObject Spawn() // Interface to spawn from by default
    {
        return Spawn(defaultPool);
    }

    public void SetDelegated(bool delegated_)
    {
        this.delegated = delegated_;
    }

    public void ResetDelegated()
    {
        delegated = false;
    }

    /// <summary>
    /// True when no spawned follower is still running, including before any spawn has happened.
    /// </summary>
    public bool CreationEnded()
    {
        return !areFollowersPending;
    }
}
