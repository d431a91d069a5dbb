/*
 * Lets projectiles pass through a target when the hit dealt less than the projectile's full
 * damage. Applying the perk subscribes OnProjectileShot to the weapon's shot listeners. Each new
 * projectile is added to projectilesAttached and hooked for hit and dispose events. A qualifying
 * hit grants one more hit before destruction and lowers the projectile's damages. Disposal unhooks
 * a single projectile, while removal unhooks all tracked projectiles.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShotThroughPerk : WeaponModifierPerk
{
	protected HashSet<Projectile> projectilesAttached = new HashSet<Projectile>();

	protected override void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level)
	{
		var projectileWeapon = weaponTriggerer.weapon as ProjectilesWeapon;

		if (projectileWeapon == null)
			return;
		
		projectileWeapon.shotListeners += OnProjectileShot;
	}

	protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
	{
		// This loop covers every tracked projectile, whichever weapon fired it, and the set is
		// emptied afterwards.
		foreach (Projectile projectile in projectilesAttached)
		{
			if (projectile == null)
				continue;

			projectile.hitListeners -= OnProjectileHit;
			projectile.disposeListeners -= OnProjectileDisposed;
		}

		projectilesAttached.Clear();

		var projectileWeapon = weaponTriggerer.weapon as ProjectilesWeapon;
		
		if (projectileWeapon == null)
			return;

		projectileWeapon.shotListeners -= OnProjectileShot;
	}

	protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player) => player.gameObject.AddComponent<ShotThroughPerk>();

	protected void OnProjectileShot(Projectile projectile, Damageable target, float chargedRatio, Vector3 direction)
	{
		// The set check keeps a projectile from being hooked twice if it is reported again.
		if (projectile != null && !projectilesAttached.Contains(projectile))
		{
			projectilesAttached.Add(projectile);

			projectile.hitListeners += OnProjectileHit;
			projectile.disposeListeners += OnProjectileDisposed;
		}
	}

	void OnProjectileHit(Projectile projectile, int amount, Damageable damageable)
	{
		if(projectile == null || projectile.damages == null)
			return;

		int summedDamage = 0;

		for (int i = 0; i < projectile.damages.Length; i++)
		{
			Damage damage = projectile.damages[i];
			if (damage == null)
				continue;
			
			// To account for rage damages, recompute it against the damaged
			summedDamage += damage.DamageAmountForDamageable(damageable);

			// Summing stops once the total passes amount, because only exceeding it matters below.
			if (summedDamage > amount)
				break;
		}

		// Example with damages of 40 and 30 and a hit of 50: the sum reaches 70 and stops, and 70
		// - 50 = 20 passes this check. The projectile gains a hit, and each of the 2 damages drops
		// by RoundToInt(50 / 2) = 25.
		if (summedDamage - amount < 1)
			return;

		projectile.currentHitsBeforeDestruction += 1;

		projectile.ModifyDamagesAmount(-Mathf.RoundToInt((float)amount/projectile.damages.Length));
	}

	protected void OnProjectileDisposed(Projectile projectile)
	{
		if (projectilesAttached.Contains(projectile))
		{
			projectilesAttached.Remove(projectile);

			projectile.hitListeners -= OnProjectileHit;
			projectile.disposeListeners -= OnProjectileDisposed;
		}
	}
}
