/*
 * Lets an object be picked up and dropped by an IItemCarrier. While it is carried, its 2D body is
 * kinematic and its collider is a trigger, and release restores both. The previous body type and
 * trigger flag are saved at pickup, so PickedByCarrier must run before ReleasedByCarrier. If the
 * item's Damageable fires its listeners while the item is carried, the carrier is told to release
 * it.
 */
using UnityEngine;

public class GenericPortableItem : MonoBehaviour, IPortableItem
{
    public bool isBeingCarried
    {
        get;
        protected set;
    }

    public IItemCarrier carrier
    {
        get;
        protected set;
    }

    [SerializeField]
    protected Rigidbody2D rigidbody2D;
    /// <summary>
    /// Body type saved at pickup and restored at release.
    /// </summary>
    protected RigidbodyType2D rigidbody2DType;
    [SerializeField]
    protected Collider2D collider2D;
    protected bool isTrigger;

    [SerializeField]
    protected Transform transform;

    [SerializeField]
    protected Damageable itemDamageable;

    [SerializeField]
    protected PortableItemType itemType = PortableItemType.Heavy;

    public Vector3 holdingPoint = Vector3.zero;

    protected void Awake()
    {
        if (itemDamageable != null)
        {
            itemDamageable.listeners += OnItemDestroyed;
        }
    }
    protected void OnDestroy()
    {
        if (itemDamageable != null)
        {
            itemDamageable.listeners -= OnItemDestroyed;
        }
    }

    /// <summary>
    /// Fills empty references from this object's components when the component is reset in the
    /// editor; transform takes the root of the hierarchy, not this object's own transform.
    /// </summary>
    void Reset()
    {
        if (rigidbody2D == null)
        {
            rigidbody2D = GetComponent<Rigidbody2D>();
        }
        if (collider2D == null)
        {
            collider2D = GetComponent<Collider2D>();
        }
        if (transform == null)
        {
            transform = GetComponent<Transform>().root;
        }
        if (itemDamageable == null)
        {
            itemDamageable = GetComponent<Damageable>();
        }
    }

    protected void OnItemDestroyed(Damageable damaged)
    {
        // Checks that the carrier still holds this item, so a carrier that has switched items is
        // left alone.
        if (isBeingCarried && carrier != null && carrier.GetCurentItemCarried() == this)
        {
            carrier.ReleaseCurrentItem();
        }
    }

    public PortableItemType GetPortableItemType()
    {
        return itemType;
    }

    public bool CanBePickedByCarrier(IItemCarrier carrier)
    {
        // Ignores which carrier asks; any carrier may take the item while no one holds it.
        return !isBeingCarried;
    }

    public void PickedByCarrier(IItemCarrier carrier_)
    {
        carrier = carrier_;
        isBeingCarried = true;
        if (rigidbody2D != null)
        {
            rigidbody2DType = rigidbody2D.bodyType;
            rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
            rigidbody2D.velocity = Vector3.zero;
            rigidbody2D.angularVelocity = 0f;
        }
        if (collider2D != null)
        {
            isTrigger = collider2D.isTrigger;
            collider2D.isTrigger = true;
        }
    }

    public void ReleasedByCarrier(IItemCarrier carrier)
    {
        // carrier is kept after release; only isBeingCarried is cleared.
        isBeingCarried = false;
        if (rigidbody2D != null)
        {
            rigidbody2D.bodyType = rigidbody2DType;
        }
        if (collider2D != null)
        {
            collider2D.isTrigger = isTrigger;
        }
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public Vector3 GetHoldingPoint()
    {
        return holdingPoint;
    }
}
