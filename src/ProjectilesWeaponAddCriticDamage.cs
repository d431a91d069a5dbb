/*
 * Rolls a critical chance for every projectile its ProjectilesWeapon fires. On success, it adds
 * critical damage to that projectile and reports the projectile and factor to criticShotListeners.
 * UpdateWeapon moves the shotListeners subscription from the old weapon to the new one.
 */
using UnityEngine;

public class ProjectilesWeaponAddCriticDamage : WeaponAddCriticDamage
{
	protected ProjectilesWeapon projectilesWeapon;

	public delegate void CriticProjectileEvent(Projectile projectile, float factor);
	public CriticProjectileEvent criticShotListeners;

	protected override void Reset()
	{
		base.Reset();
		projectilesWeapon = weapon as ProjectilesWeapon;
	}

	public override void UpdateWeapon(Weapon value)
	{
		if (weapon == value)
		{
			return;
		}

		if (projectilesWeapon != null)
		{
			projectilesWeapon.shotListeners -= OnProjectileShot;
		}
		weapon = value;
		projectilesWeapon = value as ProjectilesWeapon;
		if (projectilesWeapon != null)
		{
			projectilesWeapon.shotListeners += OnProjectileShot;
		}
	}

	private void OnProjectileShot(Projectile projectile, Damageable target, float chargedRatio, Vector3 direction)
	{
		// Random.value lies in [0, 1], so a rate of 0.25 lets about a quarter of shots become
		// critical.
		if (Random.value >= rate)
		{
			return;
		}

		AddCriticDamage(ref projectile.damages);

		if (criticShotListeners != null)
		{
			criticShotListeners(projectile, factor);
		}
	}
}
