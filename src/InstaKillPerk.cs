/*
 * Gives each hit a chance, scaled by perk level, to add one extra damage equal to the target's
 * initial health. Only targets whose initial health is on the chosen side of healthThreshold
 * qualify. Applying the perk subscribes OnWillDamage to the weapon's pre-damage listeners, and
 * removing it unsubscribes. CopyFrom carries over the side, threshold, ratio and sound event. Each
 * time the extra damage is added, damageEvent plays at the target's position.
 */
using System;

using UnityEngine;

using GARNOVO.FMODExtensions;

public class InstaKillPerk : WeaponModifierPerk
{
	[Tooltip("Played when the weapon damages with the insta kill ability")]
	[SerializeField]
	protected FMODEventWrapper damageEvent;

	[Tooltip("Should apply when the health is above the threshold, or below (false)?")]
	[SerializeField]
	protected bool healthAbove = false;

	[Tooltip("Targets hit with health above this are considered 'tanks'")]
	[SerializeField]
	protected int healthThreshold = 1100;

	[Tooltip("Ratio of this happening!")]
	public float ratio = 0.03f;

	public override string GetFormattedDescription(int level)
	{
		// Shown as a whole percentage: a ratio of 0.03 at level 2 displays "6".
		return string.Format(localizedDescription, FormatStringForUIInvSign((ratio * level * 100f).ToString("F0"), true));
	}

	protected override void CopyFrom(GenericPerk perk)
	{
		base.CopyFrom(perk);

		var instaKillPerk = perk as InstaKillPerk;
		if (instaKillPerk != null)
		{
			healthAbove = instaKillPerk.healthAbove;
			healthThreshold = instaKillPerk.healthThreshold;
			ratio = instaKillPerk.ratio;
			damageEvent = instaKillPerk.damageEvent;
		}
	}

	protected override void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level)
	{
		var weapon = weaponTriggerer.weapon;

		if (weapon == null)
			return;

		weapon.willDamageListeners += OnWillDamage;
	}

	protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
	{
		var weapon = weaponTriggerer.weapon;

		if (weapon == null)
			return;

		weapon.willDamageListeners -= OnWillDamage;
	}

	protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player) => player.gameObject.AddComponent<InstaKillPerk>();

	protected void OnWillDamage(Weapon weapon, Damageable damaged, ref Damage[] damages)
	{
		if (damaged.isDead)
			return;

		// The chance grows linearly with currentLevel. At a ratio of 0.03 and level 3, the hit
		// proceeds only when Random.value is at most 0.09.
		if (UnityEngine.Random.value > ratio*currentLevel)
			return;

		// When healthAbove is false, only targets under the threshold pass. Initial health 1000
		// gives false, which matches and continues. Initial health 1100 gives true, which differs
		// and returns.
		if ((damaged.initialHealth >= healthThreshold) != healthAbove)
			return;

		Damage insta = new Damage();
		// The amount is taken from initial health, not current health.
		insta.amount = damaged.initialHealth;
		insta.type = DamageType.Normal;

		weapon.AddAdditionalDamage(insta);

		damageEvent.StartAt(damaged.transform.position, false);
	}
}
