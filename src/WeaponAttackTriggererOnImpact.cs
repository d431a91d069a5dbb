/*
 * Gives the listed weapons a chance to trigger this triggerer's weapon whenever they deal damage,
 * aimed at whatever they hit. Weapons can be added at runtime, and all listed weapons are
 * unsubscribed on destroy.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

public class WeaponAttackTriggererOnImpact : WeaponAttackTriggerer 
{
	[Tooltip("Weapons to subscribe to")]
	[SerializeField] protected List<Weapon> weapons = new List<Weapon>(2);

	[Tooltip("Chances of attacking once a weapon damages another")] 
	[Range(0f, 1f)]
	[SerializeField] protected float attackRatio = 0.1f;

	protected override void Start()
	{
		base.Start();

		foreach (Weapon weapon in weapons)
		{
			if (weapon != null)
				weapon.damageListeners += OnWeaponDamaged;
		}
	}

	protected override void OnDestroy()
	{
		foreach (Weapon weapon in weapons)
		{
			if (weapon == null)
				continue;

			weapon.damageListeners -= OnWeaponDamaged;
		}

		base.OnDestroy();
	}

	/// <summary>
	/// Duplicates are ignored.
	/// </summary>
	public void AddWeapon(Weapon weapon)
	{
		if (weapon == null || weapons.Contains(weapon))
			return;

		weapons.Add(weapon);
		weapon.damageListeners += OnWeaponDamaged;
	}

	void OnWeaponDamaged(Weapon weapon, Damageable damageable, int amount)
	{	
		// Random.value lies in 0..1, so the attack goes ahead only on rolls below attackRatio:
		// about 10% of hits at 0.1, and none at 0.
		if (UnityEngine.Random.value >= attackRatio)
			return;

		base.Attack(0f, damageable);
	}
}
