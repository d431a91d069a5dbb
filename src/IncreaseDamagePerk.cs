/*
 * Adds extra damage to weapon hits. Applying the perk subscribes OnWillDamage to the weapon's
 * pre-damage listeners and sets forceCopyDamages, and removing it unsubscribes the listener. Each
 * damage entry then gains its own amount times damageFactor, except against dead targets. The
 * public wrappers let outside code call the protected apply and remove steps.
 */
using UnityEngine;

public class IncreaseDamagePerk : WeaponModifierPerk
{
	[Tooltip("Factor applied to the damage done")]
	public float damageFactor = 2.25f;

	public override string GetFormattedDescription(int level)
	{
		// The description shows damageFactor with two decimals, and the same text is used at every
		// level.
		return string.Format(localizedDescription, FormatStringForUI(damageFactor.ToString("F2"), true));
	}

	protected override void CopyFrom(GenericPerk perk)
	{
		base.CopyFrom(perk);

		var damagePerk = perk as IncreaseDamagePerk;
		if (damagePerk != null)
			damageFactor = damagePerk.damageFactor;
	}

	public void ApplyToWeaponTriggererPublic(WeaponAttackTriggerer weaponTriggerer, int level) => ApplyToWeaponTriggerer(weaponTriggerer, level);

	protected override void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level)
	{
		var weapon = weaponTriggerer.weapon;

		if (weapon == null)
			return;

		weapon.willDamageListeners += OnWillDamage;
		weapon.forceCopyDamages = true;
	}

	public void RemoveFromWeaponTriggererPublic(WeaponAttackTriggerer weaponTriggerer) => RemoveFromWeaponTriggerer(weaponTriggerer);

	protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
	{
		var weapon = weaponTriggerer.weapon;

		if (weapon == null)
			return;

		weapon.willDamageListeners -= OnWillDamage;
	}

	protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player) => player.gameObject.AddComponent<IncreaseDamagePerk>();

	protected void OnWillDamage(Weapon weapon, Damageable damaged, ref Damage[] damages)
	{
		if (damaged.isDead)
			return;

		for (int i = 0; i < damages.Length; i++)
		{
			Damage damage = damages[i];
			// The scaled amount is added on top of the base damage, so the factor gives extra
			// damage rather than acting as a plain multiplier. For example, 10 damage with a
			// factor of 2.25 gains Mathf.RoundToInt(22.5) = 22, for a total of 32.
			damage.amount += Mathf.RoundToInt(damage.amount * damageFactor);
		}
	}
}
