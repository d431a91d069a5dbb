/*
 * Raises a weapon's critical-hit rate and damage factor by a fixed amount per perk level. When the
 * weapon has no WeaponAddCriticDamage component, one is added. Applying adds only the difference
 * between the new level and CurrentLevelForTriggerer's value, and removing subtracts the amount
 * for that value. The rate is floored at zero after each change.
 */
using UnityEngine;

public class CriticModifierPerk : WeaponModifierPerk
{
    #region Variables
    public float criticRateExtraFactor = 0.2f;
    public float criticAmountExtraFactor = 5;
    #endregion

    #region GenericPerk
    public override string GetFormattedDescription(int level)
    {
        float extra = criticRateExtraFactor * level;
        // Shows the per-level rate times the level as a percentage: 0.2 at level 2 gives "40%".
        return string.Format(localizedDescription, FormatStringForUI(string.Format("{0}%", extra*100), extra > 0));
    }
    #endregion

    #region Copy
    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        CriticModifierPerk mPerk = perk as CriticModifierPerk;
        if (mPerk != null)
        {
            this.criticRateExtraFactor = mPerk.criticRateExtraFactor;
            this.criticAmountExtraFactor = mPerk.criticAmountExtraFactor;
        }
    }
    #endregion

    protected override void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level)
    {
        Weapon weapon = weaponTriggerer.weapon;
        if (weapon == null)
        {
            return;
        }

        WeaponAddCriticDamage criticDamage = weapon.GetComponent<WeaponAddCriticDamage>();
        if (criticDamage == null)
        { 
            // With no component and level 0 there is nothing to add, so the weapon is left
            // untouched.
            if (level > 0)
            {
                criticDamage = weapon.gameObject.AddComponent<WeaponAddCriticDamage>();
                criticDamage.UpdateWeapon(weapon);
            }
            else
            {
                return;
            }
        }

        int currentLevel = CurrentLevelForTriggerer(weaponTriggerer);
        // Only the change is added: with 0.2 per level, going from level 1 to 3 adds 0.4, and a
        // drop in level subtracts.
        criticDamage.rate += (criticRateExtraFactor * (level - currentLevel));
        // Clamp with the value itself as the upper bound only lifts a negative rate to 0.
        criticDamage.rate = Mathf.Clamp(criticDamage.rate, 0, criticDamage.rate);
        criticDamage.factor += (criticAmountExtraFactor * (level - currentLevel));
    }

    protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
    {
        Weapon weapon = weaponTriggerer.weapon;
        if (weapon == null)
        {
            return;
        }

        WeaponAddCriticDamage criticDamage = weapon.GetComponent<WeaponAddCriticDamage>();
        if (criticDamage == null)
        {
            return;
        }

        int currentLevel = CurrentLevelForTriggerer(weaponTriggerer);
        criticDamage.rate -= (criticRateExtraFactor * currentLevel);
        criticDamage.rate = Mathf.Clamp(criticDamage.rate, 0, criticDamage.rate);
        criticDamage.factor -= (criticAmountExtraFactor * currentLevel);
    }

    protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player)
    {
        return player.gameObject.AddComponent<CriticModifierPerk>();
    }
}
