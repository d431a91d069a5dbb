/*
 * Pays the player a fixed money amount for each kill made with the weapons they hold. Applying the
 * perk subscribes to the player's weapon-switch event and hooks the weapons already in the four
 * slots, and each newly switched-in weapon gets one damage listener. Each damage report pays out
 * only if the target is dead and its last attacker is this player. Destroying the perk removes the
 * switch listener and the damage listener from every subscribed weapon that still exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoneyPerKillPerk : GenericPerk
{
    [Tooltip("Each time the player kills something, this amount is granted (or substracted if it is below 0")]
    public int amountPerKill;
    protected PlayerActionManager player;

    /// <summary>
    /// Weapons that already carry OnEntityDamaged. Switching back and forth between weapons
    /// therefore cannot stack listeners, which would pay several times for one kill.
    /// </summary>
    protected HashSet<Weapon> weaponsSubscribed = new HashSet<Weapon>();

    protected void OnDestroy()
    {
        if(player != null)
        {
            player.weaponSwitchedListeners -= OnWeaponSwitched;
        }
        if(weaponsSubscribed.Count > 0)
        {
            Weapon[] weapons = new Weapon[weaponsSubscribed.Count];
            weaponsSubscribed.CopyTo(weapons);
            for(int i = 0; i < weapons.Length; i++)
            {
                Weapon weapon = weapons[i];
                // A weapon destroyed after it was added compares equal to null under Unity's
                // object comparison, so it is skipped.
                if(weapon == null)
                {
                    continue;
                }
                weapon.damageListeners -= OnEntityDamaged;
            }
        }
    }

    public override string GetFormattedDescription(int level)
    {
        // The level is ignored because the amount is the same at every level. The flag passed
        // along is true only for a positive amount.
        return string.Format(localizedDescription, FormatStringForUI(amountPerKill.ToString(), amountPerKill > 0));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        MoneyPerKillPerk moneyPerPKillPerk = perk as MoneyPerKillPerk;
        if(moneyPerPKillPerk != null)
        {
            this.amountPerKill = moneyPerPKillPerk.amountPerKill;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player_, int level)
    {
        // Drops the switch listener of any previously applied player, so applying twice never
        // leaves two registrations.
        if(this.player != null)
        {
            this.player.weaponSwitchedListeners -= OnWeaponSwitched;
        }
        this.player = player_;

        if(player == null)
        {
            return;
        }

        player.weaponSwitchedListeners += OnWeaponSwitched;
        // Calls the switch handler by hand for each slot so weapons held before the perk was
        // applied are hooked too. The handler ignores both role arguments.
        OnWeaponSwitched(player, WeaponItemOnSale.WeaponRole.CloseCombat, player.closeCombatTriggerer, WeaponItemOnSale.WeaponRole.CloseCombat);
        OnWeaponSwitched(player, WeaponItemOnSale.WeaponRole.Basic, player.basicWeaponTriggerer, WeaponItemOnSale.WeaponRole.Basic);
        OnWeaponSwitched(player, WeaponItemOnSale.WeaponRole.Support, player.supportWeaponTriggerer, WeaponItemOnSale.WeaponRole.Support);
        OnWeaponSwitched(player, WeaponItemOnSale.WeaponRole.Secondary, player.specialWeaponTriggerer, WeaponItemOnSale.WeaponRole.Secondary);
    }
    
    protected void OnWeaponSwitched(PlayerActionManager player, WeaponItemOnSale.WeaponRole role, 
            WeaponAttackTriggerer newWeaponTriggerer, WeaponItemOnSale.WeaponRole previousRole)
    {
        if(newWeaponTriggerer == null || newWeaponTriggerer.weapon == null)
        {
            return;
        }

        Weapon weapon = newWeaponTriggerer.weapon;
        // Set membership makes hooking the same weapon again do nothing.
        if(weaponsSubscribed.Contains(weapon))
        {
            return;
        }

        weaponsSubscribed.Add(weapon);
        weapon.damageListeners += OnEntityDamaged;
    }

    protected void OnEntityDamaged(Weapon weapon, Damageable damageable, int amount)
    {
        // Every hit is reported here, so hits that leave the target alive are filtered out.
        if(!damageable.isDead || player == null)
        {
            return;
        }

        // Only kills whose lastAttacker is this player's transform pay out, compared by the
        // transform rather than by which weapon dealt the damage.
        if(damageable.lastAttacker == player.transform)
        {
            player.money += amountPerKill;
        }
    }
}
