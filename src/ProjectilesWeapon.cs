/*
 * Fires projectiles from pools. Shot fans projectilesPerShot of them across spreadAngle with a
 * random scatter, ShotProjectileFromPool configures and launches each one, and a shell is ejected
 * from its own pool. Charged shots, with a ratio of at least 1, draw from the charged pool. The
 * weapon is also each projectile's delegate, so damage passes through WeaponWillDamage before
 * impact and NotifyDamage after it.
 */
using GARNOVO.Math;
using UnityEngine;

public class ProjectilesWeapon : RangedWeapon, ProjectileDelegate
{
	public float projectileSpeed = 4f;

	[Tooltip("Additional number of hits eac projectile can perform before being destroyed")]
	public int additionalHitsPerProjectile = 0;

	public Transform weaponMuzzle;

	public float backwardsCheckDistance = 0.4f;

	protected EntityPool<Projectile> projectilesPool;
	public GameObject projectilePrefab;

	protected EntityPool<Projectile> chargedProjectilePool;
	public GameObject chargedProjectilePrefab;

	public int projectilesPerShot = 1;

	//Total angle to spread projectiles of this shot
	public float spreadAngle = 5f;

	/// <summary>
	/// Sets the half-width, in degrees, of the random offset applied to the whole shot.
	/// </summary>
	[Range(0f, 45f)]
	public float scatter;

	public GameObject bulletShellPrefab;
	protected EntityPool<Projectile> bulletShellPool;

	public delegate void ProjectileShotEvent(Projectile projectile, Damageable target, float chargedRatio, Vector3 direction);
	public ProjectileShotEvent shotListeners;

	public delegate void ShellShotEvent(Projectile shell, Damageable target, Vector3 from, Vector3 direction);
	public ShellShotEvent shellShotListeners;

	protected override void Awake()
	{
		base.Awake();

		if (projectilePrefab != null)
		{
			projectilesPool = EntityPool<Projectile>.GetPoolForGameObject(projectilePrefab, 3);
		}
		if (chargedProjectilePrefab != null)
		{
			chargedProjectilePool = EntityPool<Projectile>.GetPoolForGameObject(chargedProjectilePrefab, 3);
		}
		if (bulletShellPrefab != null)
		{
			bulletShellPool = EntityPool<Projectile>.GetPoolForGameObject(bulletShellPrefab, 3);
		}
		// A value of 0 or less is raised to 1, which sends Shot down its single-projectile branch.
		if (projectilesPerShot <= 0)
		{
			projectilesPerShot = 1;
		}
	}

	public override void AimAtTarget(Vector3 position)
	{
		weaponMuzzle.TransformLookAt(position, Constants.V3_FORWARD);
	}

	/// <summary>
	/// Rebinds the shell pool after bulletShellPrefab changes at runtime; a null prefab leaves the
	/// previous pool in place.
	/// </summary>
	public void UpdateShellPool()
	{
		if (bulletShellPrefab != null)
		{
			bulletShellPool = EntityPool<Projectile>.GetPoolForGameObject(bulletShellPrefab, 3);
		}
	}

	protected override void Shot(float chargedRatio)
	{
		float deltaAngleScatter = Random.Range(-scatter, scatter);

		Vector3 direction = weaponMuzzle.right;
		Projectile firstProjectile = null;
		var fwd = Constants.V3_FORWARD;
		if (projectilesPerShot == 1)
		{
			direction = Quaternion.AngleAxis(deltaAngleScatter, fwd) * direction;
			firstProjectile = ShotWithDirection(chargedRatio, direction);
		} else
		{
			//More than one projectile
			float angleStep = spreadAngle / (projectilesPerShot - 1);
			// The base direction is pulled back by half the spread plus one step, because the loop
			// rotates by one step before each shot. Example: 3 projectiles over 5 degrees give
			// steps of 2.5, a base at scatter - 5, and projectiles at scatter - 2.5, scatter and
			// scatter + 2.5.
			deltaAngleScatter -= spreadAngle * 0.5f + angleStep;
			direction = Quaternion.AngleAxis(deltaAngleScatter, fwd) * direction;
			Vector3 projectileDirection = direction;

			// The loop stops early once clipLoader reports empty, so a fan can hold fewer than
			// projectilesPerShot projectiles.
			for (int i = 0; i < projectilesPerShot && !clipLoader.isEmpty; i++)
			{
				projectileDirection = (Quaternion.AngleAxis(angleStep, fwd) * projectileDirection);

				Vector3 extraDirection = projectileDirection;
				Projectile projectile = ShotWithDirection(chargedRatio, extraDirection);
				if (firstProjectile == null)
				{
					firstProjectile = projectile;
				}

				deltaAngleScatter += angleStep;
			}
		}

		// The shell uses the base direction. In a multi-projectile shot, this is the direction
		// one step before the first projectile.
		ShotShell(direction, currentTarget);
	}

	/// <summary>
	/// A shell starts at the weapon, not the muzzle, with a matching lastPosition, and flies at
	/// projectileSpeed. Listeners run before Shot and may reposition it.
	/// </summary>
	protected void ShotShell(Vector3 initialShootDirection, Damageable target)
	{
		if (bulletShellPool != null)
		{
			Projectile shell = bulletShellPool.Create();
			shell.transform.position = transform.position;
			shell.lastPosition = transform.position;
			shell.projectilesPool = bulletShellPool;

			if (shellShotListeners != null)
			{
				shellShotListeners(shell, target, transform.position, initialShootDirection);
			}

			if (shell != null)
			{
				shell.Shot(initialShootDirection, projectileSpeed, attacker, target);
			}
		}
	}

	//Returns the projectile created
	public Projectile ShotWithDirection(float chargedRatio, Vector3 direction)
	{
		// A charged shot without a charged prefab gets a null pool and returns null.
		EntityPool<Projectile> projectilesPool = chargedRatio >= 1f ? chargedProjectilePool : this.projectilesPool;
		return ShotProjectileFromPool(projectilesPool, direction, chargedRatio);
	}

	protected virtual Projectile ShotProjectileFromPool(EntityPool<Projectile> projectilesPool, Vector3 shootDirection, float chargedRatio)
	{
		if (projectilesPool == null)
		{
			return null;
		}

		Projectile projectile = projectilesPool.Create();
		projectile.transform.position = weaponMuzzle.position;
		projectile.attackingTeam = teamID;
		TransferDamages(null, ref projectile.damages, chargedRatio >= 1f, true);
		projectile.allowFriendlyFire = allowFriendlyFire;
		projectile.projectilesPool = projectilesPool;
		projectile.projectileDelegate = this;


		// Caps the flight by range: 15 units at speed 4 give a lifetime of 3.75 seconds; otherwise
		// the prefab's lifeTime stays.
		if (rangeDistance > 0f && projectileSpeed != 0f)
		{
			projectile.lifeTime = rangeDistance / projectileSpeed;
		}
		
		// The lines below run after Shot because re-enabling the projectile resets lastPosition
		// and the hit budget in OnEnable.
		projectile.Shot(shootDirection, projectileSpeed, attacker, currentTarget);

		//To avoid hurting itself
		projectile.lastPosition = projectile.transform.position - shootDirection * backwardsCheckDistance;
		// Extra hits can grow the projectile's target buffer through the property setter.
		projectile.currentHitsBeforeDestruction += additionalHitsPerProjectile;

		if (shotListeners != null)
		{
			shotListeners(projectile, currentTarget, chargedRatio, shootDirection);
		}
		
		return projectile;
	}

	//Projectile Delegate
	public virtual void OnProjectileDamage(Projectile projectile, int amount, Damageable damageable)
	{
		NotifyDamage(amount, damageable);
	}

	/// <summary>
	/// Hands the weapon's additionalDamages to the projectile and lets the weapon adjust its
	/// damages right before DealDamage runs.
	/// </summary>
	public void OnProjectileWillDamage(Projectile projectile, Damageable damageable)
	{
		projectile.additionalDamages = additionalDamages;
		WeaponWillDamage(damageable, ref projectile.damages);
	}

	public Transform WeaponTransform()
	{
		return transform;
	}
}
