/*
 * While applied, subscribes to the weapon's damage notifications and takes money from the player
 * whose damageable was hit, playing a sound event for each deduction.
 */
using UnityEngine;

/// <summary>
/// Takes money from a player whenever the weapon damages that player.
/// </summary>
public class MoneyDamageModifier : DamageModifier
{
	public int amount = 1;
    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper moneyModifierEvent;
    public bool damageIndependent = false;

	protected override void ApplyEffect ()
	{
		moneyModifierEvent.Initialize(transform);
		if (weapon != null)
		{
			weapon.damageListeners += OnDamageDone;
		}
	}

	protected override void RestoreEffect ()
	{
		if (weapon != null)
		{
			weapon.damageListeners -= OnDamageDone;
		}
	}

	protected void OnDamageDone(Weapon weapon_, Damageable damageable, int damageAmount)
	{
        if (damageAmount == 0 && damageIndependent == false)
            return;

        // Per point of damage unless damageIndependent: amount 1 and damageAmount 5 take 5;
        // independent takes 1, even for zero damage.
        int amountDone = amount;
        if (!damageIndependent)
            amountDone *= damageAmount;
        foreach (var item in PlayerActionManager.GetPlayers())
        {
            // Players at zero money or below are skipped unless the deduction is negative and so
            // adds money.
            if (item.money <= 0 && amountDone >= 0)
                continue;

		    if (item != null && item.damageable == damageable && !damageable.isDead)
		    {
                item.money -= amountDone;
                moneyModifierEvent.Start(false);
		    }
        }
	}
}
