using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Carries a generic portable item
/// </summary>
public class GenericCarrier : MonoBehaviour, IItemCarrier
{
    [Tooltip("Items carried will be parented to this transform")]
    [SerializeField]
    protected Transform itemsParent = null;

    public IPortableItem itemCarried
    {
        get;
        protected set;
    }

    // Events
    public delegate void OnItemCarriedChanged(IPortableItem currentItem, IPortableItem lastItem);
    public OnItemCarriedChanged itemChangedListeners;

    // Config
    public bool releaseItemWhenPickingAnother = true;

    private void Awake()
    {
        if(itemsParent == null)
        {
            itemsParent = transform;
        }
    }

    private void OnDisable()
    {
        ReleaseCurrentItem();
    }

    /// <summary>
    /// Returns false for null, the same item, a locked carrier or an item refusing this carrier;
    /// the old item is released only after these checks pass.
    /// </summary>
    public bool PickUpItem(IPortableItem item)
    {
        // Unable to parent and set position/local rotation.
        if (item == null
            || item == itemCarried)
        {
            return false;
        }

        // Do not release old, item carried is locked
        if (itemCarried != null && !releaseItemWhenPickingAnother)
        {
            return false;
        }        

        // Portable item cannot be carried - ex item is already attached to another carrier, a block, etc
        if(!item.CanBePickedByCarrier(this))
        {
            return false;
        }

        if(releaseItemWhenPickingAnother)
        {
            ReleaseCurrentItem();
        }

        // Holds the previous item for the listener call; with auto-release on it is already null
        // here.
        IPortableItem oldCarry = itemCarried;

        // Assign new item to be carried
        itemCarried = item;
        itemCarried.PickedByCarrier(this);

        // Override item's position to match current carrier's transform state.
        Transform itemTransform = itemCarried.GetTransform();

        if (itemTransform != null)
        {
            itemTransform.parent = itemsParent;
            // The holding point is offset in the parent's local space, so that point of the item
            // sits on itemsParent.
            itemTransform.position = itemsParent.TransformPoint(-item.GetHoldingPoint());
            itemTransform.localRotation = Quaternion.identity;
        }

        // Update listeners with the state change
        if (itemChangedListeners != null)
        {
            itemChangedListeners(item, oldCarry);
        }

        return true;
    }

    public IPortableItem GetCurentItemCarried()
    {
        return itemCarried;
    }

    public void ReleaseCurrentItem()
    {
        if(itemCarried == null)
        {
            return;
        }

        // Unparent itself.
        Transform itemTransform = itemCarried.GetTransform();

        if (itemTransform != null)
        {
            itemTransform.parent = null;
        }

        // Update listeners.
        if (itemChangedListeners != null)
        {
            // Listeners are told before the item itself is notified and before the field clears,
            // so they still see the carried item.
            itemChangedListeners(null, itemCarried);
        }

        // Let item now that it's no longer carried.
        itemCarried.ReleasedByCarrier(this);
        itemCarried = null;
    }
}
