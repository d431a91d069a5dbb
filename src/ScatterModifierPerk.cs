/*
 * Raises a projectile weapon's scatter by scatterIncrease per perk level and takes it back off on
 * removal. Scatter is clamped to [0..1] after each change. On apply, only the difference between
 * the new level and the triggerer's current level is added. The unclamped total is stored per
 * triggerer, and removal subtracts the whole current level's worth from that stored value. Weapons
 * that are not projectile weapons are left untouched.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScatterModifierPerk : WeaponModifierPerk
{
	[Tooltip("Scatter increase value. Scatter is a value in range [0..1]")]
	public float scatterIncrease = 0.15f;

	protected Dictionary<WeaponAttackTriggerer, float> triggerersToExpectedScatter = new Dictionary<WeaponAttackTriggerer, float>();

	public override string GetFormattedDescription(int level)
	{
		return string.Format(localizedDescription, FormatStringForUIInvSign(scatterIncrease.ToString(), scatterIncrease < 0));
	}

	protected override void CopyFrom(GenericPerk perk)
	{
		base.CopyFrom(perk);

		var scatterPerk = perk as ScatterModifierPerk;
		if (scatterPerk != null)
			scatterIncrease = scatterPerk.scatterIncrease;
	}

	protected override void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level)
	{
		var weapon = weaponTriggerer.weapon;

		if (weapon == null)
			return;
		
		var projectileWeapon = weapon as ProjectilesWeapon;
		if (projectileWeapon != null)
		{
			int weaponLevel = CurrentLevelForTriggerer(weaponTriggerer);
			// If CurrentLevelForTriggerer returns 1 and level is 3 with an increase of 0.15, this
			// adds (3 - 1) × 0.15 = 0.3. If both levels are equal, it adds nothing.
			float addedScatter = (level - weaponLevel) * scatterIncrease;

			projectileWeapon.scatter += addedScatter;
			// Stored before clamping, so removal subtracts from the unclamped value and undoes the
			// full amount even if scatter hit 0 or 1. An existing entry for this triggerer is
			// replaced.
			triggerersToExpectedScatter[weaponTriggerer] = projectileWeapon.scatter;
			
			projectileWeapon.scatter = Mathf.Clamp01(projectileWeapon.scatter);
		}
	}

	protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
	{
		var weapon = weaponTriggerer.weapon;

		if (weapon == null)
			return;
		
		var projectileWeapon = weapon as ProjectilesWeapon;
		if (projectileWeapon != null)
		{
			int weaponLevel = CurrentLevelForTriggerer(weaponTriggerer);
			// At level 2 with an increase of 0.15, this is 0.3, taken off the stored unclamped
			// scatter rather than the clamped live value.
			float removedValue = weaponLevel * scatterIncrease;
			float expectedScatter = projectileWeapon.scatter;

			// When this triggerer has no stored value, scatter stays as it is apart from the clamp
			// below.
			if (triggerersToExpectedScatter.TryGetValue(weaponTriggerer, out expectedScatter))
			{
				projectileWeapon.scatter = expectedScatter - removedValue;
				triggerersToExpectedScatter.Remove(weaponTriggerer);
			}

			projectileWeapon.scatter = Mathf.Clamp01(projectileWeapon.scatter);
		}
	}
	
	protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player) => player.gameObject.AddComponent<ScatterModifierPerk>();
}
