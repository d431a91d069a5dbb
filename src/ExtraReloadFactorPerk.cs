/*
 * Multiplies the ammo a weapon's clip loader is about to reload by extraReloadFactor times the
 * perk level. Applying only subscribes OnClipWillReload to the loader's willReloadListeners and
 * records the loader in weaponsToReloads. The multiplication happens in the callback, which reads
 * currentLevel at that moment. The dictionary also keeps each loader's leftover fraction, so
 * rounding down does not lose ammo across reloads, and removing unsubscribes and forgets the
 * loader.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExtraReloadFactorPerk : WeaponModifierPerk
{
    #region Variables
    [Tooltip("Factor to apply to the ammo regenerated")]
    [SerializeField]
    protected float extraReloadFactor = 1.5f;
    /// <summary>
    /// Value -> Reload remaining loaded
    /// </summary>
    protected Dictionary<WeaponClipLoader, float> weaponsToReloads = new Dictionary<WeaponClipLoader, float>(1);
    #endregion

    #region GenericPerk
    public override string GetFormattedDescription(int level)
    {
        // Shows the factor beyond 1: 1.5 shows "50%" at level 1 and "200%" at level 2.
        float value = FactorForLevel(level) - 1;
        return string.Format(localizedDescription, FormatStringForUI(string.Format("{0}%", value*100), value > 0));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        ExtraReloadFactorPerk reloadPerk = perk as ExtraReloadFactorPerk;
        if (reloadPerk != null)
        {
            this.extraReloadFactor = reloadPerk.extraReloadFactor;
            // Registers each of the source perk's loaders on this one, carrying over its pending
            // fraction.
            foreach (KeyValuePair<WeaponClipLoader, float> loadersPair in reloadPerk.weaponsToReloads)
            {
                ApplyToClipLoader(loadersPair.Key, this.currentLevel, loadersPair.Value);
            }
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
        ApplyToClipLoader(weapon.clipLoader, level, 0);
    }

    protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
    {
        Weapon weapon = weaponTriggerer.weapon;
        if (weapon == null)
        {
            return;
        }
        RemoveFromClipLoader(weapon.clipLoader);
    }

    /// <summary>
    /// The level argument is not read here. A loader already in the dictionary is skipped, so this
    /// method never adds the listener twice.
    /// </summary>
    protected void ApplyToClipLoader(WeaponClipLoader clipLoader, int level, float currentReloadsPending)
    {
        if (clipLoader == null)
        {
            return;
        }
        if (weaponsToReloads.ContainsKey(clipLoader))
        {
            return;
        }
        clipLoader.willReloadListeners += OnClipWillReload;
        weaponsToReloads.Add(clipLoader, currentReloadsPending);
    }

    protected  void RemoveFromClipLoader(WeaponClipLoader clipLoader)
    {
        if (clipLoader == null)
        {
            return;
        }
        if (weaponsToReloads.ContainsKey(clipLoader))
        {
            clipLoader.willReloadListeners -= OnClipWillReload;
            weaponsToReloads.Remove(clipLoader);
        }
    }

    #region Callbacks
    //We need to modify so it has more ammo when recharging the weapon (wont have more after recharging, just more capacity)
    protected void OnClipWillReload(WeaponClipLoader clipLoader, bool fullReload, ref int amountToReload)
    {
        float previousRest = 0f;
        if (weaponsToReloads.ContainsKey(clipLoader))
        {
            previousRest = weaponsToReloads[clipLoader];
        }
        // Example at factor 1.5: reloading 3 gives 4.5, so 4 is reloaded and 0.5 is kept; the next
        // 3 gives 5.0 and reloads 5. amountToReload is passed by ref, so the loader receives the
        // new amount.
        float totalToReload = amountToReload * FactorForLevel(currentLevel) + previousRest;
        amountToReload = Mathf.FloorToInt(totalToReload);
        weaponsToReloads[clipLoader] = totalToReload - amountToReload;
    }
    #endregion

    #region Private
    protected float FactorForLevel(int level)
    {
        return extraReloadFactor * level;
    }
    #endregion

    protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player)
    {
        return player.gameObject.AddComponent<ExtraReloadFactorPerk>();
    }
}
