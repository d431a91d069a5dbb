/*
 * Finds damageable targets inside a circle or a rectangle around this object, through a
 * ContactFilter2D built in Awake from the depth range and targetsLayerMask. UpdateCorners rotates
 * the two corner offsets into world directions and caches them in the v3 fields. CheckTargets
 * refreshes them when the rotation has changed, overlaps the shape and keeps up to
 * maxTargetsDetected living, enabled Damageables from other roots and, unless friendly fire is
 * allowed, other teams. It notifies listeners unless nothing was found either now or on the
 * previous check. Per-frame scheduling and the restoring of enabled come from
 * TargetsRangeDetector's Update and LateUpdate.
 */
using UnityEngine;

public class TargetsAreaDetector : TargetsRangeDetector
{
    public enum AreaType
    {
        Circle,
        Rect
    }

    public TargetsAreaDetector.AreaType type;

    /// <summary>
    /// Awake replaces this filter, so values set in the inspector are not used.
    /// </summary>
    public ContactFilter2D contactFilter;

    /// <summary>
    /// Local offset from the position; for Circle it is the circle's centre offset and distance is
    /// the radius.
    /// </summary>
    [HideInInspector, SerializeField]
    public Vector2 topLeftPosition;

    [HideInInspector, SerializeField]
    public Vector2 bottomRightPosition;

    protected Vector3 v3_TopLeftPosition;

    protected Vector3 v3_BottomRightPosition;

    protected Quaternion lastRotation;

    protected Collider2D[] collidersHit;

    /// <summary>
    /// Replaces the base Awake and allocates collidersHit rather than targetsHit; OnEnable likewise
    /// skips the base.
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
        this.UpdateCorners();
    }

    protected override void OnEnable()
    {
        // Resizes the buffers when maxTargetsDetected changed while disabled.
        if (this.targets.Length != this.maxTargetsDetected)
        {
            this.targets = new Damageable[this.maxTargetsDetected];
        }
        // Base Update checks only on frames where renderedFrameCount modulo frameResolution equals
        // this offset, which spreads detectors over different frames.
        this.frameOffset = UnityEngine.Random.Range(0, this.frameResolution);
        if (this.collidersHit.Length != this.maxTargetsDetected)
        {
            this.collidersHit = new Collider2D[this.maxTargetsDetected];
        }
        this.v3_BottomRightPosition = this.bottomRightPosition;
        this.v3_TopLeftPosition = this.topLeftPosition;
        // Rotates the corners again from the current rotation, which may have changed while the
        // component was disabled.
        this.UpdateCorners();
    }

    public override void CheckTargets(bool forceUpdate = false)
    {
        if (this.checkedThisFrame && !forceUpdate)
        {
            return;
        }
        // Records whether the component was disabled before this check, so LateUpdate can restore
        // it after the forced enable below.
        if (!this.checkedThisFrame || !base.enabled)
        {
            this.shouldDisable = !base.enabled;
        }
        this.checkedThisFrame = true;
        base.enabled = true;
        Transform transform = base.transform;
        if (this.lastRotation != transform.rotation)
        {
            this.UpdateCorners();
        }
        Vector3 position = transform.position;
        int hitCount = 0;
        TargetsAreaDetector.AreaType areaType = this.type;
        if (areaType != TargetsAreaDetector.AreaType.Circle)
        {
            if (areaType == TargetsAreaDetector.AreaType.Rect)
            {
                // OverlapArea takes two opposite corners of the rectangle.
                hitCount = Physics2D.OverlapArea(position + this.v3_BottomRightPosition, position + this.v3_TopLeftPosition, this.contactFilter, this.collidersHit);
            }
        }
        else
        {
            hitCount = Physics2D.OverlapCircle(position + this.v3_TopLeftPosition, this.distance, this.contactFilter, this.collidersHit);
        }
        int previousTargetsDetected = this.targetsDetected;
        this.targetsDetected = 0;
        // targets and collidersHit are always sized together, so targetsDetected cannot outgrow
        // targets.
        for (int i = 0; i < this.collidersHit.Length && i < hitCount; i++)
        {
            Transform hitTransform = this.collidersHit[i].transform;
            // Colliders under the root this detector had at Awake are skipped.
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
        // Listeners are called when targets exist, and once more when a non-empty result drops to
        // zero, e.g. 2 then 0.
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
        Vector3 position = base.transform.position;
        Bounds result = default(Bounds);
        // Takes topLeft's x and bottomRight's y as one corner and the reverse as the other. With
        // topLeft (-1,1) and bottomRight (1,-1) and no rotation, the bounds go from
        // position+(-1,-1) to position+(1,1). The area type is ignored.
        Vector3 extents = this.bottomRightPosition;
        extents.x = this.topLeftPosition.x;
        Vector3 point = this.topLeftPosition;
        point.x = this.bottomRightPosition.x;
        result.SetMinMax(position + base.transform.TransformDirection(extents), position + base.transform.TransformDirection(point));
        return result;
    }

    [ContextMenu("Update corners")]
    public void UpdateCorners()
    {
        Transform transform = base.transform;
        this.v3_TopLeftPosition = transform.TransformDirection(this.topLeftPosition);
        this.v3_BottomRightPosition = transform.TransformDirection(this.bottomRightPosition);
        this.lastRotation = transform.rotation;
    }
}
