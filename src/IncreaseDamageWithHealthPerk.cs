using UnityEngine;

/// <summary>
/// Increase damage.
/// </summary>
public class IncreaseDamageWithHealthPerk : WeaponModifierPerk
{
    /// <summary>
    /// The amount of increment of the damage.
    /// </summary>
	[SerializeField]
    protected int damageAmount = 2;

    /// <summary>
    /// Define whether the increment will be applied depending on health remaining.
    /// The health encodes a relative value, between [0..1] that will be used to differentiate how much to apply. When the health is low, less impact
    /// will have the perk. 
    /// </summary>
	[Tooltip("Health relative in range [0..1], where the Y value multiplies the damageAmount added to the weapon")]
	[SerializeField]
	protected AnimationCurve healthCurve;
	/// <summary>
	/// The player ID.
	/// </summary>
    protected int playerID;
    /// <summary>
    /// Player's damageable.
    /// </summary>
	protected Damageable mPlayerDamageable;
    /// <summary>
    /// Current applied damage increment.
    /// </summary>
	protected int mCurrentDamageIncrement;

	public Damageable playerDamageable
	{
		get 
		{ 
			return mPlayerDamageable;
		}

		protected set
		{
			// Assigning the same damageable does nothing, which avoids subscribing the damage
			// listener twice.
			if (mPlayerDamageable == value) return;
			// Unsubscribes from the old damageable before switching, so it no longer drives this
			// perk.
			if (mPlayerDamageable != null) mPlayerDamageable.listenersDamage -= OnPlayerDamaged;
			mPlayerDamageable = value;
			// Recomputed as soon as the target changes, so the increment matches the new
			// character's health.
			UpdateDamageIncrement();
			if (mPlayerDamageable != null) mPlayerDamageable.listenersDamage += OnPlayerDamaged;
		}
	}
	public int currentDamageIncrement
	{
		get
		{
			return mCurrentDamageIncrement;
		}
		set
		{
			if (mCurrentDamageIncrement == value) return;
			// Only the change is pushed to the weapons; for example, going from 2 to 1 removes 1
			// damage from each attached weapon.
			int diff = (value - mCurrentDamageIncrement);
			mCurrentDamageIncrement = value;
			ApplyDamageIncrement(diff);
		}
	}

    public override string GetFormattedDescription(int level)
    {
        // The description scales linearly with level and ignores the health curve, so it shows the
        // best case.
        int amount = damageAmount * level;
		return string.Format(localizedDescription, FormatStringForUI(amount.ToString(), (amount > 0)));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        IncreaseDamageWithHealthPerk otherPerk = perk as IncreaseDamageWithHealthPerk;
        if (otherPerk != null)
        {
            damageAmount = otherPerk.damageAmount;
            healthCurve = otherPerk.healthCurve;
			// Setting the property pushes the difference to any weapons already attached to this
			// instance.
			currentDamageIncrement = otherPerk.currentDamageIncrement;
			playerID = otherPerk.playerID;
			playerDamageable = otherPerk.playerDamageable;
            // Falls back to finding the player by ID when the source perk had no damageable.
            if (playerDamageable == null)
            {
				PlayerActionManager player = PlayerActionManager.GetPlayerForID(playerID);
                if (player != null)
                {
                    playerDamageable = player.damageable;
                }
            }
        }
    }

    protected override void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level)
    {
        Weapon weapon = weaponTriggerer.weapon;
        if (weapon == null)
        {
            return;
        }
		// The weapon receives the current increment, which later health changes adjust through
		// ApplyDamageIncrement.
		ApplyDamage(weapon, currentDamageIncrement);
	}

	protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
    {
		Weapon weapon = weaponTriggerer.weapon;
		if (weapon == null)
		{
			return;
		}
		// Removes exactly the increment currently held, so attach and detach cancel out.
		ApplyDamage(weapon, -currentDamageIncrement);
	}

	protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player)
	{
		playerDamageable = player.damageable;
		playerID = player.playerID;
		// The damageable and player ID are set on this instance, not on the new component
		// returned.
		return player.gameObject.AddComponent<IncreaseDamageWithHealthPerk>();
    }

    /// <summary>
    /// Updates the damage increment.
    /// </summary>
	protected void UpdateDamageIncrement()
	{
		float curvePercentage = 0;
		if (playerDamageable != null && healthCurve != null)
		{
			int initialHealth = playerDamageable.initialHealth;
			// A zero initial health would divide by zero, so the increment stays at 0 then.
			if (initialHealth != 0)
			{
				// The curve takes health as a fraction of initial health; with half health, a
				// curve value of 0.5 and damageAmount 2, the increment is RoundToInt(1.0) = 1.
				curvePercentage = healthCurve.Evaluate((float)playerDamageable.health / (float)initialHealth);
			}
		}
		currentDamageIncrement = Mathf.RoundToInt(curvePercentage * damageAmount);
	}

	protected void ApplyDamage(Weapon weapon, int damage)
	{
		if (weapon == null)
			return;

		weapon.ModifyDamagesAmount(damage);
	}

	/// <summary>
	/// Applies the damage increment.
	/// </summary>
	/// <param name="damageIncrement">Coefficient for reflect the weapon modified damage</param>
	protected void ApplyDamageIncrement(int damageIncrement)
	{
		// Goes through every attached triggerer, skipping destroyed ones and those without a
		// weapon.
		for (int i = 0; i < weaponTriggerersAttached.Count; i++)
		{
            WeaponAttackTriggerer triggerer = weaponTriggerersAttached[i];
			if (triggerer == null)
			{
				continue;
			}

			Weapon weapon = triggerer.weapon;
			if (weapon == null)
			{
				continue;
			}
            weapon.ModifyDamagesAmount(damageIncrement);
        }
	}

    /// <summary>
    /// Callback that happens when the player character is damaged, so the damage increments are updated.
    /// </summary>
    /// <param name="damaged">Damaged.</param>
    /// <param name="amount">Amount.</param>
    /// <param name="impactPoint">Impact point.</param>
    /// <param name="damageDirection">Damage direction.</param>
	protected void OnPlayerDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
	{
		// Ignores damage events from other characters' damageables.
		if (damaged != playerDamageable || damaged == null)
			return;

		UpdateDamageIncrement();
	}
}
