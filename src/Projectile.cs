/*
 * Moves a pooled 2D projectile each frame, sweeps a circle between its previous and current
 * positions, and turns what the sweep finds into damage, an obstacle stop or expiry. Update
 * advances the transform. CheckCollisions casts first against damageable layers and then against
 * impassable ones, and OnEntityHit spends the hit budget held in currentHitsBeforeDestruction.
 * When the budget or the lifetime runs out, DestroyOnImpact or LifeTimeOver either sets an
 * animator trigger or calls Dispose, which notifies listeners and hands the object back to its
 * pool. When a ProjectileDelegate is set, it is told before and after each damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : MonoBehaviour
{
	/// <summary>
	/// Awake raises this by one, so the serialized default of 1 becomes 2 at runtime, and every
	/// check against it in this class sees the raised value.
	/// </summary>
	[SerializeField]
	protected int hitsBeforeDestruction = 1;
	public Damage[] damages;

	public List<Damage> additionalDamages
	{
		get;
		set;
	}
	[HideInInspector]
	public ProjectileDelegate projectileDelegate;

	// VARIABLES
	protected Vector3 mDirection;
	public TeamID attackingTeam;
	public LayerMask impassableLayerMask;
	public LayerMask damageableLayerMask;
	/// <summary>
	/// This is reused as the non-allocating result buffer for both circle casts, so its length caps
	/// how many targets one sweep can report.
	/// </summary>
	protected RaycastHit2D[] targetsHit = new RaycastHit2D[0];

	public Vector3 direction
	{
		get
		{
			return mDirection;
		}
		set
		{
			mDirection = value.normalized;
		}
	}

	public float currentSpeed
	{
		get;
		set;
	}

	public float radius = 0.15f;

	public int mCurrentHitsBeforeDestruction;
	public int currentHitsBeforeDestruction
	{
		get
		{
			return mCurrentHitsBeforeDestruction;
		}
		set
		{
			// A negative assignment is stored as its absolute value. The buffer only grows: with
			// hitsBeforeDestruction at 2 and a length-2 buffer, assigning 3 allocates 4 slots and
			// copies the old results over.
			mCurrentHitsBeforeDestruction = Mathf.Abs(value);
			if (mCurrentHitsBeforeDestruction > hitsBeforeDestruction && targetsHit.Length < mCurrentHitsBeforeDestruction + 1)
			{
				RaycastHit2D[] newTargetsHit = new RaycastHit2D[Mathf.Abs(mCurrentHitsBeforeDestruction) + 1];
				Array.Copy(targetsHit, newTargetsHit, Mathf.Min(targetsHit.Length, newTargetsHit.Length));
				targetsHit = newTargetsHit;
			}
		}
	}
	public float minDepth = -1f;
	public float maxDepth = 1f;
	public float lifeTime = 5f;
	[HideInInspector]
	public Vector3 lastPosition;
	protected float currentLifeTime;

	/// <summary>
	/// Starts at 0 at spawn and passes 1 once lifeTime is exceeded; a zero or negative lifeTime
	/// yields 0.
	/// </summary>
	public float lifeTimeRatio
	{
		get
		{
			if (lifeTime > 0)
			{
				return currentLifeTime / lifeTime;
			}

			return 0f;
		}
	}

	public bool allowFriendlyFire
	{
		get;
		set;
	}

	[HideInInspector]
	public EntityPool<Projectile> projectilesPool;

	/// <summary>
	/// Holds the damageables already hit during this flight; OnEnable and ResetTargetsHit clear it.
	/// </summary>
	protected HashSet<Damageable> hitDamageables = new HashSet<Damageable>();

	// REFERENCES
	[SerializeField]
	public Animator animator;
	public Transform shooter
	{
		get;
		protected set;
	}
	/// <summary>
	/// Prefers the delegate's weapon transform and falls back to the shooter when no delegate is
	/// set.
	/// </summary>
	public Transform weaponTransform
	{
		get
		{
			if (projectileDelegate == null)
			{
				return shooter;
			}
			else
			{
				return projectileDelegate.WeaponTransform();
			}
		}
	}

	[SerializeField]
	protected GARNOVO.FMODExtensions.FMODEventWrapper hitEvent;

	//Filter
	protected ContactFilter2D contactFilter;

	// events
	public delegate void ProjectileEvent(Projectile projectile);
	public ProjectileHitEvent hitListeners;
	public delegate void ProjectileHitEvent(Projectile projectile, int amount, Damageable damageable);
	public ProjectileHitObstacleEvent hitObstacleListeners;
	public delegate void ProjectileHitObstacleEvent(Projectile projectile, Vector3 point, Vector3 normal);
	public ProjectileEvent disposeListeners;

	protected virtual void Awake()
	{
		// Awake runs once per instance, so a pooled projectile that is reused is not incremented
		// again.
		hitsBeforeDestruction++;
		targetsHit = new RaycastHit2D[Mathf.Abs(hitsBeforeDestruction)];
		if (damages == null)
		{
			damages = new Damage[1];
			damages[0] = new Damage();
		}

		hitEvent.Initialize(transform);

		// The filter restricts casts by depth range and layer mask and leaves triggers out;
		// CheckCollisions sets the mask before each cast.
		contactFilter = new ContactFilter2D();
		contactFilter.useDepth = true;
		contactFilter.SetDepth(minDepth, maxDepth);
		contactFilter.useLayerMask = true;
		contactFilter.useTriggers = false;
	}

	protected virtual void OnEnable()
	{
		hitDamageables.Clear();
		lastPosition = transform.position;
		// With the runtime hitsBeforeDestruction of 2, a fresh projectile starts with a budget of
		// one hit.
		currentHitsBeforeDestruction = Mathf.Abs(hitsBeforeDestruction) - 1;
		currentLifeTime = 0f;
		if (animator != null)
		{
			animator.ResetTrigger(HashedParameters.TR_IMPACT);
			animator.SetTrigger(HashedParameters.TR_DEFAULT);
		}
	}

	/// <summary>
	/// A friendly, dead or already-hit damageable returns before anything is spent. Any other
	/// contact, damageable or not, costs one hit. An impassable layer empties the budget and
	/// notifies the obstacle listeners.
	/// </summary>
	protected virtual void OnEntityHit(Transform other, Vector3 impactPosition, Vector3 impactNormal)
	{
		Damageable damageable = other.GetComponent<Damageable>();
		if (damageable != null)
		{
			if (damageable.teamID == attackingTeam && !allowFriendlyFire)
			{
				return;
			}
			if (damageable.isDead)
			{
				return;
			}
			if (hitsBeforeDestruction > 1 && hitDamageables.Contains(damageable))
			{
				return;
			}

			HitTarget(damageable, impactPosition, impactNormal);
		}

		currentHitsBeforeDestruction--;

		// Tests whether the other object's layer bit is set in impassableLayerMask; an empty mask
		// never counts as impassable.
		int mask = (1 << other.gameObject.layer);
		if (((mask & impassableLayerMask.value) == mask) && (int) impassableLayerMask != 0)
		{
			currentHitsBeforeDestruction = 0;
			if (hitObstacleListeners != null)
			{
				hitObstacleListeners(this, impactPosition, impactNormal);
			}
		}

		hitEvent.Start(keepAfterDestruction: false);
		// Once the budget is gone, a projectile whose hitsBeforeDestruction exceeds 1 is
		// destroyed; otherwise the budget is refilled to hitsBeforeDestruction - 1 and it keeps
		// flying.
		if (currentHitsBeforeDestruction <= 0)
		{
			if (hitsBeforeDestruction > 1)
			{
				DestroyOnImpact(impactPosition, impactNormal);
			} else
			{
				currentHitsBeforeDestruction = Mathf.Abs(hitsBeforeDestruction) - 1;
			}
		}
	}

	protected void HitTarget(Damageable damageable, Vector3 impactPosition, Vector3 impactNormal)
	{
		if(projectileDelegate != null)
		{
			projectileDelegate.OnProjectileWillDamage(this, damageable);
		}

		int amount = DealDamage(damageable, impactPosition, impactNormal);

		hitDamageables.Add(damageable);

		if (projectileDelegate != null)
		{
			projectileDelegate.OnProjectileDamage(this, amount, damageable);
		}

		if (hitListeners != null)
		{
			hitListeners(this, amount, damageable);
		}
	}

	/// <summary>
	/// Negative input clamps to 0: -3 gives 0, and 4 stays 4.
	/// </summary>
	public void ModifyCurrentHits(int newValue)
	{
		currentHitsBeforeDestruction = Mathf.Clamp(newValue, 0, Mathf.Abs(newValue));
	}

	protected virtual int DealDamage(Damageable damageable, Vector3 impactPosition, Vector3 impactNormal)
	{
		return damageable.ReceiveDamageFromShot(impactPosition, direction, this, 1f);
	}

	protected virtual void Update()
	{
		transform.position += direction * currentSpeed * InGameTime.deltaTime;
		// The sweep runs from lastPosition to the new position, so lastPosition has to be
		// refreshed only after it.
		CheckCollisions();
		lastPosition = transform.position;
		currentLifeTime += InGameTime.deltaTime;
		// A negative lifeTime never expires; a lifeTime of 0 expires on the first frame that
		// advances time.
		if (currentLifeTime > lifeTime && lifeTime >= 0f)
		{
			LifeTimeOver();
		}
	}

	/// <summary>
	/// Both casts share the origin, direction and distance of this frame's movement. For example, a
	/// move from (0,0) to (0.3,0) casts a radius-0.15 circle 0.3 units along +x.
	/// </summary>
	public virtual void CheckCollisions()
	{
		Vector2 position = lastPosition;
		Vector2 currentPosition = transform.position;
		int targetsHitNumber = 0;
		Vector2 delta = (currentPosition - position);
		float distance = delta.magnitude;
		delta.Normalize();

		contactFilter.SetLayerMask(damageableLayerMask);
		targetsHitNumber = Physics2D.CircleCast(position, radius, delta, contactFilter, targetsHit, distance);

		//We start with the first damageable thing hits and next we verify if there's any damageable element.
		if (targetsHitNumber > 0)
		{
			Transform shooter_ = shooter == null ? null : shooter;
			// The shooter's own transform is skipped. Hits are processed in buffer order, and the
			// sweep stops once the budget reaches zero, which also skips the obstacle cast.
			for (int i = 0; i < targetsHitNumber && i < targetsHit.Length; i++)
			{
				RaycastHit2D hit = targetsHit[i];
				Transform target_ = hit.transform;
				if (target_ == null)
				{
					continue;
				}
				if (shooter != null && target_ == shooter_)
				{
					continue;
				}

				OnEntityHit(target_, hit.point, hit.normal);
				if (currentHitsBeforeDestruction <= 0)
				{
					return;
				}
			}
		}

		//Now we run a search for the impassableLayerMask.
		contactFilter.SetLayerMask(impassableLayerMask);
		// Any impassable hit ends the projectile at the first result's point, whatever budget
		// remains.
		targetsHitNumber = Physics2D.CircleCast(position, radius, delta, contactFilter, targetsHit, distance);
		if (targetsHitNumber > 0)
		{
			currentHitsBeforeDestruction = 0;
			RaycastHit2D hit = targetsHit[0];
			if (hitObstacleListeners != null)
			{
				hitObstacleListeners(this, hit.point, hit.normal);
			}
			DestroyOnImpact(hit.point, hit.normal);
		}
	}

	/// <summary>
	/// With an animator, disabling the component stops Update, the projectile is pinned at the
	/// impact point with its own z, and the impact trigger is set; Dispose then waits for
	/// ImpactAnimationEnded. Without an animator, the projectile is disposed at once.
	/// </summary>
	protected virtual void DestroyOnImpact(Vector3 impactPosition, Vector3 impactNormal)
	{
		if (animator != null)
		{
			enabled = false;

			var p = impactPosition;
			p.z = transform.position.z;
			transform.position = p;
			// Setting transform.right ignores the vector's length, so only its direction matters.
			// Example: flying along +x into a wall with normal -x gives -((-1,0) - (0.8,0)) =
			// (1.8,0), so right keeps pointing along the flight.
			transform.right = -(impactNormal - direction * 0.8f) * 0.5f;

			animator.ResetTrigger(HashedParameters.TR_DEFAULT);
			animator.SetTrigger(HashedParameters.TR_IMPACT);
		} else
		{
			ImpactAnimationEnded();
		}
	}

	public void ImpactAnimationEnded()
	{
		Dispose();
	}

	/// <summary>
	/// With an animator, the life-over trigger is set only if the animator is active, and Dispose
	/// is not called here; without an animator, Dispose runs immediately.
	/// </summary>
	protected virtual void LifeTimeOver()
	{
		if (animator != null)
		{
			enabled = false;
			if (animator.isActiveAndEnabled)
			{
				animator.SetTrigger(HashedParameters.TR_LIFEOVER);
			}
		}
		else
		{
			Dispose();
		}
	}

	/// <summary>
	/// Listeners are notified before the pool reclaims the object; when no pool is set, only the
	/// listeners run.
	/// </summary>
	public virtual void Dispose()
	{
		if (disposeListeners != null)
		{
			disposeListeners(this);
		}

		if (projectilesPool != null)
		{
			projectilesPool.Destroy(this);
		}
	}

	/// <summary>
	/// Adds the increment to every entry of damages; an increment of 0 changes nothing.
	/// </summary>
	public void ModifyDamagesAmount(int increment)
	{
		if (increment == 0)
		{
			return;
		}

		for (int i = 0; i < damages.Length; i++)
		{
			damages[i].amount += increment;
		}
	}

	/// <summary>
	/// Re-enabling a disabled component runs OnEnable, which resets lastPosition, the hit budget
	/// and the lifetime, so callers that adjust those must do it after this call.
	/// </summary>
	public virtual void Shot(Vector3 direction_, float speed_, Transform shooter_, Damageable target)
	{
		currentSpeed = speed_;
		shooter = shooter_;
		direction = direction_;
		transform.right = direction;
		enabled = true;
	}

	/// <summary>
	/// Lets previously hit targets be damaged again and restores the starting budget, discarding
	/// any extra hits added after Shot.
	/// </summary>
	public void ResetTargetsHit()
	{
		hitDamageables.Clear();
		currentHitsBeforeDestruction = Mathf.Abs(hitsBeforeDestruction) - 1;
	}
}
