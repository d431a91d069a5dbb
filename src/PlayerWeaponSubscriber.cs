/*
 * Relays events from a player's weapons to one WeaponSubscriberInterface. ResetConnections chooses
 * which event kinds (SubscriptionMode flags) and which weapon roles to follow, detaches
 * everything, then attaches to the player's current weapons. Weapons acquired later arrive through
 * weaponAcquiredListeners and pass the same filter. weaponsSubscribed tracks each weapon so
 * handlers are attached once and detached under the mode they were attached with, and every
 * forwarder drops its event while subscriberDelegate is null.
 */
using System;
using System.Collections.Generic;

public class PlayerWeaponSubscriber
{
    /// <summary>
    /// Each flag is one bit for one weapon event, and flags combine with |, so Attack | Damage is
    /// 3.
    /// </summary>
    [Flags]
    [Serializable]
    public enum SubscriptionMode
    {
        Attack = 1,
        Damage = 2,
        CannotAttack = 4,
        Changed = 8,
        Unloaded = 16,
        WillDamage = 32,
    }

    protected PlayerActionManager player;

    protected bool applyToCloseCombatWeapon = true;
    protected bool applyToBasicWeapon = true;
    protected bool applyToSecondaryWeapon = true;
    protected bool applyToSupportWeapon = true;

    protected bool applyToAuxiliarWeapon;
    /// <summary>
    /// While this zero mode is current, SubscribeToWeapon attaches nothing.
    /// </summary>
    protected const PlayerWeaponSubscriber.SubscriptionMode NoneSubscrpition = (PlayerWeaponSubscriber.SubscriptionMode) 0;
    protected PlayerWeaponSubscriber.SubscriptionMode currentSubscription;

    protected List<Weapon> weaponsSubscribed = new List<Weapon>();

    /// <summary>
    /// Listens for weapon pickups straight away, but currentSubscription starts at 0, so no weapon
    /// gets a handler until ResetConnections sets a nonzero mode.
    /// </summary>
    public PlayerWeaponSubscriber(PlayerActionManager player_)
    {
        player = player_;
        player.weaponAcquiredListeners += OnWeaponAcquired;
    }


    /// <summary>
    /// The finalizer detaches from the player and from every tracked weapon when the garbage
    /// collector finalizes this object.
    /// </summary>
    ~PlayerWeaponSubscriber()
    {
        if (player != null)
        {
            player.weaponAcquiredListeners -= OnWeaponAcquired;
        }

        // UnsubscribeFromWeapon removes index 0 on each pass, so the list shrinks until it is
        // empty.
        while (weaponsSubscribed.Count > 0)
        {
            UnsubscribeFromWeapon(weaponsSubscribed[0]);
        }
    }

    public void ResetConnections(PlayerWeaponSubscriber.SubscriptionMode subscription, bool closeCombat, bool basic, bool secondary, bool support, bool auxiliar)
    {
        // This runs before currentSubscription changes because detaching reads that mode. Clearing
        // after the change would remove the wrong handlers and leave the old ones attached.
        RemoveAllConnections();

        currentSubscription = subscription;

        applyToCloseCombatWeapon = closeCombat;
        applyToBasicWeapon = basic;
        applyToSecondaryWeapon = secondary;
        applyToSupportWeapon = support;
        applyToAuxiliarWeapon = auxiliar;

        // Reapplies the new filter to the weapons the player holds now, and null slots are skipped
        // in OnWeaponAcquired.
        OnWeaponAcquired(player, player.closeCombatTriggerer, WeaponItemOnSale.WeaponRole.CloseCombat);
        OnWeaponAcquired(player, player.basicWeaponTriggerer, WeaponItemOnSale.WeaponRole.Basic);
        OnWeaponAcquired(player, player.specialWeaponTriggerer, WeaponItemOnSale.WeaponRole.Secondary);
        OnWeaponAcquired(player, player.supportWeaponTriggerer, WeaponItemOnSale.WeaponRole.Support);
        List<WeaponAttackTriggerer> auxiliars = player.auxiliarTriggerers;
        for (int i = 0; i < auxiliars.Count; ++i)
        {
            WeaponAttackTriggerer auxiliar_ = auxiliars[i];
            OnWeaponAcquired(player, auxiliar_, WeaponItemOnSale.WeaponRole.Auxiliar);
        }
    }

    protected void RemoveAllConnections()
    {
        while (weaponsSubscribed.Count > 0)
        {
            UnsubscribeFromWeapon(weaponsSubscribed[0]);
        }
    }

    /// <summary>
    /// Accepts a weapon only when its role's apply flag is set, and drops null triggerers and any
    /// other role.
    /// </summary>
    protected void OnWeaponAcquired(PlayerActionManager player, WeaponAttackTriggerer newWeaponTriggerer, WeaponItemOnSale.WeaponRole role)
    {
        if (newWeaponTriggerer == null)
        {
            return;
        }

        switch (role)
        {
            case WeaponItemOnSale.WeaponRole.CloseCombat:
            {
                if (!applyToCloseCombatWeapon)
                {
                    return;
                }

                break;
            }
            case WeaponItemOnSale.WeaponRole.Basic:
            {
                if (!applyToBasicWeapon)
                {
                    return;
                }

                break;
            }
            case WeaponItemOnSale.WeaponRole.Secondary:
            {
                if (!applyToSecondaryWeapon)
                {
                    return;
                }

                break;
            }
            case WeaponItemOnSale.WeaponRole.Support:
            {
                if (!applyToSupportWeapon)
                {
                    return;
                }

                break;
            }
            case WeaponItemOnSale.WeaponRole.Auxiliar:
            {
                if (!applyToAuxiliarWeapon)
                {
                    return;
                }

                break;
            }
            default:
            {
                return;
            }
        }

        SubscribeToWeapon(newWeaponTriggerer.weapon);
    }

    /// <summary>
    /// Called directly, this ignores the role flags: only the mode and the duplicate check gate it.
    /// </summary>
    public void SubscribeToWeapon(Weapon weapon)
    {
        if (currentSubscription == NoneSubscrpition)
        {
            return;
        }

        // One entry per weapon keeps a handler from being attached twice when the same weapon is
        // acquired again.
        if (weaponsSubscribed.Contains(weapon))
        {
            return;
        }

        weaponsSubscribed.Add(weapon);

        // Each set flag adds one handler, so with Attack | Damage only attackListeners and
        // damageListeners get one.
        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.Attack) != 0)
        {
            weapon.attackListeners += OnWeaponAttacked;
        }

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.CannotAttack) != 0)
        {
            weapon.weaponCannotAttackListeners += OnWeaponCannotAttack;
        }

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.Changed) != 0)
        {
            weapon.weaponChangedListeners += OnWeaponChanged;
        }

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.Damage) != 0)
        {
            weapon.damageListeners += OnWeaponDamaged;
        }

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.Unloaded) != 0)
        {
            weapon.weaponUnloadedListeners += OnWeaponUnloaded;
        }

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.WillDamage) != 0)
        {
            weapon.willDamageListeners += OnWeaponWillDamage;
        }
    }

    /// <summary>
    /// Reverses SubscribeToWeapon using currentSubscription, which must still be the mode the
    /// weapon was attached with. Untracked weapons are ignored.
    /// </summary>
    public void UnsubscribeFromWeapon(Weapon weapon)
    {
        if (!weaponsSubscribed.Contains(weapon))
        {
            return;
        }

        weaponsSubscribed.Remove(weapon);

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.Attack) != 0)
        {
            weapon.attackListeners -= OnWeaponAttacked;
        }

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.CannotAttack) != 0)
        {
            weapon.weaponCannotAttackListeners -= OnWeaponCannotAttack;
        }

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.Changed) != 0)
        {
            weapon.weaponChangedListeners -= OnWeaponChanged;
        }

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.Damage) != 0)
        {
            weapon.damageListeners -= OnWeaponDamaged;
        }

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.Unloaded) != 0)
        {
            weapon.weaponUnloadedListeners -= OnWeaponUnloaded;
        }

        if ((currentSubscription & PlayerWeaponSubscriber.SubscriptionMode.WillDamage) != 0)
        {
            weapon.willDamageListeners -= OnWeaponWillDamage;
        }
    }

    /// <summary>
    /// ref lets the delegate replace the damages array that the weapon's caller then sees.
    /// </summary>
    private void OnWeaponWillDamage(Weapon weapon, Damageable damageable, ref Damage[] damages)
    {
        // Events that arrive with no delegate set are dropped, not queued, and the same holds for
        // every forwarder below.
        if (subscriberDelegate == null)
        {
            return;
        }

        subscriberDelegate.OnWeaponWillDamage(weapon, damageable, ref damages);
    }

    private void OnWeaponUnloaded(Weapon weapon)
    {
        if (subscriberDelegate == null)
        {
            return;
        }

        subscriberDelegate.OnWeaponUnloaded(weapon);
    }

    private void OnWeaponDamaged(Weapon weapon, Damageable damageable, int amount)
    {
        if (subscriberDelegate == null)
        {
            return;
        }

        subscriberDelegate.OnWeaponDamaged(weapon, damageable, amount);
    }

    private void OnWeaponChanged(Weapon weapon)
    {
        if (subscriberDelegate == null)
        {
            return;
        }

        subscriberDelegate.OnWeaponChanged(weapon);
    }

    private void OnWeaponCannotAttack(Weapon weapon)
    {
        if (subscriberDelegate == null)
        {
            return;
        }

        subscriberDelegate.OnWeaponCannotAttack(weapon);
    }

    private void OnWeaponAttacked(Weapon weapon, float chargedRatio)
    {
        if (subscriberDelegate == null)
        {
            return;
        }

        subscriberDelegate.OnWeaponAttacked(weapon, chargedRatio);
    }

    /// <summary>
    /// Receives every forwarded event, and it can be set or swapped at any time without touching
    /// the weapon subscriptions.
    /// </summary>
    public WeaponSubscriberInterface subscriberDelegate
    {
        get;
        set;
    }
}
