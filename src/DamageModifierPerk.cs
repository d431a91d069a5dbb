/// <summary>
/// Adds a flat amount per perk level to a weapon's damage through Weapon.ModifyDamagesAmount.
/// Applying passes only the difference between the new level and CurrentLevelForTriggerer's value,
/// so going from level 1 to 3 with 2 per level adds 4. Removing passes minus the amount for that
/// value, here -6 at level 3.
/// </summary>
public class DamageModifierPerk : WeaponModifierPerk
{
    #region Variables
    public int damageAmount = 2;
    #endregion

    #region GenericPerk
    public override string GetFormattedDescription(int level)
    {
        int extra = damageAmount * level;
        // Shows the total at this level: 2 per level at level 3 shows 6.
        return string.Format(localizedDescription, FormatStringForUI(extra.ToString(), extra > 0));
    }
    #endregion

    #region Copy
    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        DamageModifierPerk mPerk = perk as DamageModifierPerk;
        if (mPerk != null)
        {
            this.damageAmount = mPerk.damageAmount;
        }
    }
    #endregion

    #region Internal
    protected override void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level)
    {
        Weapon weapon = weaponTriggerer.weapon;
        if (weapon == null)
        {
            return;
        }

        int currentLevel = CurrentLevelForTriggerer(weaponTriggerer);

        int difference = (level - currentLevel);
        // A lower level gives a negative difference, so the same call also takes damage away.
        weapon.ModifyDamagesAmount(damageAmount * difference);
    }

    protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
    {
        Weapon weapon = weaponTriggerer.weapon;
        if (weapon == null)
        {
            return;
        }

        int currentLevel = CurrentLevelForTriggerer(weaponTriggerer);

        int difference = (-currentLevel);
        weapon.ModifyDamagesAmount(damageAmount * difference);
    }

    /// <summary>
    /// The modifier will add this component to the player, in this way there is a center point to save and retrieve the values.
    /// </summary>
    /// <returns>The component attached to the player.</returns>
    protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player)
    {
        return player.gameObject.AddComponent<DamageModifierPerk>();
    }
    #endregion
}
