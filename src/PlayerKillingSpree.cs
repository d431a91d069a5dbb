/*
 * Counts a player's kills and turns on a timed spree once enough kills land close together. A
 * three-state machine (Idle, Loading, Enabled) is ticked from Update. Damage events from the
 * player's weapons, filtered by role, raise the count, and each kill restarts a window of
 * secondsBetweenEnemies. Reaching enemiesToEnable enters Enabled, which starts the sound, fires
 * enabledListeners and returns to Loading after secondsEnabled. A missed window or the player's
 * death clears the count, a support-weapon attack can end the spree early, and every change of
 * currentEnemies fires ratioChangedListeners.
 */
using GARNOVO;
using System.Collections.Generic;
using UnityEngine;

public class PlayerKillingSpree : MonoBehaviour
{
    public delegate void KillingSpreeEvent(PlayerKillingSpree spree, PlayerActionManager player);

    public PlayerActionManager player;

    [Tooltip("Enemies needed for the killing spree to take effect")]
    public int enemiesToEnable = 10;

    [Tooltip("Maximum amount of seconds between enemies killed for it to be activated")]
    public float secondsBetweenEnemies = 4f;

    [Tooltip("Number of seconds that the effect is activated")]
    public float secondsEnabled = 8f;

    public bool applyToCloseCombatWeapon = true;
    public bool applyToBasicWeapon = true;
    public bool applyToSecondaryWeapon = true;
    public bool applyToSupportWeapon = true;

    public bool applyToAuxiliarWeapon = false;
    public bool resetWithSupportWeapon = false;

    /// <summary>
    /// Each weapon that got a handler is kept here so OnDestroy can detach it. The support weapon
    /// can appear twice, once from SubscribeToWeapon and once from Start's unchecked Add.
    /// </summary>
    protected List<Weapon> weaponsSubscribed = new List<Weapon>(2);

    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper spreeEvent;

    protected int mCurrentEnemies = 0;
    public int currentEnemies
    {
        get { return mCurrentEnemies; }
        // The setter does nothing when the value is unchanged, so listeners fire only on real
        // changes. With enemiesToEnable at 0, neither ratio nor the listeners are updated. For
        // example, 4 kills of 10 gives a ratio of 0.4.
        protected set
        {
            if (mCurrentEnemies == value)
            {
                return;
            }

            mCurrentEnemies = value;

            if (enemiesToEnable != 0)
            {
                ratio = (float)mCurrentEnemies / (float)enemiesToEnable;
                if (ratioChangedListeners != null)
                {
                    ratioChangedListeners(this, player);
                }
            }

        }
    }

    public float ratio
    {
        get; protected set;
    }

    public float timeLeftForNextKill
    {
        // Gives the seconds left in the kill window, but only while Loading: with 4 seconds
        // allowed and 1.5 spent it returns 2.5. Any other state, or no state machine yet, returns
        // 0.
        get
        {
            if (fsm == null || fsm.state != State_Loading)
            {
                return 0f;
            }
            else
            {
                return secondsBetweenEnemies - fsm.TimeInState();
            }
        }
    }

    public bool isSpreeEnabled
    {
        get
        {
            return fsm != null && fsm.state == State_Enabled;
        }
    }

    protected GARNOVO.FSM fsm;

    public const int State_Idle = 0;
    public const int State_Loading = 1;
    public const int State_Enabled = 2;

    private void Start()
    {
        // Without a player nothing is set up: fsm stays null, so Update does nothing and
        // isSpreeEnabled is false.
        if (player == null)
        {
            return;
        }

        spreeEvent.Initialize(transform);

        fsm = new GARNOVO.FSM();

        fsm.AddState(PlayerKillingSpree.State_Idle, null, false);
        fsm.AddState(PlayerKillingSpree.State_Loading, SpreeLoading, false);
        fsm.AddState(PlayerKillingSpree.State_Enabled, SpreeEnabled, true);

        // Setup starts in Idle, and the immediate move to Loading opens a first kill window.
        fsm.Setup(PlayerKillingSpree.State_Idle);

        fsm.TransitionTo(PlayerKillingSpree.State_Loading);

        player.weaponAcquiredListeners += OnWeaponAcquired;

        if (player.damageable != null)
        {
            player.damageable.listeners += OnPlayerDead;
        }

        // Subscribes to the weapons the player already holds, and empty slots are skipped inside
        // OnWeaponAcquired. Later pickups arrive through weaponAcquiredListeners and go through
        // the same role filter.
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

        // The support weapon's attack event is hooked whatever applyToSupportWeapon says, and
        // OnSupportAttacked itself checks resetWithSupportWeapon.
        if (player.supportWeaponTriggerer != null)
        {
            Weapon newWeapon = player.supportWeaponTriggerer.weapon;
            if (newWeapon != null)
            {
                newWeapon.attackListeners += OnSupportAttacked;
                weaponsSubscribed.Add(newWeapon);
            }
        }
    }

    private void OnDestroy()
    {
        // Both handlers are removed from each recorded weapon, whichever one was attached, and
        // null entries are skipped.
        for (int i = 0; i < weaponsSubscribed.Count; ++i)
        {
            Weapon weapon = weaponsSubscribed[i];
            if (weapon == null)
            {
                continue;
            }

            weapon.damageListeners -= OnWeaponDamaged;
            weapon.attackListeners -= OnSupportAttacked;
        }

        if (player != null)
        {
            player.weaponAcquiredListeners -= OnWeaponAcquired;

            if (player.damageable != null)
            {
                player.damageable.listeners -= OnPlayerDead;
            }
        }

        if (spreeEvent != null)
        {
            spreeEvent.Stop();
        }
    }

    private void Update()
    {
        if (fsm == null)
        {
            return;
        }

        // The state timers advance by InGameTime.deltaTime, so both second settings are measured
        // on that clock.
        fsm.Update(InGameTime.deltaTime);
    }

    /// <summary>
    /// Clears the count and reopens a kill window. The state machine built in Start must exist.
    /// </summary>
    public void ResetKillingSpree()
    {
        currentEnemies = 0;
        fsm.TransitionTo(State_Loading);
    }

    /// <summary>
    /// If the window runs out without another kill, the count resets and the state falls back to
    /// Idle.
    /// </summary>
    protected void SpreeLoading(bool changedState, float timeInState, float deltaTime)
    {
        if (timeInState > secondsBetweenEnemies)
        {
            currentEnemies = 0;
            fsm.TransitionTo(State_Idle);
        }
    }

    protected void SpreeEnabled(bool changedState, float timeInState, float deltaTime)
    {
        // A negative time is handled as leaving the state: the count restarts from zero, the sound
        // stops and disabledListeners fire.
        if (timeInState < 0f)
        {
            currentEnemies = 0;
            OnSpreeDisabled();
            return;
        }

        // Only ticks with changedState set start the sound and fire enabledListeners, not every
        // tick in the state.
        if (changedState)
        {
            OnSpreeEnabled();
        }

        // When the spree ends it returns to Loading.
        if (timeInState > secondsEnabled)
        {
            fsm.TransitionTo(State_Loading);
        }
    }

    protected void OnWeaponDamaged(Weapon weapon, Damageable damageable, int amount)
    {
        // Kills during an active spree are ignored, so the count stays where it reached the
        // threshold.
        if (fsm.state == State_Enabled)
        {
            return;
        }

        // Only damage that leaves the target dead counts as a kill, and hits on survivors change
        // nothing.
        if (damageable.isDead == false)
        {
            return;
        }

        ++currentEnemies;

        // With enemiesToEnable at 10, kills one to nine each restart the window in Loading, and
        // the tenth enters Enabled.
        if (currentEnemies >= enemiesToEnable)
        {
            fsm.TransitionTo(State_Enabled);
        }
        else
        {
            fsm.TransitionTo(State_Loading);
            // The explicit reset gives every kill a full new window, also when the machine was
            // already in Loading.
            fsm.ResetTimeInState();
        }
    }

    protected void OnSupportAttacked(Weapon weapon, float chargedRatio)
    {
        // With resetWithSupportWeapon set, firing the support weapon ends an active spree early.
        if (resetWithSupportWeapon && fsm.state == State_Enabled)
        {
            fsm.TransitionTo(State_Loading);
        }
    }

    public KillingSpreeEvent enabledListeners;
    public KillingSpreeEvent disabledListeners;
    public KillingSpreeEvent ratioChangedListeners;

    protected void OnSpreeEnabled()
    {
        spreeEvent.Start(false);

        if (enabledListeners != null)
        {
            enabledListeners(this, player);
        }
    }

    protected void OnSpreeDisabled()
    {
        spreeEvent.Stop();

        if (disabledListeners != null)
        {
            disabledListeners(this, player);
        }
    }

    /// <summary>
    /// Start and weaponAcquiredListeners both use this. It drops null triggerers, roles whose apply
    /// flag is off and any other role, and attaches the damage handler to accepted weapons.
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

    protected void SubscribeToWeapon(Weapon weapon)
    {
        // Contains keeps one damage handler per weapon, so picking up the same weapon again does
        // not count each kill twice.
        if (weapon != null && weaponsSubscribed.Contains(weapon) == false)
        {
            weapon.damageListeners += OnWeaponDamaged;
            weaponsSubscribed.Add(weapon);
        }
    }

    /// <summary>
    /// Death clears the count and parks the machine in Idle, and the next kill reopens Loading.
    /// </summary>
    protected void OnPlayerDead(Damageable damaged)
    {
        currentEnemies = 0;
        fsm.TransitionTo(State_Idle);
    }
}
