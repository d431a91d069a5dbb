/*
 * Runs a multi-stage boss enemy as a finite state machine whose states are the methods below,
 * ticked once per frame by UpdateCustom. Each state picks a weapon, sets the animator's weapon
 * integer and starts an attack. The return to idle comes from OnWeaponAnimationEnded or from the
 * state's own exit checks. When SteppedDamageable reports a health step, InitializeNextStage
 * rebuilds the machine with that stage's states, animator override, idle sound and collider. The
 * slide, laser and tentacle states share the target fields (targetPoint, enemyTracked,
 * enemyOffset) between their loading and active phases.
 */
using UnityEngine;
using System.Collections.Generic;
using GARNOVO.FMODExtensions;
using GARNOVO;
using GARNOVO.Math;

public class FinalBoss : Troop, IRoomModifier
{
    #region EDITOR
    [SerializeField]
#pragma warning disable 0649
    protected new Collider2D collider;

    [Header("Weapons")]

    [Header("Close combat weapon (1st phase)")]
    [SerializeField]
    protected Weapon closeCombatWeapon;

    [Header("Drop weapon (2nd phase)")]
    [SerializeField]
    protected Weapon dropWeapon;

    [Header("Direct projectiles weapon")]
    [SerializeField]
    private RangedWeapon projectilesWeapon;

    [Header("Air strike weapon")]
    [SerializeField]
    protected Weapon airStrikeWeapon;

    [Header("Tentacle weapon")]
    [SerializeField]
    protected HookWeapon tentacleWeapon;
    /// <summary>
    /// Bounds for the tentacle target's horizontal distance from the tentacle weapon;
    /// TentacleTargetInsideRange compares the absolute x against this.
    /// </summary>
    [SerializeField]
    protected NumericPair rangeLimit;
    /// <summary>
    /// Bounds for the target's signed vertical offset from the tentacle weapon, so a target above
    /// can be accepted while one equally far below is not.
    /// </summary>
    [SerializeField]
    protected NumericPair heightLimit;

    [Header("Key positions")]
    [SerializeField]
    protected Transform[] standingPositions = new Transform[0];
    /// <summary>
    /// Impulse per unit of distance used by OnWeaponWillDamageTarget. It is negative, so the push
    /// runs against the tentacle's right vector, back toward the weapon that is aimed at the
    /// target.
    /// </summary>
    [SerializeField]
    protected float attractForcePerUnit = -5;

    [Header("Slide attack")]
    [SerializeField]
    protected Weapon slideWeapon;
    [SerializeField]
    protected FMODEventWrapper slideEvent;
    [SerializeField]
    protected FMODParameterWrapper slideParameter;
    [Tooltip("Sliding seconds between slides")]
    [SerializeField]
    protected float timeBetweenSlides = 45;
    [Tooltip("Sliding speed till the other position")]
    [SerializeField]
    protected float slideSpeed = 10;
    /// <summary>
    /// In-game time when the last slide started; Idle starts a new slide once timeBetweenSlides has
    /// passed since this value.
    /// </summary>
    protected float lastSlideTime;

    [Header("Laser weapon")]
    [SerializeField]
    protected LaserShotWeapon laserWeapon;
    /// <summary>
    /// Cached by Initialize so the laser states do not fetch the transform every frame.
    /// </summary>
    protected Transform laserWeaponTransform;
    /// <summary>
    /// Target chosen when the laser or tentacle attack begins; the active phase keeps aiming at it
    /// and goes back to idle if it becomes null.
    /// </summary>
    protected Transform enemyTracked;
    /// <summary>
    /// Collider offset of the tracked target, added to its position so aiming points at the
    /// collider rather than the transform origin.
    /// </summary>
    protected Vector3 enemyOffset;
    [SerializeField]
    protected float laserFollowSpeed = 1;

    [Header("Behaviour")]
    [SerializeField]
    private float minimumIdleTime = 2;
    [Tooltip("Seconds chasing and moving along the room")]
    [SerializeField]
    private float activityTime = 10;

    [Header("Stages (health, animators...)")]
    protected FMODEventWrapper idleEvent;
    protected SteppedDamageable steppedDamageable;

    [SerializeField]
    protected AnimatorOverrideController firstStageController;
    [SerializeField]
    protected FMODEventWrapper firstStageIdleEvent;
    [SerializeField]
    protected FMODEventWrapper firstStageDieEvent;

    [SerializeField]
    protected AnimatorOverrideController secondStageController;
    [SerializeField]
    protected FMODEventWrapper secondStageIdleEvent;
    [SerializeField]
    protected Collider2D secondStageCollider;

    [SerializeField]
    protected AnimatorOverrideController lastStageController;
    [SerializeField]
    protected Collider2D lastStageCollider;
    #endregion EDITOR

    protected Room room;
    protected EnemyGenerator[] enemyGenerators = new EnemyGenerator[0];

    /// <summary>
    /// Standing position the next or current slide moves to, also the spot SetRoom places the boss
    /// at.
    /// </summary>
    protected Transform targetPoint;
    protected int currentStandingIndex;

    /// <summary>
    /// State ids registered with fsm. Drop and the dying safeguard reuse the numbers 9 and 10 of
    /// the two slide states, which works only because the stage-two machine registers no slide
    /// states.
    /// </summary>
    protected const int State_Idle = 0;
    protected const int State_Dying = 1;
    protected const int State_Att_CloseCombat = 2;
    protected const int State_Att_AirStrike = 3;
    protected const int State_Att_Projectiles = 4;
    protected const int State_Att_Laser_Loading = 5;
    protected const int State_Att_Laser = 6;
    protected const int State_Att_Tentacle = 7;
    protected const int State_Att_Tentacle_Hold = 8;
    protected const int State_Att_Slide_Loading = 9;
    protected const int State_Att_Slide = 10;
    protected const int State_Att_Drop = 9;
    protected const int State_DyingSafeguard = 10;
    protected FSM fsm;

    /// <summary>
    /// These ids match the integers the states write to the animator's weapon parameter, for
    /// example 4 for the tentacle and 7 for drop.
    /// </summary>
    protected const int id_WeaponNone = 0;
    protected const int id_CloseCombatWeapon = 1;
    protected const int id_AirStrikeWeapon = 2;
    protected const int id_ProjectilesWeapon = 3;
    protected const int id_TentacleWeapon = 4;
    protected const int id_SlideWeapon = 5;
    protected const int id_LaserWeapon = 6;
    protected const int id_DropWeapon = 7;

    public Weapon currentWeapon
    { get
        {
            return weapon;
        }
        // Stops the previous weapon before switching. Assigning the weapon already in use does
        // nothing, so AttTentacle_Hold can reassign the tentacle without cutting its attack.
        set
        {
            if (weapon == value)
            {
                return;
            }
            if (weapon != null)
            {
                weapon.StopAttack();
            }
            weapon = value;
        }
    }

    #region Heredity
    /// <summary>
    /// Looks up the stepped health component, then subscribes to its step changes and to the
    /// tentacle's damage hook; OnDestroy undoes both. The slide sound's parameter is fetched by
    /// name here, so the slide states can set it later.
    /// </summary>
    protected override void Start()
    {
        if (steppedDamageable == null)
        {
            steppedDamageable = damageable as SteppedDamageable;
        }

        if (steppedDamageable != null)
        {
            steppedDamageable.stepListeners += OnHealthStepDone;
        }
        if (tentacleWeapon != null)
        {
            tentacleWeapon.willDamageListeners += OnWeaponWillDamageTarget;
        }

        slideEvent.Initialize(transform);
        slideParameter = slideEvent.GetParameter("TR_Generic");
        firstStageIdleEvent.Initialize(transform);
        firstStageDieEvent.Initialize(transform);
        secondStageIdleEvent.Initialize(transform);
        base.Start();
    }

    /// <summary>
    /// Runs once, guarded by isInitialized. It wires all seven weapons to this boss as delegate,
    /// attacker and animator source before InitializeNextStage builds the machine, because the
    /// states start attacks through these references.
    /// </summary>
    public override void Initialize()
    {
        if (isInitialized)
        {
            return;
        }

        if (steppedDamageable == null)
        {
            steppedDamageable = damageable as SteppedDamageable;
        }
        laserWeaponTransform = laserWeapon.transform;

        #region Weapons: setup
        airStrikeWeapon.weaponDelegate = this;
        slideWeapon.weaponDelegate = this;
        projectilesWeapon.weaponDelegate = this;
        closeCombatWeapon.weaponDelegate = this;
        tentacleWeapon.weaponDelegate = this;
        laserWeapon.weaponDelegate = this;
        dropWeapon.weaponDelegate = this;

        airStrikeWeapon.attacker = transform;
        slideWeapon.attacker = transform;
        closeCombatWeapon.attacker = transform;
        projectilesWeapon.attacker = transform;
        tentacleWeapon.attacker = transform;
        laserWeapon.attacker = transform;
        dropWeapon.attacker = transform;

        airStrikeWeapon.attackerAnimator = animator;
        projectilesWeapon.attackerAnimator = animator;
        slideWeapon.attackerAnimator = animator;
        closeCombatWeapon.attackerAnimator = animator;
        laserWeapon.attackerAnimator = animator;
        tentacleWeapon.attackerAnimator = animator;
        dropWeapon.attackerAnimator = animator;
        #endregion Weapons: setup

        InitializeNextStage();

        // Reapplies any room set before initialization, which fills the standing positions and
        // snaps the boss to one of them.
        SetRoom(room);

        base.Initialize();

        StopMoving();

        changedState = false;
    }

    protected override void OnDestroy()
    {
        if (steppedDamageable != null)
        {
            steppedDamageable.stepListeners -= OnHealthStepDone;
        }
        if (tentacleWeapon != null)
        {
            tentacleWeapon.willDamageListeners -= OnWeaponWillDamageTarget;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Silences the slide and idle sounds so they do not keep playing while the object is inactive.
    /// </summary>
    protected void OnDisable()
    {
        if (slideEvent != null)
        {
            slideEvent.Stop();
        }
        if (idleEvent != null)
        {
            idleEvent.Stop();
        }
    }

    protected override void UpdateAnimator(bool changedState_ = false)
    {
        //Animations are set in the states functions
        return;
    }

    /// <summary>
    /// Ticks the state machine, then scales the navigation agent and the animator by timeScale so
    /// movement and animation slow down with game time.
    /// </summary>
    public override void UpdateCustom(float deltaTime, float timeScale)
    {
        fsm.Update(deltaTime);

        if (agent != null)
        {
            agent.timeScale = timeScale;
        }
        if (animator != null)
        {
            animator.speed = timeScale;
        }
    }
    #endregion Heredity

    #region FSM
    /// <summary>
    /// First-stage idle. On the entry frame it only resets the weapon, faces the players and starts
    /// the idle sound. After that it chooses the next attack in a fixed priority. Close combat can
    /// interrupt at any moment, but every other attack waits until minimumIdleTime has passed.
    /// </summary>
    private void Idle(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            if (currentWeapon != null)
            {
                currentWeapon.StopAttack();
            }
            animator.SetInteger(HashedParameters.I_WEAPON, 0);

            LookAtPlayers2D();

            if (idleEvent != null)
            {
                idleEvent.Start(false);
            }
            return;
        }

        if (idleEvent != null)
        {
            idleEvent.UpdatePosition();
        }

        // A negative timeInState takes the cleanup path: the idle sound stops and the boss turns
        // toward the players without choosing an attack.
        if (timeInState < 0)
        {
            if (idleEvent != null)
            {
                idleEvent.Stop();
            }
            LookAtPlayers2D();
            return;
        }

        if (closeCombatWeapon.isReady
            && closeCombatWeapon.HasTargetsInRange(false))
        {
            fsm.TransitionTo(State_Att_CloseCombat);
            return;
        }

        if (timeInState < minimumIdleTime)
        {
            return;
        }

        // Example: with lastSlideTime 100 and timeBetweenSlides 45, a slide becomes possible once
        // InGameTime.time passes 145. It outranks every ranged attack.
        if (lastSlideTime + timeBetweenSlides < InGameTime.time)
        {
            fsm.TransitionTo(State_Att_Slide_Loading);
            return;
        }
        if (airStrikeWeapon.isReady)
        {
            fsm.TransitionTo(State_Att_AirStrike);
            return;
        }
        if (projectilesWeapon.isReady)
        {
            fsm.TransitionTo(State_Att_Projectiles);
            return;
        }
        if (laserWeapon.isReady)
        {
            fsm.TransitionTo(State_Att_Laser_Loading);
            return;
        }
        if (tentacleWeapon.isReady)
        {
            fsm.TransitionTo(State_Att_Tentacle);
            return;
        }
    }

    /// <summary>
    /// Second-stage idle. It works like Idle but resumes movement and starts the drop weapon
    /// continuously on entry. It has no slide option, because the stage-two machine registers no
    /// slide states.
    /// </summary>
    private void IdleFloating(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            if (currentWeapon != null)
            {
                currentWeapon.StopAttack();
            }
            animator.SetInteger(HashedParameters.I_WEAPON, 0);
               ContinueMoving(false);

            LookAtPlayers2D();

            if (dropWeapon != null)
            {
                dropWeapon.AttackContinuous();
            }

            if (idleEvent != null)
            {
                idleEvent.Start(false);
            }
            return;
        }

        if (timeInState < 0)
        {
            if (idleEvent != null)
            {
                idleEvent.Stop();
            }
            LookAtPlayers2D();
            return;
        }

        if (closeCombatWeapon.isReady
            && closeCombatWeapon.HasTargetsInRange(false))
        {
            fsm.TransitionTo(State_Att_CloseCombat);
            return;
        }

        if (timeInState < minimumIdleTime)
        {
            return;
        }

        if (airStrikeWeapon.isReady)
        {
            fsm.TransitionTo(State_Att_AirStrike);
            return;
        }
        if (projectilesWeapon.isReady)
        {
            fsm.TransitionTo(State_Att_Projectiles);
            return;
        }
        if (laserWeapon.isReady)
        {
            fsm.TransitionTo(State_Att_Laser_Loading);
            return;
        }
        if (tentacleWeapon.isReady)
        {
            fsm.TransitionTo(State_Att_Tentacle);
            return;
        }
    }

    /// <summary>
    /// Stage-two holding state entered from CustomAnimationEvent after the stage-change animation;
    /// once more than one second has passed it hands over to the floating idle.
    /// </summary>
    private void DyingSafeguardTime(bool changedState, float timeInState, float deltaTime)
    {
        if (timeInState > 1)
        {
            fsm.TransitionTo(State_Idle);
        }
    }

    /// <summary>
    /// On entry, picks a random living enemy. The search starts at a random index and wraps around
    /// the list, stopping at the first non-null target that is not dead. The tentacle snaps toward
    /// that target and the attack is abandoned for idle if the target lies outside rangeLimit or
    /// heightLimit.
    /// </summary>
    private void AttTentacle(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            StopMoving(false);
            currentWeapon = tentacleWeapon;

            Army enemyArmy = army.enemyArmy;
            List<Damageable> damageables = enemyArmy.damageablesAliveList;
            Damageable target = null;
            int size = damageables.Count;
            if (size > 0)
            {
                // Example: with 4 enemies and a random start of 2, the checks visit indices 2, 3,
                // 0, 1.
                int randomIndex = Random.Range(0, size);
                for (int i = 0; i < size; i++)
                {
                    if (randomIndex >= size)
                    {
                        randomIndex = 0;
                    }

                    target = damageables[randomIndex];
                    if (target != null && !target.isDead)
                    {
                        break;
                    }

                    randomIndex++;
                }

                if (target != null)
                {
                    enemyTracked = target.transform;
                    UpdateEnemyBounds();

                    // A step of 360 * deltaTime radians is more than pi at normal frame rates, so
                    // the weapon faces the target almost at once.
                    AimAt(tentacleWeapon.transform,
                        enemyTracked,
                        360 * deltaTime,
                        enemyOffset);
                }
                if (!TentacleTargetInsideRange(enemyTracked))
                {
                    fsm.TransitionTo(State_Idle);
                    return;
                }
            }

            animator.SetInteger(HashedParameters.I_WEAPON, 4);
            tentacleWeapon.Attack(0);
        }

        if (enemyTracked != null)
        {
            AimAt(tentacleWeapon.transform,
                enemyTracked,
                360 * deltaTime,
                enemyOffset);
        }
        // Once the hook reports it is stuck, control moves to the hold state, which waits until
        // another callback moves the machine on.
        if (tentacleWeapon.isStuck)
        {
            fsm.TransitionTo(State_Att_Tentacle_Hold);
        }
    }

    private void AttTentacle_Hold(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            currentWeapon = tentacleWeapon;
        }
    }

    /// <summary>
    /// Fires the charged laser and keeps turning it toward the tracked enemy. It returns to idle
    /// when the target is lost or the beam stops burning.
    /// </summary>
    private void AttLaser(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            currentWeapon = laserWeapon;

            animator.SetInteger(HashedParameters.I_WEAPON, 6);
            laserWeapon.Attack(0);
        }

        if (enemyTracked == null)
        {
            fsm.TransitionTo(State_Idle);
            return;
        }

        // Dividing by distance makes the beam's end sweep about laserFollowSpeed units per second
        // at any range. Example: speed 1, deltaTime 0.02 and distance 4 give 0.005 radians this
        // frame. The 0.01 keeps the division away from zero.
        float distance = Vector2.Distance((Vector2)laserWeaponTransform.position, (Vector2)enemyTracked.position) + 0.01f;
        float rotSpeed = laserFollowSpeed * deltaTime / distance;

        AimAt(laserWeaponTransform,
            enemyTracked,
            rotSpeed,
            enemyOffset);

        if (!laserWeapon.isBurning)
        {
            fsm.TransitionTo(State_Idle);
        }
    }

    /// <summary>
    /// Charge-up phase. It plays the attack trigger, selects a target, and feeds the time spent
    /// here into the laser's chargeTime while aiming. It moves on to AttLaser when isCharged
    /// reports the charge is complete.
    /// </summary>
    private void AttLaserLoading(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            animator.SetInteger(HashedParameters.I_WEAPON, 6);
            animator.SetTrigger(Weapon.hashedTriggerAttack);
            SelectTarget();
            if (damageableTarget != null)
            {
                enemyTracked = damageableTarget.transform;
                UpdateEnemyBounds();
            }
        }
        if (timeInState < 0)
        {
            // During cleanup the charge is cleared unless the machine is already in the laser
            // state, so a finished charge is kept for the shot.
            if (fsm.state != State_Att_Laser)
            {
                laserWeapon.chargeTime = 0f;
            }
            return;
        }

        laserWeapon.chargeTime = timeInState;

        if (enemyTracked == null)
        {
            laserWeapon.chargeTime = 0f;

            fsm.TransitionTo(State_Idle);
            return;
        }

        float distance = Vector2.Distance((Vector2)laserWeaponTransform.position, (Vector2)enemyTracked.position) + 0.01f;
        float rotSpeed = laserFollowSpeed * deltaTime / distance;

        AimAt(laserWeaponTransform,
            enemyTracked,
            rotSpeed,
            enemyOffset);

        if (laserWeapon.isCharged)
        {
            fsm.TransitionTo(State_Att_Laser);
        }
    }

    /// <summary>
    /// Moves the boss straight to targetPoint at slideSpeed while the slide weapon deals damage.
    /// Example: 20 units at speed 10 take 2 seconds. Arrival returns to idle.
    /// </summary>
    private void AttSlide(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            // The slide timer counts from the start of the slide, not its end.
            lastSlideTime = InGameTime.time;
            currentWeapon = slideWeapon;
            animator.SetInteger(HashedParameters.I_WEAPON, 5);
            slideWeapon.AttackContinuous();
        }

        // Cleanup ends the damage, sets the sound parameter to 1 and snaps the boss exactly onto
        // the target point, facing the players.
        if (timeInState < 0)
        {
            slideWeapon.StopAttack();
            slideParameter.SetValue(1);
            StopAt(targetPoint.position);
            return;
        }
        slideEvent.UpdatePosition();

        transform.position = Vector3.MoveTowards(
            transform.position,
            targetPoint.position,
            slideSpeed * deltaTime);

        // Approximately on the squared distance treats any remaining gap that rounds to zero as
        // arrival, since MoveTowards lands exactly on the target once within one step.
        if (Mathf.Approximately((transform.position - targetPoint.position).sqrMagnitude, 0))
        {
            fsm.TransitionTo(State_Idle);
        }
    }

    /// <summary>
    /// Charge-up before a slide. On entry it picks the next standing position in cyclic order and
    /// starts the slide sound with its parameter at 0. With no standing positions it goes straight
    /// back to idle.
    /// </summary>
    private void AttSlideLoading(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            animator.SetInteger(HashedParameters.I_WEAPON, 5);
            animator.SetTrigger(Weapon.hashedTriggerAttack);
            if (standingPositions.Length == 0)
            {
                fsm.TransitionTo(State_Idle);
                return;
            }

            // Example: with 3 positions and index 2, the index wraps to 0.
            currentStandingIndex++;
            if (currentStandingIndex >= standingPositions.Length)
            {
                currentStandingIndex = 0;
            }

            targetPoint = standingPositions[currentStandingIndex];

            slideEvent.Start(false);
            slideParameter.SetValue(0);
            return;
        }

        if (timeInState < 0)
        {
            if (fsm.state != State_Att_Slide)
            {
                slideWeapon.chargeTime = 0f;
            }
            return;
        }

        slideWeapon.chargeTime = timeInState;

        if (slideWeapon.isCharged)
        {
            fsm.TransitionTo(State_Att_Slide);
        }
    }

    /// <summary>
    /// One-shot attacks like this one only start the weapon; OnWeaponAnimationEnded returns the
    /// machine to idle.
    /// </summary>
    private void AttProjectiles(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            currentWeapon = projectilesWeapon;

            animator.SetInteger(HashedParameters.I_WEAPON, 3);
            projectilesWeapon.Attack(0);
        }
    }

    private void AttAirStrike(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            currentWeapon = airStrikeWeapon;

            animator.SetInteger(HashedParameters.I_WEAPON, 2);
            // Chooses a target first so the air strike is aimed at damageableTarget.
            SelectTarget();
            airStrikeWeapon.Attack(0, damageableTarget);
        }
    }

    private void AttDrop(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            StopMoving(false);
            currentWeapon = dropWeapon;

            animator.SetInteger(HashedParameters.I_WEAPON, 7);
            currentWeapon.Attack(0);
        }
    }

    private void AttCloseCombat(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            currentWeapon = closeCombatWeapon;
            animator.SetInteger(HashedParameters.I_WEAPON, 1);
            closeCombatWeapon.Attack(0);
        }
    }

    /// <summary>
    /// State entered when a health step is reached. On entry it makes the boss invulnerable and
    /// stops every weapon except drop. Its cleanup makes the boss damageable again and alive in the
    /// animator.
    /// </summary>
    private void Dying_FirstStage(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            damageable.enabled = false;
            animator.SetBool(HashedParameters.B_ALIVE, false);

            airStrikeWeapon.StopAttack();
            laserWeapon.StopAttack();
            closeCombatWeapon.StopAttack();
            projectilesWeapon.StopAttack();
            slideWeapon.StopAttack();
            tentacleWeapon.StopAttack();
        }

        if (timeInState < 0)
        {
            damageable.enabled = true;
            animator.SetBool(HashedParameters.B_ALIVE, true);
        }
    }

    private void Dying(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            animator.SetBool(HashedParameters.B_ALIVE, false);
        }
    }
    #endregion FSM

    #region States_tiny_functions
    /// <summary>
    /// Turns the weapon's right vector toward the target position plus offset by at most
    /// rotationSpeed radians. The large magnitude limit keeps the vector's length unchanged.
    /// </summary>
    protected void AimAt(Transform weaponTransform, Transform targetTransform, float rotationSpeed, Vector3 offset)
    {
        Vector3 facingDirection = targetTransform.position + offset - weaponTransform.position;
        facingDirection.Normalize();
        weaponTransform.right = Vector3.RotateTowards(weaponTransform.right, facingDirection, rotationSpeed, 360);
    }
    private bool TentacleTargetInsideRange(Transform target)
    {
        if (target == null)
        {
            return false;
        }
        // Only the x and y of the offset are used, because the difference is converted to a
        // Vector2.
        Vector2 localPosition = target.position - tentacleWeapon.transform.position;
        if (rangeLimit.IsValueInside(Mathf.Abs(localPosition.x)))
        {
            return heightLimit.IsValueInside(localPosition.y);
        }
        return false;
    }

    protected void StopAt(Vector3 position)
    {
        transform.position = position;
        LookAtPlayers2D();
    }
    /// <summary>
    /// Faces the average position of all living players by setting the y rotation to 180 or 0.
    /// Example: players at x 2 and 6 average to 4, which is left of a boss at x 5, so it turns to
    /// 180. If no player is alive, the rotation is left as it is.
    /// </summary>
    protected void LookAtPlayers2D()
    {
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();

        Vector3 centerOfAttention = Vector3.zero;
        int n = 0;
        for (int i = 0; i < players.Length; i++)
        {
            PlayerActionManager player = players[i];
            if (player.damageable == null
                || player.damageable.isDead)
            {
                continue;
            }

            n++;
            centerOfAttention += player.transform.position;
        }
        if (n == 0)
        {
            return;
        }
        centerOfAttention.x = centerOfAttention.x / n;
        centerOfAttention.y = centerOfAttention.y / n;
        centerOfAttention.z = centerOfAttention.z / n;

        Vector3 thisPosition = transform.position;
        Vector3 eulerAngles = transform.eulerAngles;
        if (centerOfAttention.x < thisPosition.x)
        {
            eulerAngles.y = 180;
        } else
        {
            eulerAngles.y = 0;
        }
        transform.eulerAngles = eulerAngles;
    }
    #endregion States_tiny_functions

    protected override void OnTroopDead(Damageable damageable_)
    {
        if (idleEvent != null)
        {
            idleEvent.Stop();
        }
        base.OnTroopDead(damageable_);
    }

    #region Controller
    /// <summary>
    /// Called by the animation when stage two's entry animation finishes, and acts only then. At
    /// that point the step is 1 and the state is dying, and the boss moves to the safeguard before
    /// resuming idle.
    /// </summary>
    public override void CustomAnimationEvent()
    {
        if (steppedDamageable != null
            && steppedDamageable.currentStep == 1
            && fsm.state == State_Dying)
        {
            fsm.TransitionTo(State_DyingSafeguard);
            return;
        }
    }
    protected void OnHealthStepDone(Damageable damaged)
    {
        InitializeNextStage();
    }
    /// <summary>
    /// Sets up the stage that matches steppedDamageable.currentStep. For every step it disables the
    /// old collider, stops the idle sound and resets all weapon timers. Step 0 and step 1 also swap
    /// the controller, idle sound and machine. Any later step keeps the current machine and only
    /// re-enables the collider.
    /// </summary>
    private void InitializeNextStage()
    {
        if (steppedDamageable == null)
        {
            return;
        }
        int currentStep = steppedDamageable.currentStep;

        if (collider != null)
        {
            collider.enabled = false;
        }
        if (idleEvent != null)
        {
            idleEvent.Stop();
        }

        closeCombatWeapon.ResetWaitingState();
        tentacleWeapon.ResetWaitingState();
        slideWeapon.ResetWaitingState();
        projectilesWeapon.ResetWaitingState();
        dropWeapon.ResetWaitingState();
        airStrikeWeapon.ResetWaitingState();
        laserWeapon.ResetWaitingState();

        AnimatorOverrideController controller = null;
        if (currentStep == 0)
        {
            controller = firstStageController;

            idleEvent = firstStageIdleEvent;
        }
        else if (currentStep == 1)
        {
            controller = secondStageController;

            idleEvent = secondStageIdleEvent;
            // From stage two on, the second-stage collider replaces the first one, so the earlier
            // disable leaves the old collider off.
            if (secondStageCollider != null)
            {
                collider = secondStageCollider;
            }

            if (firstStageDieEvent != null)
            {
                firstStageDieEvent.Start(false);
            }
        }

        collider.enabled = true;

        if (controller != null)
        {
            animator.OverrideRuntimeController(controller);
        }

        if (currentStep == 0)
        {
            // Stage one starts in idle, with the slide attack available.
            fsm = new FSM();

            fsm.AddState(State_Idle, Idle, loadingState: true);
            fsm.AddState(State_Att_CloseCombat, AttCloseCombat);
            fsm.AddState(State_Att_AirStrike, AttAirStrike);
            fsm.AddState(State_Att_Projectiles, AttProjectiles);
            fsm.AddState(State_Att_Slide_Loading, AttSlideLoading, loadingState: true);
            fsm.AddState(State_Att_Slide, AttSlide, loadingState: true);
            fsm.AddState(State_Att_Laser_Loading, AttLaserLoading, loadingState: true);
            fsm.AddState(State_Att_Laser, AttLaser);
            fsm.AddState(State_Att_Tentacle, AttTentacle);
            fsm.AddState(State_Att_Tentacle_Hold, AttTentacle_Hold);
            fsm.AddState(State_Dying, Dying_FirstStage, loadingState: true);

            fsm.Setup(State_Idle);
        }
        else if (currentStep == 1)
        {
            // Stage two starts in the dying state, so the transition animation plays while the
            // boss is invulnerable. The drop attack replaces the slide.
            fsm = new FSM();

            fsm.AddState(State_Idle, IdleFloating, loadingState: true);
            fsm.AddState(State_Att_CloseCombat, AttCloseCombat);
            fsm.AddState(State_Att_AirStrike, AttAirStrike);
            fsm.AddState(State_Att_Drop, AttDrop);
            fsm.AddState(State_Att_Projectiles, AttProjectiles);
            fsm.AddState(State_Att_Laser_Loading, AttLaserLoading, loadingState: true);
            fsm.AddState(State_Att_Laser, AttLaser);
            fsm.AddState(State_Att_Tentacle, AttTentacle);
            fsm.AddState(State_Att_Tentacle_Hold, AttTentacle_Hold);
            fsm.AddState(State_Dying, Dying_FirstStage, loadingState: true);
            fsm.AddState(State_DyingSafeguard, DyingSafeguardTime);

            fsm.Setup(State_Dying);
        }
    }

    /// <summary>
    /// Stores the tracked target's Collider2D offset for aiming, or zero when the target has no
    /// such collider.
    /// </summary>
    protected void UpdateEnemyBounds()
    {
        if (enemyTracked == null)
        {
            return;
        }

        Collider2D collider = enemyTracked.GetComponent<Collider2D>();
        if (collider == null)
        {
            enemyOffset = Constants.V3_ZERO;
            return;
        }

        enemyOffset = collider.offset;
    }

    /// <summary>
    /// Sets cycleWaves on every enemy generator of the room and takes the room's placeholders as
    /// standing positions. It then places the boss at a random one of them.
    /// </summary>
    public void SetRoom(Room room_)
    {
        this.room = room_;
        if (room != null)
        {
            this.enemyGenerators = room.generators;
            for (int i = 0; i < enemyGenerators.Length; i++)
            {
                enemyGenerators[i].cycleWaves = true;
            }

            this.standingPositions = room.auxiliarPlaceholders;
            this.currentStandingIndex = Random.Range(0, standingPositions.Length);
            this.targetPoint = standingPositions[currentStandingIndex];
            StopAt(targetPoint.position);
        }
    }

    /// <summary>
    /// Switches to close combat only for the close combat weapon, and only when it is ready. The
    /// boss must also be active and in idle or a tentacle state; other attacks are never
    /// interrupted.
    /// </summary>
    public override void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets)
    {
        if (numberOfTargets == 0)
        {
            return;
        }

        if (isFinished
            || !enabled
            || !gameObject.activeInHierarchy)
        {
            return;
        }

        int state = fsm.state;
        if (state != State_Idle
            && state != State_Att_Tentacle_Hold
            && state != State_Att_Tentacle)
        {
            return;
        }

        if (weapon != closeCombatWeapon)
        {
            return;
        }

        if (!weapon.isReady)
        {
            return;
        }

        fsm.TransitionTo(State_Att_CloseCombat);
    }

    public override void OnWeaponTargetDead(Weapon weapon_)
    {
    }

    /// <summary>
    /// Every weapon's animation end returns the machine to idle, which is how the one-shot attack
    /// states finish.
    /// </summary>
    public override void OnWeaponAnimationEnded(Weapon weapon)
    {
        fsm.TransitionTo(State_Idle);
    }
    /// <summary>
    /// Pulls a tentacle victim that has a Rigidbody2D. The distance is raised to at least 2, so
    /// close targets still feel a pull. Example: with force -5 at distance 6, the impulse is 30
    /// units back along the tentacle's direction; at distance 1 it is 10.
    /// </summary>
    public void OnWeaponWillDamageTarget(Weapon weapon, Damageable damageable, ref Damage[] damagesToApply)
    {
        if (weapon == tentacleWeapon)
        {
            Rigidbody2D body2d = damageable.GetComponent<Rigidbody2D>();
            if (body2d != null)
            {
                Vector3 direction = weapon.transform.right;
                float distance = Vector3.Distance(damageable.transform.position, weapon.transform.position);
                body2d.AddForce(direction * attractForcePerUnit * Mathf.Clamp(distance, 2, distance), ForceMode2D.Impulse);
            }
        }
    }
    #endregion Controller
}
