/*
 * Adds damageFactor per perk level to the factor of every entry in a weapon's damages array.
 * Applying adds only the difference from CurrentLevelForTriggerer's value, and removing subtracts
 * damageFactor times that value.
 */
using UnityEngine;

public class DirectionalDamagePerk : WeaponModifierPerk
{
    #region Variables
    protected Weapon basicWeapon;
    protected Weapon specialWeapon;

    public float damageFactor = 0.2f;
    #endregion

    #region GenericPerk
    public override string GetFormattedDescription(int level)
    {

        // The description shows damageFactor itself, not scaled by level, so 0.2 shows "0.2".
        return string.Format(localizedDescription, FormatStringForUI(damageFactor.ToString(), damageFactor > 0));
    }
    #endregion

    #region Copy
    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        DirectionalDamagePerk mPerk = perk as DirectionalDamagePerk;
        if (mPerk != null)
        {
            this.damageFactor = mPerk.damageFactor;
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
        int difference = level - CurrentLevelForTriggerer(weaponTriggerer);
        for (int i = 0; i < weapon.damages.Length; i++)
        {
            // Going from level 1 to 3 with 0.2 adds 0.4 to each entry; an empty array changes
            // nothing.
            weapon.damages[i].factor += damageFactor * difference;
        }
    }

    protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
    {
        Weapon weapon = weaponTriggerer.weapon;
        if (weapon == null)
        {
            return;
        }
        int currentLevel = CurrentLevelForTriggerer(weaponTriggerer);
        for (int i = 0; i < weapon.damages.Length; i++)
        {
            weapon.damages[i].factor -= damageFactor * currentLevel;
        }
    }

    protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player)
    {
        return player.gameObject.AddComponent<DirectionalDamagePerk>();
    }
}
