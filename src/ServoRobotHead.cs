/*
 * Runs a flying robot head as a four-state machine: fly to the point offset from the player, hover
 * there facing the player's right, charge the current weapon when a triggerer asks to attack, then
 * hold still for a lock time after firing. Applying it to the player subscribes the main and the
 * additional triggerers, so their attack requests reach OnWeaponWillAttack and their unload events
 * force the locked state. Each entry into Flying picks a new current triggerer from the pool the
 * level allows and derives the lock time from that weapon's clip. Upgrades change only the main
 * weapon's damage and reload times.
 */
using UnityEngine;
using System;
using GARNOVO;

/**
 * A robot head that flies around the player and attacks enemies at will and
 * with variation, adding an extra weapon to it.
 */
public class ServoRobotHead : Servo, WeaponTriggererDelegate {

    [SerializeField]
    protected WeaponAttackTriggerer weaponTriggerer;

    /// <summary>
    /// Seconds the Locked state waits; recomputed on each entry to Flying.
    /// </summary>
    protected float attackLockTime = 0;
    
    protected Weapon currentWeapon;
    protected WeaponAttackTriggerer mCurrentTriggerer; // Maybe from a selection from provided ones

    /// <summary>
    /// State ids registered with the FSM in Start, which begins in State_Flying.
    /// </summary>
    protected const int State_Flying = 0;
    protected const int State_FlyingClose = 1;
    protected const int State_Charging = 2;
    protected const int State_LockedAttacking = 3;

    protected WeaponAttackTriggerer currentTriggerer {
        get {
            return mCurrentTriggerer;
        }
        // Each switch disables the triggerer being replaced and enables the new one, with
        // currentWeapon following it; setting null disables the old one but leaves currentWeapon
        // as it was.
        set {
            if (mCurrentTriggerer == value) {
                return;
            }

            if (mCurrentTriggerer != null) {
                mCurrentTriggerer.enabled = false;
            }

            mCurrentTriggerer = value;

            if (mCurrentTriggerer != null) {
                mCurrentTriggerer.enabled = value;
                currentWeapon = value.weapon;
            }
        }
    }

    protected FSM fsm;

    /// <summary>
    /// Entry i here is candidate i + 1 in the selection made in Flying, where candidate 0 is the
    /// main triggerer.
    /// </summary>
    [SerializeField]
    protected WeaponAttackTriggerer[] additionalWeaponTriggerers = new WeaponAttackTriggerer[0];

    [Tooltip("When it is close to the player, this is the minimun time that is preserving the orientation")]
    [SerializeField]
    protected float minTimeFlyingClose = 1f;

    [Tooltip("Inside this distance from the default position around player, it looks at the same direction as the player")]
    [SerializeField]
    protected float marginAroundTargetPosition = 0.3f;

    [Header("Upgrading")]
    [SerializeField]
    protected float damageIncrementPerLevel = 1f;
    [SerializeField]
    protected float reloadSpeedReductionPerLevel = 0.2f;

    [Header("Custom properties")]
    [Tooltip("Once the weapon is charged, how many seconds should it wait to fire")]
    [SerializeField]
    protected float baseAttackLockTime = 0.5f;

    void Start() {
        agent.Play();

        currentWeapon = weaponTriggerer.weapon;

        fsm = new FSM();
        fsm.AddState(State_Flying, Flying);
        fsm.AddState(State_FlyingClose, FlyingClose);
        fsm.AddState(State_Charging, Charging);
        fsm.AddState(State_LockedAttacking, Locked);

        fsm.Setup(State_Flying);
    }

    void OnDestroy() {
        UnsubscribeFromWeaponTriggerer(weaponTriggerer);
        
        foreach(WeaponAttackTriggerer triggerer in additionalWeaponTriggerers) {
            UnsubscribeFromWeaponTriggerer(triggerer);
        }
    }

    private void SubscribeToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer) {
        weaponTriggerer.triggererDelegate = this;

        // Removing before adding keeps OnWeaponUnloaded registered once, even if the same
        // triggerer is subscribed more than once.
        weaponTriggerer.weapon.weaponUnloadedListeners -= OnWeaponUnloaded;
        weaponTriggerer.weapon.weaponUnloadedListeners += OnWeaponUnloaded;

        // Needed to get it working within PlayerActionManager ecosystem
        AddAuxiliarWeaponToPlayer(weaponTriggerer, player);
    }

    /// <summary>
    /// Only detaches the unload listener; the triggerer delegate and the player's auxiliary
    /// assignment are left untouched.
    /// </summary>
    private void UnsubscribeFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer) {
        if (weaponTriggerer == null) { return; }


        if (weaponTriggerer.weapon == null) { return; }

        weaponTriggerer.weapon.weaponUnloadedListeners -= OnWeaponUnloaded;
    }

    void Update() {
        fsm.Update(InGameTime.deltaTime);
    }

    protected void Flying(bool changedState, float timeInState, float deltaTime) {

        if (changedState) {
            agent.ResumeFacingDirection();
			agent.Play();

            if (currentWeapon != null) {
                currentWeapon.StopAttack();
            }

            // Smartly choose the next index to try to change
            int noOfWeapons = Mathf.Min(level, additionalWeaponTriggerers.Length + 1);
            // Level caps the pool, and the int Random.Range excludes its upper bound: at level 1
            // only index 0 (the main triggerer) can come out, while at level 3 with two additional
            // triggerers any of indices 0 to 2 can.
            int selectedIndex = UnityEngine.Random.Range(0, noOfWeapons);

            if (selectedIndex == 0) {
               currentTriggerer = weaponTriggerer; 
            }
            else {
                currentTriggerer = additionalWeaponTriggerers[selectedIndex - 1];
            }
            
            attackLockTime = baseAttackLockTime;
            
            if (currentWeapon != null) {
                WeaponClipLoader clip = currentWeapon.clipLoader;

                if (clip != null) {
                    // The lock covers a whole batch: base 0.5 s with 4 uses per batch and 0.25 s
                    // between attacks gives 0.5 + 4 × 0.25 = 1.5 s.
                    attackLockTime += clip.usesPerBatch * clip.timeBetweenAttacks;
                }
            }

        }

        if (seek != null) {            
            seek.targetPos = DefaultPositionAroundPlayer(player, offsetFromPlayer);
    
            // Reaching the margin around the default point switches to hovering.
            if (seek.DistanceToTarget(agent.transform.position) <= marginAroundTargetPosition) {
				fsm.TransitionTo(State_FlyingClose);
        	}
		}

		agent.timeScale = InGameTime.timeScale;
    }

	protected void FlyingClose(bool changedState, float timeInState, float deltaTime) {

		if (changedState) {
            agent.StopFacingDirection();
		}

		agent.FaceDirection(player.transform.right);
		agent.timeScale = InGameTime.timeScale;

        if (seek != null) {
			seek.targetPos = DefaultPositionAroundPlayer(player, offsetFromPlayer);
    
            if (seek.DistanceToTarget(agent.transform.position) > marginAroundTargetPosition) {
                // Leaves the hover only after staying outside the margin longer than
                // minTimeFlyingClose, because ResetTimeInState restarts the clock on every frame
                // spent inside it; brief drifts out do not end the hover.
                if (timeInState > minTimeFlyingClose) {
					fsm.TransitionTo(State_Flying);
                }
            }
            else {
                fsm.ResetTimeInState();
            }

        }

	}

    private void Locked(bool changedState, float timeInState, float deltaTime) {

        if (changedState) {
            agent.Stop();
        }

        // Entered after a charged attack or an unload event; once the lock time passes it flies
        // again, which also selects a new triggerer.
        if (timeInState > attackLockTime) {
            agent.Play();
            fsm.TransitionTo(State_Flying);
        }
    }

    private void Charging(bool changedState, float timeInState, float deltaTime) {

        if (changedState) {
            agent.Stop();

            // Set rotation so the weapon is pointing towards front too
            currentWeapon.transform.localRotation = Quaternion.identity;
        }

        // Charge builds in in-game time with the agent stopped, and the state lasts until the
        // weapon reports it is charged.
        currentWeapon.chargeTime += InGameTime.deltaTime;
        if (currentWeapon.isCharged) {
            // Go to locked attacking only if fully charged
            currentWeapon.AttackContinuous();
           fsm.TransitionTo(State_LockedAttacking);
        }
    }

    /// <summary>
    /// Moves to the locked state from whatever state is current, including Charging.
    /// </summary>
    private void OnWeaponUnloaded(Weapon weapon) {
        fsm.TransitionTo(State_LockedAttacking);
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player) {
        SubscribeToWeaponTriggerer(weaponTriggerer);
        
        foreach(WeaponAttackTriggerer triggerer in additionalWeaponTriggerers) {
            SubscribeToWeaponTriggerer(triggerer);
        }
    }

    /// <summary>
    /// Only the main weapon is upgraded; the additional triggerers keep their own stats.
    /// </summary>
    protected override void InternalUpgradeForPlayer(PlayerActionManager player, int newLevel, int levelDifference) {
        UpdateWeaponForLevel(weaponTriggerer.weapon, levelDifference);
    }
    
    protected void UpdateWeaponForLevel(Weapon weapon, int levelDifference) {

        if (weapon == null || levelDifference == 0) { return; }

        // Damages
        int damageIncrement = Mathf.RoundToInt(damageIncrementPerLevel * levelDifference);
        
        for (int i = 0; i < weapon.damages.Length; i++) {
            Damage damage = weapon.damages[i];
            damage.amount += damageIncrement;
        }

        // Clip loader
        WeaponClipLoader reloader = weapon.clipLoader;
        if (reloader == null) { return; }

        // Repeated upgrades stop at zero, so the times never go negative.
        reloader.timeBetweenAttacks = Mathf.Max(0f, reloader.timeBetweenAttacks - levelDifference * reloadSpeedReductionPerLevel);
        // Both times drop by the same amount: two levels at 0.2 take 0.4 s off each, with a floor
        // of 0.
        reloader.batchReloadTime = Mathf.Max(0f, reloader.batchReloadTime - levelDifference * reloadSpeedReductionPerLevel);
    }

    #region WeaponTriggerDelegate

    public void OnWeaponStartedCharging(WeaponAttackTriggerer triggerer, Weapon weapon) { }

     /// <summary>
     /// Returning false keeps the triggerer from attacking on its own; when the weapon is ready,
     /// the head enters Charging, which fires through AttackContinuous once charged. chargeTime is
     /// not modified.
     /// </summary>
     public bool OnWeaponWillAttack(WeaponAttackTriggerer triggerer, Weapon weapon, Damageable target, ref float chargeTime) {
         if (weapon.isReady) {
             fsm.TransitionTo(State_Charging);
         }

         return false; // Do not attack direcly
     }

    #endregion
}
