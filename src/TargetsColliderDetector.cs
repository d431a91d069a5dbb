/*
 * Runs the same target search as the ray detector, but overlaps an assigned Collider2D's shape,
 * using a ContactFilter2D rebuilt in Awake from the depth range and targetsLayerMask. Hits land in
 * collidersHit and are reduced to living, enabled Damageables that belong to other roots and,
 * unless friendly fire is allowed, to other teams. Listeners hear of any non-empty result and of a
 * drop to none. Scheduling and the restoring of enabled come from the base Update and LateUpdate.
 */
using UnityEngine;

public class TargetsColliderDetector : TargetsRangeDetector
{
    [SerializeField]
    protected Collider2D collider;

    protected Collider2D[] collidersHit;

    /// <summary>
    /// Awake replaces this filter, so serialized settings here are not used.
    /// </summary>
    [SerializeField]
    protected ContactFilter2D contactFilter;

    /// <summary>
    /// Skips the base Awake; collider must be assigned, because CheckTargets and
    /// GetBoundsForFirstArea both read it.
    /// </summary>
    protected override void Awake()
    {
        this.targets = new Damageable[this.maxTargetsDetected];
        this.collidersHit = new Collider2D[this.maxTargetsDetected];
        this.initialRoot = base.transform.root;
        this.shouldDisable = !base.enabled;
        this.contactFilter = default(ContactFilter2D);
        this.contactFilter.useDepth = true;
        this.contactFilter.SetDepth(this.minDepth, this.maxDepth);
        this.contactFilter.useLayerMask = true;
        this.contactFilter.SetLayerMask(this.targetsLayerMask);
    }

    protected override void OnEnable()
    {
        if (this.targets.Length != this.maxTargetsDetected)
        {
            this.targets = new Damageable[this.maxTargetsDetected];
        }
        this.frameOffset = UnityEngine.Random.Range(0, this.frameResolution);
        if (this.collidersHit.Length != this.maxTargetsDetected)
        {
            this.collidersHit = new Collider2D[this.maxTargetsDetected];
        }
    }

    public override void CheckTargets(bool forceUpdate = false)
    {
        if (this.checkedThisFrame && !forceUpdate)
        {
            return;
        }
        // Remembers the prior disabled state so LateUpdate can restore it after the forced enable.
        if (!this.checkedThisFrame || !base.enabled)
        {
            this.shouldDisable = !base.enabled;
        }
        this.checkedThisFrame = true;
        base.enabled = true;
        Transform transform = base.transform;
        // At most collidersHit.Length results are written, so overlaps beyond maxTargetsDetected
        // are dropped.
        int hitCount = Physics2D.OverlapCollider(this.collider, this.contactFilter, this.collidersHit);
        int previousTargetsDetected = this.targetsDetected;
        this.targetsDetected = 0;
        for (int i = 0; i < this.collidersHit.Length && i < hitCount; i++)
        {
            Transform hitTransform = this.collidersHit[i].transform;
            if (!(hitTransform.root == this.initialRoot))
            {
                Damageable damageable = this.collidersHit[i].GetComponent<Damageable>();
                if (damageable != null && !damageable.isDead && damageable.enabled)
                {
                    if (this.allowFriendlyFire || damageable.teamID != this.teamID)
                    {
                        this.targets[this.targetsDetected++] = damageable;
                    }
                }
            }
        }
        if (previousTargetsDetected == 0 && this.targetsDetected == 0)
        {
            return;
        }
        if (this.listeners != null)
        {
            this.listeners(this);
        }
    }

    public override Bounds GetBoundsForFirstArea()
    {
        // The collider's world-space bounds.
        return this.collider.bounds;
    }
}
