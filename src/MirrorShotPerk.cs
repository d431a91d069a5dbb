using UnityEngine;
using System.Collections.Generic;

public class MirrorShotPerk : WeaponModifierPerk
{
	protected bool isAttacking = false;

	/// <summary>
	/// Keyed by weapon transform because a shot projectile only carries its weaponTransform back to
	/// this lookup.
	/// </summary>
	protected Dictionary<Transform, ProjectilesWeapon> transformsToWeapons = new Dictionary<Transform, ProjectilesWeapon>();

	protected override void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level)
	{
		var projectileWeapon = weaponTriggerer.weapon as ProjectilesWeapon;

		if (projectileWeapon == null)
			return;
		
		// Applying twice to one weapon would subscribe twice and fire two mirrored shots per shot.
		if (transformsToWeapons.ContainsKey(projectileWeapon.transform) == true)
			return;

		transformsToWeapons.Add(projectileWeapon.transform, projectileWeapon);

		projectileWeapon.shotListeners += OnProjectileShot;
	}

	protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
	{
		var projectileWeapon = weaponTriggerer.weapon as ProjectilesWeapon;
		
		if (projectileWeapon == null)
			return;

		if (transformsToWeapons.ContainsKey(projectileWeapon.transform) == true)
		{
			transformsToWeapons.Remove(projectileWeapon.transform);

			projectileWeapon.shotListeners -= OnProjectileShot;
		}
	}

	protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player) => player.gameObject.AddComponent<MirrorShotPerk>();

	protected void OnProjectileShot(Projectile projectile, Damageable target, float chargedRatio, Vector3 direction)
	{
		ProjectilesWeapon projectileWeapon = null;

		// Projectiles with no shooter are never mirrored.
		if (projectile.shooter != null)
		{
			transformsToWeapons.TryGetValue(projectile.weaponTransform, out projectileWeapon);
		}

		// No source weapon? No need to instantiate a projectile, bail

		if (projectileWeapon == null)
			return;
		
		// NOTE: We have to reuse the same weapon (and to limit projectile hogging), perform a recursive check to prevent endless loops
		if (isAttacking == false)
		{
			isAttacking = true;

			// The mirrored shot fires its own shot event back into this method; the flag makes
			// that nested call shorten the copy's life instead of mirroring again.
			projectileWeapon.ShotWithDirection(chargedRatio, -direction);

			isAttacking = false;
		}
		else
		{
			// When allowing multiple bounces reduce the lifeTime of the given projectile after the original shot
			projectile.lifeTime = projectile.lifeTime * 0.5f;
		}
	}
}
