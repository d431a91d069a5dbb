/*
 * Shop entry that refills ammunition. Its description shows how many uses a purchase would give.
 * Buying reloads the buyer's current secondary weapon and, when reloadAll is set, the support
 * weapon, each by a fixed number of loads.
 */
using UnityEngine;

public class AmmoItemOnSale : ItemOnSale {
    protected Weapon weaponToReload = null;
    public int reloads = 1;
    public bool reloadAll = true;

    public override string GetDescriptionForPlayer(PlayerActionManager player) {
        // The shown amount is reloads times the secondary weapon's usesPerBatch, so reloads 2 with
        // usesPerBatch 6 gives "12". With no player the raw reloads count is shown, and for a
        // player with no secondary weapon the description is empty.
        int r = reloads;

        if(player != null) {
            // Check the weapon we currently hold
            WeaponAttackTriggerer triggerer = GetWeaponFromPlayerInventory(CharacterInventory.InventoryForPlayerID(player.playerID), WeaponItemOnSale.WeaponRole.Secondary);

            if(triggerer == null) return string.Empty;

            Weapon weapon = triggerer.weapon;
            if(weapon != null) {
                WeaponClipLoader cl = weapon.clipLoader;

                if(cl != null) r *= cl.usesPerBatch;
            }
        }

        return description.Replace("{0}", r.ToString());
    }

    protected override bool InternalPurchase(CharacterInventory inventory) {
        bool noNulls = true;

        WeaponAttackTriggerer triggerer = GetWeaponFromPlayerInventory(inventory, WeaponItemOnSale.WeaponRole.Secondary);
        if(triggerer != null) {
            Weapon weapon = triggerer.weapon;
            if(weapon != null) {
                weapon.ReloadWeaponLoads(reloads);
            }
            else {
                noNulls = false;
            }
        }
        else {
            noNulls = false;
        }

        // The result is true whenever the support weapon gets reloaded. Otherwise it is true only
        // if the secondary weapon was found and reloaded, so a missing secondary together with a
        // missing support yields false.
        if(reloadAll) {
            triggerer = GetWeaponFromPlayerInventory(inventory, WeaponItemOnSale.WeaponRole.Support);
            if(triggerer != null) {
                Weapon weapon = triggerer.weapon;
                if(weapon != null) {
                    weapon.ReloadWeaponLoads(reloads);
                    return true;
                }
                else {
                    if(!noNulls) return false;
                }
            }
            else {
                if(!noNulls) return false; 
            }
        }

        return noNulls;
    }

    protected WeaponAttackTriggerer GetWeaponFromPlayerInventory(CharacterInventory inventory, WeaponItemOnSale.WeaponRole role) {
        if(inventory == null) return null;

        if(reloadAll) return inventory.GetCurrentWeaponForRoleAndScope(role, PlayerActionManager.PlayerScope.Character);

        return inventory.GetCurrentWeaponForRoleAndScope(role, PlayerActionManager.PlayerScope.Character);
    }
}
