/*
 * Base for perks that change the player's weapons slot by slot. The configured perk does not
 * change weapons itself. On first application it makes a copy on the player through AttachToPlayer
 * and CopyFrom. That copy's Configure collects the selected triggerers, applies the modifier to
 * each and listens for weapons acquired later. On a later application to the same player, the copy
 * first removes the modifier from every triggerer it holds, then Configure rebuilds its lists at
 * the new level.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class WeaponModifierPerk : GenericPerk
{
    protected PlayerActionManager player;
    /// <summary>
    /// The copy this perk attached to its player.
    /// </summary>
    protected WeaponModifierPerk attachedPerk;

    /// <summary>
    /// Parallel lists: index i of weaponTriggerersLevels holds the level applied to the triggerer
    /// at index i of weaponTriggerersAttached. Entries must always be added and removed in both
    /// lists together.
    /// </summary>
    protected List<WeaponAttackTriggerer> weaponTriggerersAttached = new List<WeaponAttackTriggerer>();
    protected List<int> weaponTriggerersLevels = new List<int>();

    public bool applyToCloseCombatWeapon = true;
    public bool applyToBasicWeapon = true;
    public bool applyToSecondaryWeapon = true;
    public bool applyToSupportWeapon = true;
    public bool applyToAuxiliarWeapon = false;

    protected abstract void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level);
    protected abstract void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer);
    protected abstract WeaponModifierPerk AttachToPlayer(PlayerActionManager player);
    
    protected virtual void OnDestroy()
    {
        if(player != null)
        {
            player.weaponAcquiredListeners -= OnWeaponAcquired;
        }

        for(int i = 0; i < weaponTriggerersAttached.Count; i++)
        {
            WeaponAttackTriggerer triggerer = weaponTriggerersAttached[i];
            if(triggerer != null)
            {
                // Undone while still listed, as the undo reads the triggerer's level from the lists.
                RemoveFromWeaponTriggerer(triggerer);
                // Remove finds index i, because AddTriggerer never lists a triggerer twice. After
                // i--, the old index is i + 1, and the loop's i++ returns to it, where the next
                // entry now sits.
                weaponTriggerersAttached.Remove(triggerer);
                i--;
                
                weaponTriggerersLevels.RemoveAt(i + 1);
            }
        }
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        WeaponModifierPerk weaponModifierPerk = perk as WeaponModifierPerk;
        if(weaponModifierPerk != null)
        {
            this.player = weaponModifierPerk.player;
            this.applyToCloseCombatWeapon = weaponModifierPerk.applyToCloseCombatWeapon;
            this.applyToBasicWeapon = weaponModifierPerk.applyToBasicWeapon;
            this.applyToSecondaryWeapon = weaponModifierPerk.applyToSecondaryWeapon;
            this.applyToSupportWeapon = weaponModifierPerk.applyToSupportWeapon;
            this.applyToAuxiliarWeapon = weaponModifierPerk.applyToAuxiliarWeapon;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player_, int level)  
    {
        // A level-up reuses the copy attached before: its previous level is taken off its weapons,
        // then Configure applies the new one.
        if (attachedPerk != null && attachedPerk.player == player_)
        {
            for (int i = 0; i < attachedPerk.weaponTriggerersAttached.Count; i++)
            {
                if (attachedPerk.weaponTriggerersAttached[i] != null)
                {
                    // Removal calls the copy's own overrides, since attachedPerk is a separate
                    // component from this one.
                    attachedPerk.RemoveFromWeaponTriggerer(attachedPerk.weaponTriggerersAttached[i]);
                }
            }
        }
        else
        {
            attachedPerk = AttachToPlayer(player_);
            // The new component starts with default field values, so its settings and player data
            // are copied from this configured perk.
            attachedPerk.CopyFrom(this);
        }
        attachedPerk.Configure(player_, level);
        // Set on the copy, because OnWeaponAcquired uses it as the level for weapons gained later.
        attachedPerk.currentLevel = level;
    }

    protected virtual void Configure(PlayerActionManager player_, int level)
    {
        // Unsubscribes from the previous player first, so reconfiguring does not register the
        // acquisition handler twice.
        if(player != null)
        {
            player.weaponAcquiredListeners -= OnWeaponAcquired;
        }
        this.player = player_;
        player.weaponAcquiredListeners += OnWeaponAcquired;
        // The lists are rebuilt from the player's current slots. The modifier must already be off
        // the old entries, as InternalApplyToPlayer ensures before calling this.
        this.weaponTriggerersAttached.Clear();
        this.weaponTriggerersLevels.Clear();

        if(applyToCloseCombatWeapon)
        {
            AddTriggerer(player.closeCombatTriggerer);
        }

        if(applyToBasicWeapon)
        {
            AddTriggerer(player.basicWeaponTriggerer);
        }

        if(applyToSecondaryWeapon)
        {
            AddTriggerer(player.specialWeaponTriggerer);
        }

        if(applyToAuxiliarWeapon)
        {
            for(int i = 0; i < player.auxiliarTriggerers.Count; i++)
            {
                AddTriggerer(player.auxiliarTriggerers[i]);
            }
        }

        WeaponItemOnSale.WeaponRole currentWeaponRole = player.GetCurrentWeaponRole();

        // The support slot is skipped while the player's current weapon role is Auxiliar.
        if(currentWeaponRole != WeaponItemOnSale.WeaponRole.Auxiliar && applyToSupportWeapon)
        {
            AddTriggerer(player.supportWeaponTriggerer);
        }

        // The modifier is applied only after all slots are collected, so a triggerer that fills
        // two slots is modified once.
        for(int i = 0; i < weaponTriggerersAttached.Count; i++)
        {
            ApplyToWeaponTriggerer(weaponTriggerersAttached[i], level);
            weaponTriggerersLevels[i] = level;
        }
    }

    protected bool AddTriggerer(WeaponAttackTriggerer triggerer)
    {
        if(triggerer == null)
        {
            return false;
        }

        // Null or duplicate triggerers are refused, and the false result keeps OnWeaponAcquired
        // from applying the modifier again.
        if(!weaponTriggerersAttached.Contains(triggerer))
        {
            weaponTriggerersAttached.Add(triggerer);
            weaponTriggerersLevels.Add(0);
            return true;
        }

        return false;
    }

    protected int CurrentLevelForTriggerer(WeaponAttackTriggerer triggerer)
    {
        for(int i = 0; i < weaponTriggerersAttached.Count; i++)
        {
            if(weaponTriggerersAttached[i] == triggerer)
            {
                return weaponTriggerersLevels[i];
            }
        }
        // A triggerer that is not listed reports level 0.
        return 0;
    }

    protected virtual void OnWeaponAcquired(PlayerActionManager player_, WeaponAttackTriggerer newWeaponTriggerer, WeaponItemOnSale.WeaponRole role)
    {
        switch(role)
        {
            case WeaponItemOnSale.WeaponRole.CloseCombat: if(!applyToCloseCombatWeapon) { return; } break;
            case WeaponItemOnSale.WeaponRole.Basic: if(!applyToBasicWeapon) { return; } break;
            case WeaponItemOnSale.WeaponRole.Secondary: if(!applyToSecondaryWeapon) { return; } break;
            case WeaponItemOnSale.WeaponRole.Support: if(!applyToSupportWeapon) { return; } break;
            case WeaponItemOnSale.WeaponRole.Auxiliar: if(!applyToAuxiliarWeapon) { return; } break;
            // Unknown roles are ignored, as are roles whose flag is off.
            default: return; 
        }

        if(newWeaponTriggerer != null && AddTriggerer(newWeaponTriggerer))
        {
            // Applied at the copy's currentLevel.
            ApplyToWeaponTriggerer(newWeaponTriggerer, currentLevel);
        }
    }
}
