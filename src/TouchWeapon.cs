/*
 * Damages whatever the weapon sweeps through while the component is enabled, so enabling it is
 * what starts an attack. AttackContinuous, KeepAttackingContinuous and a finished reload turn it
 * on, and OnEnable then resets the hit set and the start point. Each Update while the base weapon
 * is ready casts a circle from the previous position to the current one, calls Attack for each new
 * damageable outside the weapon's own hierarchy, and stores the position for the next frame.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 *	Touch weapons damage the damageables crossed by a circle cast along the weapon's movement
 */
public class TouchWeapon : Weapon
{
    //Used to store the damageables being in the circle
    protected RaycastHit2D[] targetsHit;
    
	[HideInInspector]
	public Vector3 lastPosition;    

    public override bool attackingContinuously { get { return enabled; } }
    
    
	[Tooltip("True if the same entity shall be hit while the weapon is enabled, even if it was hit in the same cycle")]
	[SerializeField]
	protected bool repeatAlreadyHitEntities;

	protected HashSet<Damageable> hitDamageables;
    public LayerMask damageableLayerMask;
    [SerializeField]
    protected int maxHits = 20;
	public float radius = 0.15f;
	public Vector3 offset = Vector3.zero;

    public float minDepth = -1f;
    public float maxDepth = 1f;

    protected bool pendingAnimationOnEnable = true;

    public override bool ready
    {
        get { return true; } //attackDelay will most likely present itself as a cooldown with loader count 0, so this near always TRUE should be fine
    }

	protected override void Awake()
	{
        // Each frame's cast keeps at most this many hits, since the non-allocating cast only fills
        // this buffer; its size is fixed here in Awake.
        targetsHit = new RaycastHit2D[maxHits];
        hitDamageables = new HashSet<Damageable>();
		base.Awake();
		// Starts disabled so Update does not sweep until an attack enables it.
		enabled = false;
	}

	void OnEnable()
	{
		hitDamageables.Clear();
		// Without this reset, the first sweep would span from wherever the weapon was when last
		// disabled.
		lastPosition = transform.position;

		if (updateAnimator && muzzleAnimator != null)
		{
			if (loopAttackAnimation)
				muzzleAnimator.SetBool(hashedBoolAttack, true);
			else
				muzzleAnimator.SetTrigger(hashedTriggerAttack);
		}
	}
	
	protected void Update()
	{
		if (!base.ready)
			return;

		CheckCollisions();
		// Only updated after a ready frame, so the next cast covers the whole path travelled while
		// not ready.
		lastPosition = transform.position;
	}

    public override void AttackContinuous(Damageable damageable)
    {
        this.currentTarget = damageable;
        enabled = true;
    }

    protected override void KeepAttackingContinuous(Damageable damageable,  bool justReloaded = false)
    {
        this.currentTarget = damageable;
        enabled = true;
    }

    public virtual void CheckCollisions()
	{        
        Vector2 lastPosition2D = (Vector2)lastPosition;
        Vector2 position2D = (Vector2)transform.position;

        int hits = 0;
        
        //Cast a circle from the last position to the current position
        Vector2 direction = position2D - lastPosition2D;
        float distance = direction.magnitude;
        direction.Normalize();

        hits = Physics2D.CircleCastNonAlloc(lastPosition2D, this.radius, direction, this.targetsHit, distance, damageableLayerMask.value, minDepth, maxDepth);
        
		if (hits > 0)
		{
			Transform weaponRoot = this.transform.root;
            for (int i = 0; i < hits; ++i)
            {
                RaycastHit2D rayHit = targetsHit[i];
                Transform hittedTransform = rayHit.transform;

				if (hittedTransform.root != weaponRoot)
				{
					currentTarget = hittedTransform.GetComponent<Damageable>();
					// Skips entities already hit since the last enable; the set is only cleared in
					// OnEnable.
					if (!repeatAlreadyHitEntities)
					{
						if (hitDamageables.Contains(currentTarget))
						{
							continue;
						}

						hitDamageables.Add(currentTarget);
					}

					Attack(chargeTime, currentTarget);
				}
			}
		}
	}

    

	public override void PlayAnimationWeapon(bool charged = false)
	{
        return; //Not implemented
	}

	//Overrides to ensure attacking continuously being applied
	public override void OnAttackLoaded(WeaponClipLoader loader)
	{
		if (weaponDelegate != null)
			weaponDelegate.OnWeaponReady(this);

		if (waitingState == WaitState.WaitForReload)
			waitingState = WaitState.None;

		// Resumes the sweep only when no other wait state is pending.
		if (mAttackingContinuously && waitingState == WaitState.None)
		{
			KeepAttackingContinuous(currentTarget);
		}
	}
}
