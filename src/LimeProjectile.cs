/*
 * A projectile that survives contact and hands its damages to a sibling AreaWeapon, which attacks
 * continuously from the moment of the shot. Two sets of hit transforms are swapped after every
 * collision check, so an entity still touching the projectile only reaches the base hit handling
 * on its first check, not again until contact breaks for a check. LateUpdate keeps it upright and
 * sets a flying flag on the animator from vertical speed.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AreaWeapon))]
public class LimeProjectile : Projectile
{
	public AreaWeapon areaWeapon;
    public Rigidbody2D rigidbody;
    protected HashSet<Transform> damagedLastFrame = new HashSet<Transform>();
    protected HashSet<Transform> damagedThisFrame = new HashSet<Transform>();
    /// <summary>
    /// The two backing sets; damagedLastFrame and damagedThisFrame only ever point at one of these
    /// each, so swapping references avoids allocating a new set per check.
    /// </summary>
    protected HashSet<Transform> _damagedFrameA = new HashSet<Transform>();
    protected HashSet<Transform> _damagedFrameB = new HashSet<Transform>();
    public float vThreshold = 0.15f;

	protected override void Awake()
	{
		if (areaWeapon == null)
		{
			areaWeapon = GetComponent<AreaWeapon>();
		}

		base.Awake();
	}

    protected override void OnEnable()
    {
        base.OnEnable();

        if (animator != null)
        {
            animator.SetFloat(HashedParameters.F_RANDOM, Random.value);
            animator.SetTrigger(HashedParameters.TR_DEFAULT);
        }    
    }

	protected override void OnEntityHit(Transform other, Vector3 impactPosition, Vector3 impactNormal)
	{
		// Recorded before the early return so an entity in continuous contact stays in the set for
		// the next check too.
		damagedThisFrame.Add(other);
		
		if (damagedLastFrame.Contains(other))
		{
			return;
		}

		base.OnEntityHit(other, impactPosition, impactNormal);
	}

	public override void CheckCollisions ()
	{
		base.CheckCollisions();

		// After base.CheckCollisions has filled damagedThisFrame through OnEntityHit, that set
		// becomes "last" and the other one is cleared for the next check.
		if (damagedLastFrame == _damagedFrameB)
		{
			damagedLastFrame = _damagedFrameA;
			damagedThisFrame = _damagedFrameB;
		}
		else
		{
			damagedLastFrame = _damagedFrameB;
			damagedThisFrame = _damagedFrameA;
		}

		damagedThisFrame.Clear();
	}

	/// <summary>
	/// Left empty so an impact never destroys this projectile.
	/// </summary>
	protected override void DestroyOnImpact(Vector3 impactPosition, Vector3 impactNormal)
	{
	}

	public override void Shot(Vector3 direction_, float speed_, Transform shooter_, Damageable target)
	{
		base.Shot(direction_, speed_, shooter_, target);

		// Resets to a known pairing and empties both sets so contacts recorded before this shot
		// don't suppress new hits.
		damagedLastFrame = _damagedFrameB;
		damagedThisFrame = _damagedFrameA;
		damagedLastFrame.Clear();
		damagedThisFrame.Clear();

		// The array is only reallocated when its length differs; the values are then copied in.
		if (areaWeapon.damages == null || areaWeapon.damages.Length != damages.Length)
		{
			areaWeapon.damages = new Damage[damages.Length];
		}

		System.Array.Copy(damages, areaWeapon.damages, damages.Length);

		areaWeapon.AttackContinuous();
	}

    void LateUpdate()
    {
		transform.up = Vector3.up;

		// For example, with vThreshold 0.15 a vertical velocity of -0.2 sets flying, and 0.1
		// clears it.
		if(rigidbody != null && animator != null)
        	animator.SetBool(HashedParameters.B_FLYING, Mathf.Abs(rigidbody.velocity.y) > vThreshold);
        
    }
}
