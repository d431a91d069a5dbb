/*
 * Controls a walking companion with an eight-state machine. It idles near the point offset from
 * the player, walks back when it drifts away, teleports when it falls too far behind, attacks
 * enemies reported by its detector, waits while its clip reloads, and lies knocked out for a while
 * when its damageable dies. Detection and death arrive as events, animation end events advance the
 * teleport states, and the ledge climber asks it whether to jump. Applying it to the player adds
 * nothing to the player; upgrades raise the main weapon's damage and shorten its batch reload
 * time.
 */
using UnityEngine;
using GARNOVO;

/**
 *  This prehistoric-looking guy will follow the player, climbing over ledges
 *  and teleporting around.
 *  
 *  He will attack enemies that get close, but will prioritize their comfort
 *  over enemies.
 */
public class ServoSickGuy : Servo, LedgeClimberDelegate, IAnimationProxyDelegate {

    [SerializeField]
    protected WeaponAttackTriggerer weaponTriggerer;

    [SerializeField]
    protected Damageable damageable;

    [Tooltip("Used to detect enemies nearby")]
    [SerializeField]
    protected TargetsRangeDetector enemiesDetector;

    protected Weapon mWeapon;
    public Weapon weapon {
        get { return mWeapon; }
        protected set {
            if (mWeapon == value) { return; }
            mWeapon = value;
        }
    }

    [Header("Movement")]
    [Tooltip("Used to move the victim around")]
    [SerializeField]
    protected LedgeClimber ledgeClimber;

    protected TeamID originalTeamID;
    protected Damageable targetEnemy;
    protected FSM fsm;

    /// <summary>
    /// State ids registered with the FSM in Start, which begins in State_Idle.
    /// </summary>
    protected const int State_Idle = 0;
    protected const int State_KO = 1;
    protected const int State_Attacking = 2;
    protected const int State_Walking = 3;
    protected const int State_Teleport_Setup = 4;
    protected const int State_Teleport = 5;
    protected const int State_Teleport_End = 6;
    protected const int State_Reloading = 7;

    /// <summary>
    /// Seconds spent in State_KO before returning to idle.
    /// </summary>
    [SerializeField]
    protected float secondsKO = 8f;

    [Header("Upgrading")]
    [SerializeField]
    protected float damageIncrementPerLevel = 1f;
    [SerializeField]
    protected float reloadSpeedReductionPerLevel = 0.2f;
    
    /// <summary>
    /// Walking switches to Idle once within this distance of the point beside the player.
    /// </summary>
    [Tooltip("While the target being followed is within this range, the sick guy does not follow it")]
    [SerializeField]
    protected float minDistanceForIdle = 1f;

    /// <summary>
    /// Idle switches to Walking at or beyond this distance; with 1 and 3 the companion rests until
    /// it is 3 units off, then walks until it is within 1, so the gap keeps it from flipping
    /// between the two every frame.
    /// </summary>
    [Tooltip("While the target being followed is within this range, the sick guy does not follow it")]
    [SerializeField]
    protected float distanceToTargetForIdle = 3f;

    [Tooltip("If the player is further away than this distance, the track is getting lost")]
    [SerializeField]
    protected float distanceToTeleport = 15f;

    /// <summary>
    /// Set in Awake so the climber has its delegate before any Start runs.
    /// </summary>
    void Awake() {
        if (ledgeClimber != null) {
            ledgeClimber.climberDelegate = this;
        }
    }

    void Start() {
        agent.Play();

        weapon = weaponTriggerer.weapon;
        weapon.attackerAnimator = animator;

        if (damageable != null) {
            damageable.listeners += OnEntityDead;
        }

        fsm = new FSM();
        fsm.AddState(State_Idle, Idle);
        // Only the states flagged loadingState (Walking, KO, Reloading) have handlers that check
        // for a negative timeInState.
        fsm.AddState(State_Walking, Walking, loadingState: true);
        fsm.AddState(State_Attacking, Attacking);
        fsm.AddState(State_KO, Unconscious, loadingState: true);
        fsm.AddState(State_Teleport_Setup, TeleportingSetup);
        fsm.AddState(State_Teleport, Teleporting);
        fsm.AddState(State_Teleport_End, TeleportingEnd);
        fsm.AddState(State_Reloading, Reloading, loadingState: true);
            
        fsm.Setup(State_Idle);

        if (enemiesDetector != null) {
            enemiesDetector.listeners += OnEnemiesDetected;
        }
    }

    void OnDestroy() {
        if (enemiesDetector != null) {
            enemiesDetector.listeners -= OnEnemiesDetected;
        }

        if (damageable != null) {
            damageable.listeners -= OnEntityDead;
        }
    }

    void Update() {
        fsm.Update(InGameTime.deltaTime);
    }

    /// <summary>
    /// The entry frame only stops the agent; on later frames it faces the player and starts walking
    /// when the default point is distanceToTargetForIdle or more away, comparing squared lengths so
    /// no square root is needed.
    /// </summary>
    protected void Idle(bool changedState, float timeInState, float deltaTime) {
        // Stop completely
        if (changedState) { 
            agent.Stop();
            return;
        }

        if (player != null) {
            LookAtPosition(player.transform.position);
        }

        // Move to MoveTowardsPlayer
        if (Vector3.SqrMagnitude(DefaultPositionAroundPlayer(player, offsetFromPlayer) - transform.position) >=
                distanceToTargetForIdle * distanceToTargetForIdle) {
            fsm.TransitionTo(State_Walking);
        }
    }

    private void Walking(bool changedState, float timeInState, float deltaTime) {
        // For a negative timeInState, the handler only clears the moving flag.
        if (timeInState < 0) {
            if (animator != null) {
                animator.SetBool(HashedParameters.B_MOVING, false);
            }
            return;
        }

        if (changedState) {
            agent.Play();

            if (animator != null) {
                animator.SetBool(HashedParameters.B_MOVING, true);
            }

            // Always attack right now
            if (targetEnemy != null && !targetEnemy.isDead) {
                // If an earlier target is still alive, entering Walking goes straight back to
                // attacking.
                fsm.TransitionTo(State_Attacking);
            }

            return;
        }
        
        agent.timeScale = InGameTime.timeScale;

        Vector3 positionToTarget = DefaultPositionAroundPlayer(player, offsetFromPlayer);
        seek.targetPos = positionToTarget;

        // Between minDistanceForIdle and distanceToTeleport it keeps walking toward the seek
        // target.
        float distanceToPosition =  (positionToTarget - transform.position).magnitude;
        if (distanceToPosition <= minDistanceForIdle) {
            // Go to idle
            fsm.TransitionTo(State_Idle);
        }
        else if (distanceToPosition >= distanceToTeleport) {
            // Teleport toward player
            fsm.TransitionTo(State_Teleport_Setup);
        }
    }

    /// <summary>
    /// On entry it picks a random detected enemy, faces it and asks the weapon to attack; the pick
    /// can be null when nothing is detected. After that it keeps facing a live target, or picks a
    /// new one, and leaves for Walking when the weapon is ready again or for Reloading when the
    /// clip is empty.
    /// </summary>
    protected void Attacking(bool changedState, float timeInState, float deltaTime) {
        if (changedState) {
            targetEnemy = SelectEnemy();
            if (targetEnemy != null) {
                LookAtPosition(targetEnemy.transform.position);
            }

            // weapon attacks by itself if ready
            weapon.Attack(0, targetEnemy);
            agent.Stop();
            return;
        }

        if (targetEnemy == null || targetEnemy.isDead) {
            // Try to change enemy
            targetEnemy = SelectEnemy();
        }

        if (targetEnemy != null) {
            LookAtPosition(targetEnemy.transform.position);
        }

        // Go to attackWalking if finished
        if (weapon.isReady) {
            fsm.TransitionTo(State_Walking);
        }
        else if (!weapon.isClipLoaded) {
            fsm.TransitionTo(State_Reloading);
        }
    }
    /// <summary>
    /// Entry stops the agent and clears the operative flag, and a negative timeInState sets it
    /// again. It returns to Walking as soon as the clip reports loaded, which can happen on the
    /// entry frame.
    /// </summary>
    protected void Reloading(bool changedState, float timeInState, float deltaTime) {
        if (timeInState < 0 && animator != null) {
            animator.SetBool(HashedParameters.B_OPERATIVE, true);
        }

        if (changedState) {
            agent.Stop();

            if (animator != null) {
                animator.SetBool(HashedParameters.B_OPERATIVE, false);
            }
        }

        // Go back to walking when reloaded
        if (weapon != null && weapon.isClipLoaded) {
            fsm.TransitionTo(State_Walking);
        }
    }

    /// <summary>
    /// Entered through OnEntityDead from any state. On entry it stops and clears the alive flag,
    /// then goes idle after secondsKO. The negative timeInState branch sets the flag again and
    /// passes initialHealth to ModifyHealth.
    /// </summary>
    protected void Unconscious(bool changedState, float timeInState, float deltaTime) {

        if (timeInState < 0) {
            if (animator != null) {
                animator.SetBool(HashedParameters.B_ALIVE, true);
            }

            // Restore health
            if (damageable != null) {
                damageable.ModifyHealth(damageable.initialHealth, transform);
            }

            return;
        }
        
        if (changedState) {
            agent.Stop();

            // Play KO animation
            if (animator != null) {
                animator.SetBool(HashedParameters.B_ALIVE, false);
            }
        }

        if (timeInState > secondsKO) {
            fsm.TransitionTo(State_Idle);
        }
    }

    /// <summary>
    /// Only stops the agent and starts the teleport animation; OnAnimationEnded is what moves on to
    /// State_Teleport.
    /// </summary>
    private void TeleportingSetup(bool changedState, float timeInState, float deltaTime) {
        if (changedState) {
            agent.Stop();

            // Play Teleport Setup
            if (animator != null) {
                animator.SetTrigger(HashedParameters.TR_TELEPORT);
            }
        }
    }

    /// <summary>
    /// Finishes on the first frame the player is landed and not flipping, or has no move
    /// controller; the companion then jumps to the player's position. With no player it ends
    /// without moving, and while the player is airborne it stays in this state.
    /// </summary>
    private void Teleporting(bool changedState, float timeInState, float deltaTime) { 
        bool goToWait = false;
        bool goToEnd = false;


        if (player != null) {
            PlayerMoveController playerController = player.moveController;

            if (playerController != null) {
                goToWait = !playerController.isFlipping && playerController.isLanded;
            }
            else {
                goToWait = true;
            }
        }
        else {
            goToEnd = true;
        }

        goToEnd = goToEnd || goToWait;

        if (goToWait) {
            // When the player is landed stop teleporting, go to the player position
            transform.position = player.transform.position;
        }

        if (goToEnd) {
            fsm.TransitionTo(State_Teleport_End);
        }
    }
    
    /// <summary>
    /// With an animator, the end of the appear animation leads to Walking through OnAnimationEnded;
    /// without one it walks at once.
    /// </summary>
    private void TeleportingEnd(bool changedState, float timeInState, float deltaTime) {
         if (changedState) {
            // Play Teleport appear animation
             if (animator != null) {
                 animator.SetTrigger(HashedParameters.TR_TELEPORTAPPEAR);
             }
            else {
                fsm.TransitionTo(State_Walking);
            }
         }  
    }

    /// <summary>
    /// Only the yaw changes: 0 when the target's x is smaller than its own, otherwise 180.
    /// </summary>
    protected void LookAtPosition(Vector3 targetPosition) {
        Vector3 myPosition = transform.position;
        Vector3 euler = transform.eulerAngles;

        if (targetPosition.x < myPosition.x) {
            euler.y = 0;
        }
        else {
            euler.y = 180;
        }

        transform.eulerAngles = euler;
    }

    /// <summary>
    /// Picks uniformly among the first targetsDetected entries, and returns null when there is no
    /// detector or nothing is detected.
    /// </summary>
    protected Damageable SelectEnemy() {
        if (enemiesDetector != null && enemiesDetector.targetsDetected > 0) {
            return enemiesDetector.targets[UnityEngine.Random.Range(0, enemiesDetector.targetsDetected)];
        }

        return null;
    }

    /// <summary>
    /// Nothing is given to the player here; level changes still arrive through
    /// InternalUpgradeForPlayer.
    /// </summary>
    protected override void InternalApplyToPlayer(PlayerActionManager player) {
    }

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

        // Two levels at 0.2 cut 0.4 s off the batch reload; timeBetweenAttacks is left unchanged.
        reloader.batchReloadTime -= levelDifference * reloadSpeedReductionPerLevel;
    }

    #region Movement steering

    /// <summary>
    /// Reacts only in Idle or Walking and only when the weapon is ready; in any other state, the
    /// FSM's own transitions decide when to attack.
    /// </summary>
    void OnEnemiesDetected(TargetsRangeDetector detector) {
        if (detector.targetsDetected == 0) { return; }

        // Only attack once per request, otherwise
        // let (the FSM) make sure to attack when necessary
        int currentState = fsm.state; 
        if (currentState != State_Idle && currentState != State_Walking) {
            return;
        }

        if (weapon.isReady) {
            fsm.TransitionTo(State_Attacking);
        }
    }

    /// <summary>
    /// Any death goes straight to KO, whatever the current state.
    /// </summary>
    void OnEntityDead(Damageable damaged) {
        fsm.TransitionTo(State_KO);
    }

    #endregion
    #region LedgeClimberDelegate

    /// <summary>
    /// Ledges are climbed only while walking.
    /// </summary>
    public bool CanJump() {
        return fsm.state == State_Walking;
    }

    /// <summary>
    /// Jumps when the player is more than 0.2 units higher, and always jumps when there is no
    /// player; validDecision is true in both cases.
    /// </summary>
    public bool ShouldJump(Vector3 ledgePosition, out bool validDecision) {
        validDecision = true;

        if (player != null) {
            Vector3 difference = player.transform.position - transform.position;

            // Jump only if the player is above this location
            return difference.y > 0.2f;
        }

        // Went up right before leaving player...
        return true;
    }

    #endregion
    #region IAnimationProxyDelegate

    public void CustomAnimationEvent() { }

    // Only implemented by teleporting so far
    public void OnAnimationEnded() {

        // Animation ends in any other state are ignored.
        int currentState = fsm.state;

        if (currentState == State_Teleport_Setup) {
            fsm.TransitionTo(State_Teleport); 
        } 
        else if (currentState == State_Teleport_End) {
            fsm.TransitionTo(State_Walking);
        }
    }

    #endregion
}
