/*
 * A boss troop that cycles through idling, roaming, close attacks, a torpedo strike and a
 * reinforcement call. Initialize builds the torpedo weapon and detaches its muzzle, makes the
 * inherited weapon the hit weapon, starts both cooldown clocks, sets the room's generators to
 * cycle waves and spawns companions. Idle and Moving switch to Call or Torpedo once a cooldown has
 * passed, with Call taking priority. Those two states restart their own clock when they end. The
 * currentWeapon setter stops the outgoing weapon before swapping, and UpdateAnimator mirrors the
 * state into animator parameters.
 */
using System;
using System.Collections.Generic;
using GARNOVO;
using GARNOVO.FMODExtensions;
using UnityEngine;

public partial class TommyTamer : Troop, IRoomModifier
{
    /// <summary>
    /// In-game time when the last torpedo finished; Idle and Moving compare it against
    /// secondsBetweenSlashes.
    /// </summary>
    protected float lastSlashTime;
    /// <summary>
    /// In-game time when the last call ended; it is compared against secondsBetweenCalls.
    /// </summary>
    protected float timeLastCall;

    public Weapon torpedoWeaponPrefab;
    /// <summary>
    /// Instance built from torpedoWeaponPrefab in Initialize. torpedoMuzzle is its muzzle, or its
    /// own transform when it is not a projectile weapon.
    /// </summary>
    protected Weapon torpedoWeapon;
    protected Transform torpedoMuzzle;

    /// <summary>
    /// Close-range weapon, taken from the inherited weapon field in Initialize.
    /// </summary>
    protected Weapon hitWeapon;
    /// <summary>
    /// Enemy chosen on entering Torpedo; PlaceTorpedoMuzzle aims at it.
    /// </summary>
    protected Transform enemyTracked;
    [SerializeField] protected Room room;

    public LayerMask groundLayerMask;
    public DR_DeflectProjectiles deflectorDR;

    [Tooltip("Bulldogbies accompanying Tommy Tamer")]
    [SerializeField]
    protected int numberOfCompanions = 2;
    public float secondsIdle = 2.0f;
    [Tooltip("Seconds chasing and moving along the room")]
    public float activityTime = 10.0f;
    public float secondsCalling = 4.0f;
    [Tooltip("Seconds between consecutive uses of the whole screen slash weapon")]
    public float secondsBetweenSlashes = 6.0f;
    public float secondsBetweenCalls = 20.0f;

    /// <summary>
    /// Single-slot buffer reused by the non-allocating raycast in PlaceTorpedoMuzzle.
    /// </summary>
    private RaycastHit2D[] hit = new RaycastHit2D[1];
    [Tooltip("Seconds tracking the enemy before diving the torpedo")]
    public float torpedoTrackingTime = 1.0f;

    [SerializeField] protected FMODEventWrapper interferenceEvent;
    [SerializeField] protected FMODEventWrapper screamEvent;
    /// <summary>
    /// Scream parameter, set to 0 when a call starts and to 1 when it ends.
    /// </summary>
    protected FMODParameterWrapper screamParam;

    /// <summary>
    /// Starts empty, so CallReinforcements can loop safely when no room is set.
    /// </summary>
    protected EnemyGenerator[] enemyGenerators = new EnemyGenerator[0];

    public const int id_WeaponNone = 0;
    public const int id_WeaponCloseCombat = 1;
    public const int id_WeaponTorpedo = 2;

    public Weapon currentWeapon
    {
        get
        {
            return weapon;
        }
        set
        {
            // Assigning the current weapon again does nothing. Otherwise the old weapon is stopped
            // first.
            if(weapon == value)
            {
                return;
            }

            if(weapon != null)
            {
                weapon.StopAttack();
            }
            weapon = value;
        }
    }

    protected override void Start()
    {
        interferenceEvent.Initialize(transform);
        screamEvent.Initialize(transform);
        // The parameter is looked up once here and reused by CallReinforcements.
        screamParam = screamEvent.GetParameter("Time");

        base.Start();
    }

    protected void OnDisable()
    {
        if (screamEvent != null)
        {
            screamEvent.Stop();
        }

        if (interferenceEvent != null)
        {
            interferenceEvent.Stop();
        }
    }

    public override void Initialize()
    {
        if(isInitialized)
        {
            return;
        }

        if(torpedoWeapon == null)
        {
            // The torpedo is built only when missing, so a repeated setup reuses it.
            torpedoWeapon = GARNOVO.GameObjectUtils.Instantiate<Weapon>(torpedoWeaponPrefab.gameObject, true, transform);
        }
        if(torpedoWeapon != null)
        {
            torpedoWeapon.attackerAnimator = animator;
            torpedoWeapon.attacker = transform;

            ProjectilesWeapon projectileWeapon = torpedoWeapon as ProjectilesWeapon;
            if (projectileWeapon != null)
            {
                torpedoMuzzle = projectileWeapon.weaponMuzzle;
            }
            else
            {
                torpedoMuzzle = torpedoWeapon.transform;
            }

            // Unparenting lets the muzzle stay where it was placed near the enemy instead of
            // following this troop.
            torpedoMuzzle.parent = null;
        }

        if (hitWeapon == null)
        {
            // The inherited weapon field holds the hit weapon until a torpedo swaps it in through
            // currentWeapon.
            hitWeapon = weapon;
        }

        currentWeapon = hitWeapon;

        if (hitWeapon != null)
        {
            hitWeapon.weaponDelegate = this;
        }

        if(deflectorDR != null)
        {
            deflectorDR.enabled = false;
        }
        
        // Both cooldowns start now. The first call waits secondsBetweenCalls and the first torpedo
        // waits secondsBetweenSlashes; with the defaults of 20 and 6, a torpedo comes first.
        timeLastCall = InGameTime.time;
        lastSlashTime = timeLastCall;

        if (room != null)
        {
            enemyGenerators = room.generators;
            for(int i = 0; i < enemyGenerators.Length; i++)
            {
                enemyGenerators[i].cycleWaves = true;
            }
        }

        TroopManager troopManager = TroopManager.instance;
        if(troopManager != null)
        {
            for(int i = 0; i < numberOfCompanions; i++)
            {
                Troop troop;
                // A failed construction skips only that companion, and the loop still makes
                // numberOfCompanions attempts.
                var result = TroopManager.instance.ConstructTroop(TroopType.Z_Bulldogbie, out troop);
                if(result != TroopManager.TroopConstructionResult.OK)
                {
                    continue;
                }

                // Each companion appears up to 2 units to the right at z 0 and joins the army
                // opposing Player1. It is then activated and initialized.
                Vector3 newPosition = transform.position + Vector3.right * 2.0f * UnityEngine.Random.value;
                newPosition.z = 0;
                troop.transform.position = newPosition;

                troop.army = Army.GetOpposingArmy(TeamID.Player1);

                troop.gameObject.SetActive(true);
                troop.Initialize();
            }
        }

        // Base initialization runs last, after the weapons, generators and companions are set up.
        base.Initialize();
    }

    protected override void UpdateAnimator(bool changedState_ = false)
    {
        if(animator == null || !animator.isActiveAndEnabled)
        {
            return;
        }

        switch (troopState)
        {
            case (int)TroopState.Idle:
                animator.SetBool(HashedParameters.B_MOVING, false);
                break;
            case (int)TroopState.Moving:
            case (int)TroopState.Chasing:
                animator.SetBool(HashedParameters.B_MOVING, true);
                break;
            case (int)TroopState.Attacking:
                animator.SetInteger(HashedParameters.I_WEAPON, id_WeaponCloseCombat);
                break;
            case (int)TroopState.Torpedo:
                animator.SetInteger(HashedParameters.I_WEAPON, id_WeaponTorpedo);
                break;
            case (int)TroopState.Call:
                animator.SetInteger(HashedParameters.I_WEAPON, id_WeaponNone);
                break;
            case (int)TroopState.Dying:
                animator.SetBool(HashedParameters.B_ALIVE, false);
                break;
        }

        // The attack flag stays on while the torpedo charges (Torpedo) and fires (WaitingEndOfAttack).
        if (troopState == (int)TroopState.Attacking || troopState == (int)TroopState.WaitingEndOfAttack || troopState == (int)TroopState.Torpedo)
        {
            animator.SetBool(HashedParameters.B_ATTACK, true);
        }
        else
        {
            animator.SetBool(HashedParameters.B_ATTACK, false);
        }

        if(changedState_)
        {
            // The calling flag is written only on a state change.
            animator.SetBool(HashedParameters.B_CALLING, troopState == (int)TroopState.Call);
        }

        // Coming back from Limbo restores the alive flag.
        if (previousState == (int)TroopState.Limbo)        
        {
            animator.SetBool(HashedParameters.B_ALIVE, true);
        }   
    }

    public override void UpdateCustom(float deltaTime, float timeScale)
    {
        base.UpdateCustom(deltaTime, timeScale);
        switch (troopState)
        {
            case (int)TroopState.Idle:
                Idle();
                break;
            case (int)TroopState.Moving:
            case (int)TroopState.Chasing:
                Moving();
                break;
            case (int)TroopState.Attacking:
                Attacking();
                break;
            case (int)TroopState.Torpedo:
                Torpedoing();
                break;
            case (int)TroopState.Call:
                CallReinforcements();
                break;
            case (int)TroopState.Dying:
                break;
        }
    }

    protected void Idle()
    {
        if(movementTarget != null)
        {
            troopState = (int)TroopState.Moving;
            return;
        }

        movementTarget = null;
        if(changedState)
        {
            // On entry, the idle timer is set to secondsIdle and movement stops.
            targetStateTime = secondsIdle;
            StopMoving(false);
        }

        if(timeInState > targetStateTime)
        {
            // When idle time runs out, it walks 10 units left or right with equal chance and stops
            // on arrival through callOnArrive.
            if(seek != null)
            {
                if(UnityEngine.Random.value < 0.5f)
                {
                    seek.targetPos = transform.position + Vector3.left * 10.0f;
                }
                else
                {
                    seek.targetPos = transform.position + Vector3.right * 10.0f;
                }

                seek.target = null;
                seek.callOnArrive = StopMoving;
            }
            troopState = (int)TroopState.Moving;
        }

        // Checked every idle frame, so a due call or torpedo overrides the Moving state set
        // just above.
        float curTime = InGameTime.time;
        if (curTime - timeLastCall > secondsBetweenCalls)
        {
            troopState = (int)TroopState.Call;
        }
        else if (curTime - lastSlashTime > secondsBetweenSlashes)
        {
            troopState = (int)TroopState.Torpedo;
        }
    }

    protected void Moving()
    {
        if(changedState || agent.isStopped)
        {
            // On entry, or whenever the agent has stopped, the timer resets to activityTime and a
            // target is chosen.
            targetStateTime = activityTime;
            SelectTarget();
            agent.Play();
        }

        float curTime = InGameTime.time;
        // Once activityTime runs out, it calls, torpedoes or idles, in that priority; before that,
        // a due cooldown cuts the activity short. For example, with the defaults, 7 seconds after
        // start the torpedo cooldown of 6 has passed but the call cooldown of 20 has not, so
        // Torpedo is chosen.
        if (timeInState > targetStateTime)
        {
            if(curTime - timeLastCall > secondsBetweenCalls)
            {
                troopState = (int)TroopState.Call;
            }
            else if (curTime - lastSlashTime > secondsBetweenSlashes)
            {
                troopState = (int)TroopState.Torpedo;
            }
            else
            {
                troopState = (int)TroopState.Idle;
                movementTarget = null;
            }
        }
        else if (curTime - timeLastCall > secondsBetweenCalls)
        {
            troopState = (int)TroopState.Call;
            return;
        }
        else if (curTime - lastSlashTime > secondsBetweenSlashes)
        {
            troopState = (int)TroopState.Torpedo;
            return;
        }
    }

    protected void Attacking()
    {
        if(shouldCleanUp)
        {
            // During cleanup, if the hit weapon still has targets, the attack restarts: the state
            // is set to Attacking again and the timer resets. If that set previousState to
            // Attacking, the earlier previousState is restored and changedState is forced, so the
            // entry code runs again. Otherwise the current weapon makes its last attack.
            if (troopState != (int)TroopState.Call && troopState != (int)TroopState.Torpedo
                && troopState != (int)TroopState.Dying && hitWeapon != null && hitWeapon.HasTargetsAvailable(true))
            {
                int lastState = previousState;
                troopState = (int)TroopState.Attacking;
                timeInState = 0;

                if(previousState == (int)TroopState.Attacking)
                {
                    previousState = lastState;
                    changedState = true;
                }
                
                return;
            }

            if(currentWeapon != null)
            {
                currentWeapon.PerformLastAttack();
            }

            return;
        }

        if(changedState)
        {
            // On entry, the hit weapon becomes current, the troop stops and starts a continuous
            // attack. With no hit weapon it goes back to chasing.
            currentWeapon = hitWeapon;
            StopMoving(false);
            animator.SetInteger(HashedParameters.I_WEAPON, id_WeaponCloseCombat);

            if (currentWeapon != null)
            {
                lastStateCall = Attacking;
                weapon.AttackContinuous();
            }
            else
            {
                troopState = (int)TroopState.Chasing;
                return;
            }
        }
    }

    protected void CallReinforcements()
    {
        if (shouldCleanUp)
        {
            // When leaving the call, the deflector is switched off, the scream parameter is set to
            // 1 and the interference sound stops.
            if (deflectorDR != null)
            {
                deflectorDR.enabled = false;
            }

            screamParam.SetValue(1.0f);
            interferenceEvent.Stop();

            return;
        }

        if (changedState)
        {
            // On entry, the troop stops, turns on the deflector, starts the next wave on every
            // non-null generator in the room and starts both sounds.
            lastStateCall = CallReinforcements;
            StopMoving(false);
            if(deflectorDR != null)
            {
                deflectorDR.enabled = true;
            }
            for(int i = 0; i < enemyGenerators.Length; i++)
            {
                EnemyGenerator generator = enemyGenerators[i];
                if(generator != null)
                {
                    generator.StartNextWave();
                }
            }

            interferenceEvent.Start();
            screamEvent.Start();
            screamParam.SetValue(0.0f);
        }

        // After secondsCalling, the call clock restarts and the troop moves on. With the defaults,
        // the next call can come 20 seconds after this one ends.
        if(timeInState > secondsCalling)
        {
            timeLastCall = InGameTime.time;
            troopState = (int)TroopState.Moving;
        }
    }

    protected void Torpedoing()
    {
        if (shouldCleanUp)
        {
            // Leaving the state restarts the torpedo cooldown.
            lastSlashTime = InGameTime.time;
            return;
        }

        if (changedState)
        {
            // Swapping in the torpedo stops the hit weapon through the currentWeapon setter. With
            // no torpedo, the troop returns to Idle.
            currentWeapon = torpedoWeapon;
            if(currentWeapon == null)
            {
                troopState = (int)TroopState.Idle;
                return;
            }

            animator.SetInteger(HashedParameters.I_WEAPON, id_WeaponTorpedo);
            currentWeapon.enabled = true;
            lastStateCall = Torpedoing;
            StopMoving(false);

            if (army != null)
            {
                // A random living enemy becomes the tracked target. If none is alive, enemyTracked
                // keeps its previous value.
                Army enemyArmy = Army.GetOpposingArmy(army.teamID);
                List<Damageable> aliveDamageables = enemyArmy.damageablesAliveList;

                if (aliveDamageables.Count > 0)
                {
                    Damageable victim = aliveDamageables[UnityEngine.Random.Range(0, aliveDamageables.Count)];
                    if (victim != null)
                    {
                        enemyTracked = victim.transform;
                    }
                }
            }

            if (enemyTracked != null)
            {
                PlaceTorpedoMuzzle();
            }
        }

        // Without a tracked enemy or a torpedo, it goes back to moving.
        if (enemyTracked == null || torpedoWeapon == null)
        {
            troopState = (int)TroopState.Moving;
            return;
        }

        // The muzzle follows the enemy only during the tracking time, then stays so players can dodge.
        if (timeInState < torpedoTrackingTime)
        {
            PlaceTorpedoMuzzle();
        }

        if (currentWeapon != null)
        {
            // chargeTime follows the time spent in the state. Once that passes timeToCharge, the
            // torpedo fires once with the full charge and the state moves to WaitingEndOfAttack.
            currentWeapon.chargeTime = timeInState;
        }
        else
        {
            troopState = (int)TroopState.Moving;
            return;
        }

        if (timeInState > currentWeapon.timeToCharge)
        {
            troopState = (int)TroopState.WaitingEndOfAttack;
            currentWeapon.Attack(currentWeapon.timeToCharge);
        }
    }

    protected void PlaceTorpedoMuzzle()
    {
        if(torpedoMuzzle == null)
        {
            return;
        }
        Vector3 position = transform.position;
        Vector3 upVec = Vector3.up;
        if (enemyTracked != null)
        {
            // Casts 2 units down from 0.1 above the enemy onto groundLayerMask. On a hit, the
            // muzzle sits on the ground point aligned to its normal; otherwise it stays at this
            // troop's position pointing up.
            if (Physics2D.RaycastNonAlloc(enemyTracked.position + Vector3.up * 0.1f, -Vector2.up, hit, 2.0f, groundLayerMask.value) > 0)
            {
                position = hit[0].point;
                upVec = hit[0].normal;
            }
        }

        Vector3 scale = torpedoMuzzle.localScale;

        // The muzzle's x scale becomes negative when its point lies right of the troop and
        // positive otherwise, mirroring it horizontally.
        if (position.x > transform.position.x)
        {
            scale.x = -Mathf.Abs(scale.x);
        }
        else
        {
            scale.x = Mathf.Abs(scale.x);
        }
        
        torpedoMuzzle.position = position;
        torpedoMuzzle.up = upVec;
        torpedoMuzzle.localScale = scale;
    }

    public override void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets)
    {
        // Reports are ignored once the troop is finished, disabled or inactive.
        if(isFinished || !enabled || !gameObject.activeInHierarchy)
        {
            return;
        }

        if(troopState == (int)TroopState.Call || troopState == (int)TroopState.Torpedo)
        {
            // Doesn't change state to slash when is preparing a torpedo
            return;
        }

        // Detected targets switch back to the hit weapon and start an attack. With none, the
        // attack stops only if there is no weapon or it is firing continuously.
        if (numberOfTargets > 0)
        {
            currentWeapon = hitWeapon;
            animator.SetInteger(HashedParameters.I_WEAPON, id_WeaponCloseCombat);
            SetupAttack(targets, numberOfTargets);
        }
        else if (currentWeapon == null || currentWeapon.attackingContinuously)
        {
            StopAttack();
        }
    }

    protected override void DestroyTroop()
    {
        TroopManager.instance.DestroyTroop(this);
    }

    public void SetRoom(Room room_)
    {
        // Applies the same generator setup as Initialize, for a room assigned later; no wave is
        // started here.
        room = room_;
        if (room != null)
        {
            enemyGenerators = room.generators;
            for (int i = 0; i < enemyGenerators.Length; i++)
            {
                enemyGenerators[i].cycleWaves = true;
            }
        }
    }
}
