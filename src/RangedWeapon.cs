/*
 * Turns an attack into a Shot, tells the weapon delegate, and clears the charge time; subclasses
 * supply the actual shot.
 */
using UnityEngine;

public class RangedWeapon : Weapon
{
	public float rangeDistance = 15f;

	protected override void AttackInternal(float chargedRatio = 0f)
	{
		Shot(chargedRatio);
		if (weaponDelegate != null)
		{
			weaponDelegate.OnWeaponAttacked(this);
		}
		chargeTime = 0f;
	}

	protected virtual void Shot(float chargedRatio)
	{

	}
}
