using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attach this script to a HookWeapon to make a grabbing effect (attracting enemies scenario).
/// </summary>
public class HookVictimGrabber : MonoBehaviour
{
    /// <summary>
    /// Offset of the victim in the tip's local space, captured at the moment of the hit so the
    /// victim keeps its pose relative to the hook while dragged.
    /// </summary>
    public        struct  EntityToPoint                             { public Vector3 vectorToHook   ; public     Damageable      entity              ; }
    public        delegate void    HookGrabbingEvent                  (HookVictimGrabber grabber, HookWeapon hook, Damageable victim                       );

    [SerializeField] protected HookWeapon    hook                    ;
    protected                  bool          mIsOperational          = true;
    protected List<EntityToPoint> victimsGrabbed = new List<EntityToPoint>();
    /// <summary>
    /// All entities that the hook grabs
    /// </summary>
    public HookGrabbingEvent victimGrabbedListeners;
    /// <summary>
    /// All entities that the hook stops grabbing, usually use this with hook.flyBackMode = FlyBackModeNone so you don't stop tracking the same entity.
    /// </summary>
    public HookGrabbingEvent victimReeledListeners;

    public bool isOperational
    {
        get{ return mIsOperational; }
        set{ mIsOperational = value; }
    }

    void Start()
    {
        if (hook != null)
        {
            hook.entityHitListeners += OnEntityHit;
        }
    }

    void OnDisable()
    {
        victimsGrabbed.Clear();
    }

    void OnDestroy()
    {
        if (hook != null)
        {
            hook.entityHitListeners -= OnEntityHit;
        }
    }

    void LateUpdate()
    {
        if (!isOperational || hook == null)
        {
            this.enabled = false;
            return;
        }

        // Once the hook is back in Idle or WaitingShot every grabbed victim is reported as reeled,
        // then the grabber sleeps until the next hit re-enables it.
        if(!hook.isAttacking)
        {
            if(victimReeledListeners != null)
            {
                // The list is not cleared here, so victims stay tracked across shots until
                // OnDisable clears it or they die.
                int count = victimsGrabbed.Count;
                for (int i = 0; i < count; i++)
                {
                    victimReeledListeners(this, hook, victimsGrabbed[i].entity);
                }
            }
            this.enabled = false;
            return;
        }

        Transform hookTransform = hook.hookTransform;
        // Dead or destroyed victims are dropped in place; i is stepped back so the element shifted
        // into slot i is not skipped.
        for (int i = 0; i < victimsGrabbed.Count; i++)
        {
            EntityToPoint etp = victimsGrabbed[i];

            if(etp.entity == null || etp.entity.isDead)
            {
                victimsGrabbed.RemoveAt(i);
                i--;
            }
            else
                etp.entity.transform.position = hookTransform.TransformPoint(etp.vectorToHook);
        }
    }

    /// <summary>
    /// Think of this as a callback function.
    /// It's triggered every time an entity gets hit by the given hook.
    /// </summary>
    /// <param name="hook"></param>
    /// <param name="damageable"></param>
    /// <param name="point"></param>
    /// <param name="normal"></param>
    public void OnEntityHit(HookWeapon hook, Damageable damageable, Vector3 point, Vector3 normal)
    {
        if (!isOperational) return;

        int count = victimsGrabbed.Count;
        // A damageable already being dragged is ignored, so listeners fire once per victim and the
        // offset is not overwritten.
        for (int i = 0; i < count; i++)
        {
            if (victimsGrabbed[i].entity == damageable)
                return;//already in the list
        }

        if(victimGrabbedListeners != null)
            victimGrabbedListeners(this, hook, damageable);

        EntityToPoint etp = new EntityToPoint();
        etp.entity = damageable;
        // Example: a victim one unit behind an unrotated tip at (5,0,0) sits at (4,0,0), giving a
        // stored offset of (-1,0,0).
        etp.vectorToHook = hook.hookTransform.InverseTransformPoint(damageable.transform.position);

        victimsGrabbed.Add(etp);

        // Re-enables LateUpdate, which disables itself whenever there is nothing to drag.
        this.enabled = true;
    }
}
