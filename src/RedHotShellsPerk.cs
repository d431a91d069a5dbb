/*
 * Replaces a projectile weapon's shell prefab with redHotShellPrefab while the perk is applied,
 * and restores the original on removal. The original prefab is kept per weapon in
 * weaponsToShellPrefabs. UpdateShellPool runs after each swap so the weapon rebuilds its shells
 * from the prefab now assigned. Weapons that are not projectile weapons are ignored in both
 * directions.
 */
using UnityEngine;
using System.Collections.Generic;

public class RedHotShellsPerk : WeaponModifierPerk
{
	[Tooltip("Prefab of the shell")]
	[SerializeField]
	protected GameObject redHotShellPrefab;
	
	protected Dictionary<ProjectilesWeapon, GameObject> weaponsToShellPrefabs = new Dictionary<ProjectilesWeapon, GameObject>();

	protected override void CopyFrom(GenericPerk perk)
	{
		base.CopyFrom(perk);

		var redHotShellsPerk = perk as RedHotShellsPerk;
		if (redHotShellsPerk != null)
			redHotShellPrefab = redHotShellsPerk.redHotShellPrefab;
	}

	protected override void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level)
	{
		var projectileWeapon = weaponTriggerer.weapon as ProjectilesWeapon;

		if (projectileWeapon == null)
			return;
		
		// Only the first apply records the prefab. This stops a repeated apply from storing the
		// red-hot prefab as the "original".
		if (weaponsToShellPrefabs.ContainsKey(projectileWeapon) == false)
			weaponsToShellPrefabs.Add(projectileWeapon, projectileWeapon.bulletShellPrefab);

		projectileWeapon.bulletShellPrefab = redHotShellPrefab;
		projectileWeapon.UpdateShellPool();
	}

	protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
	{
		var projectileWeapon = weaponTriggerer.weapon as ProjectilesWeapon;
		
		if (projectileWeapon == null)
			return;
		
		GameObject normalShellPrefab;

		// A weapon with no recorded original is left unchanged.
		if (weaponsToShellPrefabs.TryGetValue(projectileWeapon, out normalShellPrefab))
		{
			projectileWeapon.bulletShellPrefab = normalShellPrefab;
			projectileWeapon.UpdateShellPool();

			// The entry is dropped after restoring, so a later apply records whatever prefab the
			// weapon holds at that time.
			weaponsToShellPrefabs.Remove(projectileWeapon);
		}
	}

	protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player) => player.gameObject.AddComponent<RedHotShellsPerk>();
}
