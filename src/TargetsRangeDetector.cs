/*
 * Casts a ray along the object's right vector up to distance, within the depth range and
 * targetsLayerMask. It collects up to maxTargetsDetected living, enabled Damageables that are not
 * under its own root and, unless allowFriendlyFire is set, not on teamID. Update checks only on
 * one frame out of each frameResolution, offset randomly per object; GetCurrentTargets forces a
 * check. CheckTargets enables the component and notes whether it was disabled, so LateUpdate,
 * which clears checkedThisFrame, can put the old enabled state back; a disabled detector can
 * therefore still be queried on demand.
 */
using UnityEngine;

public class TargetsRangeDetector : MonoBehaviour
{
    public delegate void EntitiesAvailableEvent(TargetsRangeDetector detector);

    public bool allowFriendlyFire;

    public TeamID teamID = TeamID.BadBoys;

    public int maxTargetsDetected = 3;

    /// <summary>
    /// Only the first targetsDetected entries belong to the latest check; later slots may still
    /// hold earlier results.
    /// </summary>
    [HideInInspector]
    public Damageable[] targets;

    protected int mTargetsDetected;

    public TargetsRangeDetector.EntitiesAvailableEvent listeners;

    [HideInInspector, SerializeField]
    public float distance = 0.5f;

    public LayerMask targetsLayerMask;

    protected bool checkedThisFrame;

    protected bool shouldDisable;

    public float minDepth;

    public float maxDepth = 1f;

    protected Transform initialRoot;

    /// <summary>
    /// A value of 1 or less makes Update check on every frame.
    /// </summary>
    public int frameResolution = 5;

    protected int frameOffset;

    protected RaycastHit2D[] targetsHit;

    public int targetsDetected
    {
        get
        {
            return this.mTargetsDetected;
        }
        protected set
        {
            this.mTargetsDetected = value;
        }
    }

    protected virtual void Awake()
    {
        this.targets = new Damageable[this.maxTargetsDetected];
        this.targetsHit = new RaycastHit2D[this.maxTargetsDetected];
        this.initialRoot = base.transform.root;
        this.shouldDisable = !base.enabled;
    }

    protected virtual void OnEnable()
    {
        if (this.targets.Length != this.maxTargetsDetected)
        {
            this.targets = new Damageable[this.maxTargetsDetected];
        }
        if (this.targetsHit.Length != this.maxTargetsDetected)
        {
            this.targetsHit = new RaycastHit2D[this.maxTargetsDetected];
        }
        this.frameOffset = UnityEngine.Random.Range(0, this.frameResolution);
    }

    private void OnDisable()
    {
        // This also runs when LateUpdate disables the component again, so a forced check on a
        // disabled detector keeps its count only until that LateUpdate.
        this.targetsDetected = 0;
    }

    private void Update()
    {
        // With frameResolution 5 and frameOffset 2, checks run on frames 2, 7, 12 and so on.
        if (this.frameResolution > 1 && Time.renderedFrameCount % this.frameResolution != this.frameOffset)
        {
            return;
        }
        this.CheckTargets(false);
    }

    public Damageable[] GetCurrentTargets()
    {
        // forceUpdate bypasses checkedThisFrame, so the check runs again even if Update already
        // checked this frame.
        this.CheckTargets(true);
        return this.targets;
    }

    public virtual void CheckTargets(bool forceUpdate = false)
    {
        if (this.checkedThisFrame && !forceUpdate)
        {
            return;
        }
        if (!this.checkedThisFrame || !base.enabled)
        {
            this.shouldDisable = !base.enabled;
        }
        this.checkedThisFrame = true;
        base.enabled = true;
        Transform transform = base.transform;
        // The returned count never exceeds the length of targetsHit, so hits past
        // maxTargetsDetected are dropped.
        int hitCount = Physics2D.RaycastNonAlloc(transform.position, transform.right, this.targetsHit, this.distance, this.targetsLayerMask.value, this.minDepth, this.maxDepth);
        int previousTargetsDetected = this.targetsDetected;
        this.targetsDetected = 0;
        for (int i = 0; i < this.targetsHit.Length && i < hitCount; i++)
        {
            Transform hitTransform = this.targetsHit[i].transform;
            if (!(hitTransform.root == this.initialRoot))
            {
                Damageable damageable = hitTransform.GetComponent<Damageable>();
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

    private void LateUpdate()
    {
        // Clearing the flag lets the next frame check again; enabled returns to what it was before
        // any check switched it on.
        this.checkedThisFrame = false;
        base.enabled = !this.shouldDisable;
    }

    public virtual Bounds GetBoundsForFirstArea()
    {
        // An empty bounds; the subclasses return their own area.
        return default(Bounds);
    }
}
