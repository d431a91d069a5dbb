/*
 * Shop entry for a weapon that can be bought only once. Purchase adds it to the inventory, and
 * equipping goes through the inventory. GetWeaponTriggererInstance spawns the attack prefab, or
 * returns null when none is set.
 */
using GARNOVO;
using UnityEngine;

public class WeaponItemOnSale : ItemOnSale
{    
    public GameObject weaponTriggererPrefab = null;

    public enum WeaponRole
    {
        Secondary,
        Support,
        Basic,
        Auxiliar,
        CloseCombat,
        None
    }

    public WeaponRole role;

    public WeaponItemOnSale[] upgradeBranches = new WeaponItemOnSale[0];

    public override bool oneTimePurchase
    {
        get
        {
            return true;
        }
    }

    public WeaponAttackTriggerer GetWeaponTriggererInstance()
    {
        if (weaponTriggererPrefab == null)
        {
            return null;
        }

        return GameObjectUtils.Instantiate<WeaponAttackTriggerer>(weaponTriggererPrefab, true, null);
    }

    public bool IsUpgradeAvailable(CharacterInventory inventory, WeaponItemOnSale weaponItem)
    {
        if (weaponItem == null || weaponItem.hiddenAtStart || inventory == null)
        {
            return false;
        }

        // An upgrade is refused if the inventory owns any branch other than weaponItem. With
        // branches A and B, owning A makes B unavailable while A itself still passes. Items hidden
        // at start are never available.
        for (int i=0; i< upgradeBranches.Length; i++)
        {
            var branch = upgradeBranches[i];
            if (branch != weaponItem && inventory.OwnsItem(branch))
            {
                return false;
            }
        }

        return true;
    }

    protected override bool InternalPurchase(CharacterInventory inventory)
    {        
        inventory.AddWeaponItem(this, true);

        return true;
    }

    protected override bool InternalEquipItem(CharacterInventory inventory)
    {
        inventory.EquipItem(this);

        return true;
    }    
}
