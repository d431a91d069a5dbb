/*
 * Marks a spawn point that registers itself in a static list in `Awake` and removes itself on
 * destroy. `CreateResource` spawns a single object at the beacon, can drop it onto the ground
 * below, and for Target beacons adds its `Damageable` to its team's army. The beacon is busy while
 * that object exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceBeacon : MonoBehaviour
{
    /// <summary>
    /// One list shared by all beacons; each entry lives from `Awake` to `OnDestroy`.
    /// </summary>
    public static List<ResourceBeacon> beacons = new List<ResourceBeacon>();

    public enum BeaconType
	{
        Resource, Target, Structure
	}

    public BeaconType beaconType;
    public DifficultyLevel level = DifficultyLevel.Normal;
    public LayerMask groundLayerMask;
    [Tooltip("Use the gravity to check for ground to place the resource?")]
    [SerializeField]
    protected bool useGravity = true;

    protected GameObject mResourceCreated;

    public virtual bool isFree
    {
        get
        {
            // Unity's null comparison also treats a destroyed object as null, which frees the
            // beacon again.
            return (resourceCreated == null);
        }
    }

    public GameObject resourceCreated
    {
        get
        {
            return mResourceCreated;
        }
        protected set
        {
            mResourceCreated = value;
        }
    }

    public virtual GameObject CreateResource(GameObject prefab)
    {
        // A busy beacon returns its existing object and ignores the prefab.
        if (!isFree)
            return resourceCreated;

        if (prefab == null)
            return null;

        resourceCreated = GARNOVO.GameObjectUtils.Instantiate(prefab, true);
        resourceCreated.transform.position = transform.position;
        resourceCreated.transform.localRotation = transform.localRotation;

        if (useGravity)
        {
            // Casts at most 10 units from the beacon along the direction of `Physics2D.gravity`,
            // testing only the ground layers. On a hit, the object moves to the hit point;
            // otherwise it stays at the beacon.
            RaycastHit2D hit = Physics2D.Raycast(transform.position, Physics2D.gravity, 10, groundLayerMask.value);
            if(hit.collider != null)
            {
                resourceCreated.transform.position = hit.point;
            }
        }

        AddTargetToArmy();

        return resourceCreated;
    }

    protected virtual void AddTargetToArmy()
    {
        // Only Target beacons add the spawned object's `Damageable` to its team's army.
        if(beaconType == BeaconType.Target)
        {
            Damageable damageable = resourceCreated.GetComponent<Damageable>();
            if(damageable != null)
            {
                Army army = Army.GetArmy(damageable.teamID);
                if(army != null)
                {
                    army.AddDamageable(damageable, true);
                }
            }
        }
    }

    private void Awake()
    {
        beacons.Add(this);
    }

    private void OnDestroy()
    {
        // `Contains` before `Remove` means a beacon that is not in the list is left alone.
        if(beacons.Contains(this))
        {
            beacons.Remove(this);
        }
    }
}
