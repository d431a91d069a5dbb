/*
 * A boss troop that cycles between idling, walking, puking, shielding and calling reinforcements,
 * with UpdateCustom dispatching each frame on troopState to one handler per state. Each handler
 * uses the inherited changedState flag to run its setup once on entry and the shouldCleanUp flag
 * to undo it on exit. Hits to the body or to the shield pass through OnDamageDetected, which can
 * switch to Shield based on a one-second damage window. Calling starts the next wave on each room
 * generator and fires projectilesWeapon, whose shots are retargeted at a random player. Initialize
 * hooks the shield and projectile listeners and must run before these states behave fully.
 */
using UnityEngine;
using BitStrap;
using FMODUnity;
using System.Collections.Generic;
using GARNOVO.FMODExtensions;

public class FilthyFuhrer : Troop, IRoomModifier
{
    /// <summary>
    /// Weapon selected by Initialize and by Puke, fired continuously while puking.
    /// </summary>
    public Weapon pukeWeapon = null;
    public float secondsPuking = 2f;

    public float secondsCalling = 3f;
    public ProjectilesWeapon projectilesWeapon = null;
    [SerializeField]
    protected Room room = null;
    /// <summary>
    /// Starts empty so the generator loop in CallReinforcements does nothing when no room is
    /// assigned.
    /// </summary>
    protected EnemyGenerator[] enemyGenerators = new EnemyGenerator[0];

    public Collider2D shieldCollider = null;
    public Damageable shieldDamageable = null;
    public float damagePerSecondForShielding = 30f;
    public float secondsShieldingAfterDamage = 4f;
    public float maxSecondsShielding = 20f;
    public float minSecondsBetweenShields = 5f;
    /// <summary>
    /// Recent body hits as (time, amount) pairs, trimmed to the last second by
    /// ReceivedEnoughDamageToShield.
    /// </summary>
    protected Queue<Pair<float, int>> damagesReceived = new Queue<Pair<float, int>>(5);
    protected int currentDamageOnShield = 0;
    /// <summary>
    /// Set when the Shield state is left, so a new shield waits minSecondsBetweenShields from then.
    /// </summary>
    protected float lastShieldTime = 0f;
    /// <summary>
    /// Set on entering Shield, so the shield ends no later than maxSecondsShielding after it began,
    /// however often hits extend it.
    /// </summary>
    protected float firstShieldTime = 0f;

    public float minSecondsBetweenCalls = 20f;
    /// <summary>
    /// Set in Initialize and at the end of each call, so the first call comes only after
    /// minSecondsBetweenCalls.
    /// </summary>
    protected float timeLastCall = 0f;

    public float secondsWalking = 5f;
    public float secondsIdle = 2f;
    public float minDistanceToWalls = 1f;
    public LayerMask obstaclesMask;
    /// <summary>
    /// One slot is enough because Moving only checks whether any wall was hit.
    /// </summary>
    protected RaycastHit2D[] wallHits = new RaycastHit2D[1];

    [SerializeField]
    protected FMODEventWrapper screamEvent;
    protected FMODParameterWrapper screamParam;

    /// <summary>
    /// Stops the old weapon's attack before swapping, and ignores assigning the weapon already
    /// held; the state handlers assign weapon directly and skip this.
    /// </summary>
    public Weapon currentWeapon
    {
        get
        {
            return weapon;
        }
        set
        {
            if (weapon == value)
            {
                return;
            }

            if (weapon)
            {
                weapon.StopAttack();
            }

            weapon = value;
        }
    }

    protected override void Start()
    {
        if (damageable != null)
        {
            damageable.listenersDamage += OnTroopDamaged;
        }

        screamEvent.Initialize(transform);
        // The "Time" parameter is set to 0 when a call starts and to 1 when it ends.
        screamParam = screamEvent.GetParameter("Time");

        base.Start();
    }

    /// <summary>
    /// Runs once, guarded by isInitialized; the shield collider stays off until the Shield state
    /// turns it on.
    /// </summary>
    public override void Initialize()
    {
        if (isInitialized)
        {
            return;
        }

        weapon = pukeWeapon;

        timeLastCall = InGameTime.time;

        if (shieldCollider != null)
        {
            shieldCollider.enabled = false;
        }

        if (shieldDamageable != null)
        {
            shieldDamageable.listenersDamage += OnShieldDamaged;
        }

        if (projectilesWeapon != null)
        {
            projectilesWeapon.shotListeners += ProjectileShotEvent;
            projectilesWeapon.attackerAnimator = animator;
        }

        if (pukeWeapon != null)
        {
            pukeWeapon.attackerAnimator = animator;
        }

        if (room != null)
        {
            enemyGenerators = room.generators;

            // Generators are set to cycle waves, so each call can keep starting another wave.
            for (int i = 0; i < enemyGenerators.Length; i++)
            {
                enemyGenerators[i].cycleWaves = true;
            }
        }

        base.Initialize();
    }

    protected void OnDisable()
    {
        if (screamEvent != null) screamEvent.Stop();
    }

    protected override void OnDestroy()
    {
        if (projectilesWeapon != null)
        {
            projectilesWeapon.shotListeners -= ProjectileShotEvent;
        }

        if (shieldDamageable != null)
        {
            shieldDamageable.listenersDamage -= OnShieldDamaged;
        }

        if (damageable != null)
        {
            damageable.listenersDamage -= OnTroopDamaged;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Action states leave B_MOVING unchanged, and the three action bools are rewritten only when
    /// the state changes, so at most one of them is true. Coming out of Limbo sets B_ALIVE again.
    /// </summary>
    protected override void UpdateAnimator(bool changedState_ = false)
    {
        if (animator == null || !animator.isActiveAndEnabled)
        {
            return;
        }

        switch (troopState)
        {
            case TroopState.Idle:
                {
                    animator.SetBool(HashedParameters.B_MOVING, false);
                }
                break;
            case TroopState.Moving:
            case TroopState.Chasing:
                {
                    animator.SetBool(HashedParameters.B_MOVING, true);
                }
                break;
            case TroopState.Attacking:
            case TroopState.Call:
            case TroopState.Shield:
            case TroopState.Puke:
                break;
            case TroopState.Dying:
                {
                    animator.SetBool(HashedParameters.B_ALIVE, false);
                }
                break;
            default:
                break;
        }

        if (changedState_)
        {
            animator.SetBool(HashedParameters.B_PUKING, troopState == TroopState.Puke);
            animator.SetBool(HashedParameters.B_CALLING, troopState == TroopState.Call);
            animator.SetBool(HashedParameters.B_SHIELDING, troopState == TroopState.Shield);
        }

        if (previousState == TroopState.Limbo)
        {
            animator.SetBool(HashedParameters.B_ALIVE, true);
        }
    }

    public override void UpdateCustom(float deltaTime, float timeScale)
    {
        base.UpdateCustom(deltaTime, timeScale);

        switch (troopState)
        {
            case TroopState.Idle:
                Idle();
                break;
            case TroopState.Chasing:
            case TroopState.Moving:
                Moving();
                break;
            case TroopState.Puke:
                Puke();
                break;
            case TroopState.Shield:
                Shield();
                break;
            case TroopState.Call:
                CallReinforcements();
                break;
            case TroopState.Dying:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// With no movement target, waits secondsIdle and then walks to a point 10 units left or right,
    /// each with even odds.
    /// </summary>
    protected void Idle()
    {
        if (movementTarget != null)
        {
            troopState = TroopState.Moving;
        }
        else
        {
            movementTarget = null;

            if (changedState)
            {
                targetStateTime = secondsIdle;

                StopMoving(false);
            }

            if (timeInState > targetStateTime)
            {
                if (seek != null)
                {
                    if (Random.value < 0.5f)
                    {
                        seek.targetPos = transform.position + Vector3.left * 10f;
                    }
                    else
                    {
                        seek.targetPos = transform.position + Vector3.right * 10f;
                    }
                    seek.target = null;
                    seek.callOnArrive = StopMoving;
                }

                troopState = TroopState.Moving;
            }

            // Checked after the walk choice, so an elapsed call cooldown overrides Moving with
            // Call in the same frame.
            if ((InGameTime.time - timeLastCall) > minSecondsBetweenCalls)
            {
                troopState = TroopState.Call;
            }
        }
    }

    /// <summary>
    /// Restarts the agent on entry and whenever it has stopped, such as after seek arrival calls
    /// StopMoving, and resets the walk time each time.
    /// </summary>
    protected void Moving()
    {
        if (changedState || agent.isStopped)
        {
            targetStateTime = secondsWalking;
            agent.Play();
        }

        // When walking time runs out, calls if the cooldown has elapsed, otherwise goes idle and
        // clears the target.
        if (timeInState > targetStateTime)
        {
            if ((InGameTime.time - timeLastCall) > minSecondsBetweenCalls)
            {
                troopState = TroopState.Call;
            }
            else
            {
                troopState = TroopState.Idle;
                movementTarget = null;
            }
        }
        else
        {
            if ((InGameTime.time - timeLastCall) > minSecondsBetweenCalls)
            {
                troopState = TroopState.Call;
            }

            // The ray starts half a unit above the pivot and points along -transform.right, the
            // side SetupAttack turns toward a target.
            if (Physics2D.RaycastNonAlloc(transform.position + Vector3.up * 0.5f, -transform.right, wallHits, minDistanceToWalls, obstaclesMask) > 0 &&
                seek != null)
            {
                // Reverses the walk away from the current seek point: at x=0 with the point at
                // x=-10, the new point is x=+10.
                seek.targetPos = transform.position + (transform.position - seek.targetPos).normalized * 10f;
                seek.target = null;
                seek.callOnArrive = StopMoving;
            }
        }
    }

    /// <summary>
    /// On exit, stops the puke weapon. On entry, halts, selects pukeWeapon and attacks
    /// continuously; after secondsPuking, returns to Idle.
    /// </summary>
    protected void Puke()
    {
        if (shouldCleanUp)
        {
            if (pukeWeapon != null)
            {
                pukeWeapon.StopAttack();
            }
        }
        else
        {
            if (changedState)
            {
                lastStateCall = Puke;

                StopMoving(false);

                weapon = pukeWeapon;

                if (weapon != null)
                {
                    weapon.AttackContinuous();
                }
            }

            if (timeInState > secondsPuking)
            {
                troopState = TroopState.Idle;
            }
        }
    }

    /// <summary>
    /// On exit, records lastShieldTime for the cooldown and disables the shield collider. The
    /// shield ends secondsShieldingAfterDamage after the last reset of timeInState, and
    /// OnDamageDetected resets it on each qualifying hit. Example: a hit 3 s in keeps the shield up
    /// 4 more seconds, but never past 20 s from firstShieldTime.
    /// </summary>
    protected void Shield()
    {
        if (shouldCleanUp)
        {
            lastShieldTime = InGameTime.time;

            if (shieldCollider != null)
            {
                shieldCollider.enabled = false;
            }
        }
        else
        {
            if (changedState)
            {
                lastStateCall = Shield;

                StopMoving(false);

                if (shieldCollider != null)
                {
                    shieldCollider.enabled = true;
                }

                firstShieldTime = InGameTime.time;
            }

            if (timeInState > secondsShieldingAfterDamage || (InGameTime.time > firstShieldTime + maxSecondsShielding))
            {
                troopState = TroopState.Idle;
            }
        }
    }

    /// <summary>
    /// On entry, halts, starts the next wave on each non-null generator, fires projectilesWeapon
    /// and starts the scream. On exit, stops the weapon and sets the scream parameter to 1.
    /// </summary>
    protected void CallReinforcements()
    {
        if (shouldCleanUp)
        {
            if (projectilesWeapon != null)
            {
                projectilesWeapon.StopAttack();
            }
            screamParam.SetValue(1.0f);
        }
        else
        {
            if (changedState)
            {
                lastStateCall = CallReinforcements;

                StopMoving(false);

                for (int i = 0; i < enemyGenerators.Length; i++)
                {
                    EnemyGenerator generator = enemyGenerators[i];

                    if (generator != null)
                    {
                        generator.StartNextWave();
                    }
                }

                weapon = projectilesWeapon;

                if (weapon != null)
                {
                    weapon.AttackContinuous();
                }

                screamEvent.Start(false);
                screamParam.SetValue(0f);
            }

            if (timeInState > secondsCalling)
            {
                // The cooldown counts from the end of the call, not its start.
                timeLastCall = InGameTime.time;

                troopState = TroopState.Idle;
            }
        }
    }

    /// <summary>
    /// Ignored once finished, disabled or inactive, and when no targets were found.
    /// </summary>
    public override void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets)
    {
        if (isFinished || !enabled || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (numberOfTargets > 0)
        {
            SetupAttack(targets, numberOfTargets);
        }
    }

    /// <summary>
    /// Only Idle or Moving can start a puke, so other actions are never interrupted.
    /// </summary>
    protected override void SetupAttack(Damageable[] targets, int targetsDetected)
    {
        switch (troopState)
        {
            case TroopState.Idle:
            case TroopState.Moving:
                break;
            default:
                {
                    return;
                }
        }

        // A positive dot means targets[0] lies on the +right side, so flipping brings the -right
        // side toward it.
        if (Vector3.Dot(transform.right, targets[0].transform.position - transform.position) > 0f)
        {
            transform.right *= -1f;
        }

        troopState = TroopState.Puke;
    }

    /// <summary>
    /// Only chasing projectiles are retargeted, each at a random player. If that player has no
    /// damageable or is dead, it takes the first player whose damageable differs from the weapon's
    /// own target.
    /// </summary>
    private void ProjectileShotEvent(Projectile projectile, Damageable target, float chargedRatio, Vector3 direction)
    {
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        int numberOfPlayers = players.Length;

        if (players.Length == 0)
        {
            return;
        }

        ChasingProjectileInterface chasingProjectileInterface = projectile as ChasingProjectileInterface;

        if (chasingProjectileInterface == null)
        {
            return;
        }

        PlayerActionManager firstPlayer = players[Random.Range(0, numberOfPlayers)];

        if (firstPlayer.damageable == null || firstPlayer.damageable.isDead)
        {
            for (int i = 0; i < numberOfPlayers; i++)
            {
                if (players[i].damageable != target)
                {
                    firstPlayer = players[i];
                    break;
                }
            }
        }

        chasingProjectileInterface.SetTarget(firstPlayer.transform);
    }

    override protected void DestroyTroop()
    {
        // Removal goes through TroopManager, which receives -1f.
        TroopManager.instance.DestroyTroop(this, -1f);
    }

    protected void OnTroopDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
    {
        OnDamageDetected(amount, impactPoint, damageDirection);
    }

    private void OnShieldDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
    {
        OnDamageDetected(amount, impactPoint, damageDirection, true);
    }

    /// <summary>
    /// Only Moving, Idle and Shield react to damage. Shield hits always count, while body hits must
    /// pass the damage threshold, and both wait for the shield cooldown.
    /// </summary>
    private void OnDamageDetected(int amount, Vector3 impactPoint, Vector3 damageDirection, bool forceShield = false)
    {
        switch (troopState)
        {
            case TroopState.Moving:
            case TroopState.Idle:
            case TroopState.Shield:
                break;
            default:
                return;
        }

        bool impactFromFront = Vector3.Dot(transform.right, damageDirection) > 0;

        // A hit from the front while shielding turns the troop and sets Idle, but the code below
        // can put it straight back into Shield on that same hit.
        if (troopState == TroopState.Shield)
        {
            if (impactFromFront)
            {
                transform.right *= -1f;
                troopState = TroopState.Idle;
            }

            if (timeInState > maxSecondsShielding)
            {
                troopState = TroopState.Idle;
                return;
            }
        }

        if (InGameTime.time < lastShieldTime + minSecondsBetweenShields)
        {
            return;
        }

        // Resetting timeInState restarts the secondsShieldingAfterDamage window, which is how
        // repeated hits extend a shield.
        if (forceShield || ReceivedEnoughDamageToShield(amount))
        {
            if (impactFromFront)
            {
                transform.right *= -1f;
            }

            troopState = TroopState.Shield;
            timeInState = 0f;
        }
    }

    /// <summary>
    /// A single hit above the threshold returns true at once without being recorded. Otherwise hits
    /// older than one second are dropped, this hit is queued, and at least two queued hits must sum
    /// to the threshold. With a threshold of 30, hits of 20 at t=0.0 and 15 at t=0.6 sum to 35,
    /// which is true. If the second hit comes at t=1.2, the first is dropped and 15 is false. A
    /// lone hit of exactly 30 is false.
    /// </summary>
    private bool ReceivedEnoughDamageToShield(int amount)
    {
        if (amount > damagePerSecondForShielding)
        {
            return true;
        }

        float now = InGameTime.time - 1f;
        while (damagesReceived.Count > 0)
        {
            if (damagesReceived.Peek().First >= now)
            {
                break;
            }

            damagesReceived.Dequeue();
        }
        damagesReceived.Enqueue(new Pair<float, int>(now + 1f, amount));

        if (damagesReceived.Count == 1)
        {
            return false;
        }

        int sum = 0;
        foreach (Pair<float, int> damage in damagesReceived)
        {
            sum += damage.Second;
        }

        return sum >= damagePerSecondForShielding;
    }

    /// <summary>
    /// Applies the same generator setup as Initialize, so a room can be assigned after spawning;
    /// the previous room's generators keep cycleWaves set.
    /// </summary>
    public void SetRoom(Room room_)
    {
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
