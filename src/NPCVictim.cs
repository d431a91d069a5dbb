/*
 * Drives a victim character through a finite state machine. Awake registers one handler per state
 * constant and hooks the damage, death and enemy-detection events, Start enters WaitingSafe, and
 * Update ticks the machine with in-game time. Outside events force transitions: damage, enemy
 * detection, the followed player's death, use by a player and the safe-zone calls. Each handler
 * times its own stay with targetTimeInState and picks the next state. Movement works by pointing
 * SteeringSeek at a transform or a far-off position and playing or stopping the SteeringAgent. The
 * animator mirrors the state through bool and trigger parameters.
 */
using Lorlania.Utility;
using System;
using UnityEngine;

/// <summary>
/// Victim NPC driven by a GARNOVO.FSM: starts protected in WaitingSafe, idles and wanders, panics
/// or flees when non-player targets are detected or it is hurt, and follows a player once used.
/// </summary>
public class NPCVictim : MonoBehaviour, IPlayerInteractable, LedgeClimberDelegate
{
    /// <summary>
    /// Signature of playerChangedListeners; the argument is the victim whose followed player
    /// changed.
    /// </summary>
    public delegate void VictimEvent(NPCVictim victim);
    /// <summary>
    /// Animator parameter hashes are computed once per type, so the per-state SetBool and
    /// SetTrigger calls skip string hashing.
    /// </summary>
    public static readonly int hashed_B_Panic = Animator.StringToHash("B_Panic");
    public static readonly int hashed_TR_Found = Animator.StringToHash("TR_Found");
    public static readonly int hashed_TR_Flee = Animator.StringToHash("TR_Flee");
    public static readonly int hashed_B_Following = Animator.StringToHash("B_Following");

    /// <summary>
    /// Each randomized duration below is drawn uniformly between half and one and a half times its
    /// value, so secondsStopped 3 gives a stop of 1.5 to 4.5 seconds.
    /// </summary>
    [Header("Behaviour")]
    [Tooltip("Seconds stopped idle before moving again (randomized with this as reference)")]
    [SerializeField]
    protected float secondsStopped = 3f;
    [Tooltip("Seconds wandering aimlessly before resting again (randomized with this as reference)")]
    [SerializeField]
    protected float secondsWandering = 3f;
    /// <summary>
    /// Following drops to TryingFollow beyond this distance, but TryingFollow returns to Following
    /// only within 85% of it (8 gives 6.8), so a player hovering near the limit does not toggle the
    /// state every frame.
    /// </summary>
    [Tooltip("If the player is further away than this distance, the track is getting lost")]
    [SerializeField]
    protected float distanceToLoseTrack = 8f;
    /// <summary>
    /// Unlike the other durations this one is used as is, not randomized.
    /// </summary>
    [Tooltip("If the player is far away all this time, the track is lost")]
    [SerializeField]
    protected float secondsToLoseTarget = 3f;
    [Tooltip("Seconds panicked before recovering the calm or fleeing (randomized with this as reference)")]
    [SerializeField]
    protected float secondsPanicked = 5f;
    [Tooltip("Seconds fleeing before recovering the calm (randomized with this as reference)")]
    [SerializeField]
    protected float secondsFleeing = 3f;
    /// <summary>
    /// Multiplies initialMaxSpeed, the agent speed captured in Awake; with 0.5 and an agent speed
    /// of 4, wandering runs at 2.
    /// </summary>
    [Tooltip("Factor to the initial speed when wandering")]
    [SerializeField]
    protected float wanderSpeedFactor = 0.5f;
    [SerializeField]
    protected Damageable damageable;
    [Tooltip("Used to detect enemies nearby")]
    [SerializeField]
    protected TargetsRangeDetector enemiesDetector;
    [SerializeField]
    protected Animator animator;

    [Header("Movement")]
    [Tooltip("Used to move the victim around")]
    [SerializeField]
    protected SteeringAgent agent;
    [Tooltip("Used to make the agent move to a specific position")]
    [SerializeField]
    protected SteeringSeek seek;
    [Tooltip("Used to move the victim around")]
    [SerializeField]
    protected LedgeClimber ledgeClimber;

    [Header("Other")]
    [Tooltip("Will be enabled when the npc can be interacted with, only")]
    [SerializeField]
    protected GameObject playerInteractionObject;

    /// <summary>
    /// Invoked by the playerToFollow setter only when the followed player actually changes,
    /// including a change to null.
    /// </summary>
    public VictimEvent playerChangedListeners;

    /// <summary>
    /// Shared by every state handler; each one sets it on entry or on renewal and compares
    /// timeInState against it.
    /// </summary>
    protected float targetTimeInState;
    /// <summary>
    /// Stays 1 when no agent is assigned; otherwise it holds the agent's max speed from Awake, the
    /// base that wandering scales down and following, fleeing and Safe restore.
    /// </summary>
    protected float initialMaxSpeed = 1f;
    /// <summary>
    /// Read by Following, TryingFollow and ShouldJump; it is written by the playerToFollow setter
    /// and by SetUpFollow, the latter only when seek is assigned.
    /// </summary>
    protected Transform movementTarget;
    protected PlayerActionManager mPlayerToFollow;
    protected Damageable mPlayerDamageable;
    /// <summary>
    /// Falls back to Independent when there is no Damageable, and is copied to the enemy detector's
    /// team.
    /// </summary>
    protected TeamID originalTeamID;
    /// <summary>
    /// A zero x size is read by Safe as no bounds given.
    /// </summary>
    protected Bounds safeBounds;
    protected GARNOVO.FSM fsm;

    public Damageable victimDamageable { get { return damageable; } }
    /// <summary>
    /// Setting the same player again does nothing; otherwise the player's Damageable and the
    /// movement target are taken over and listeners are notified. Clearing to null does not clear
    /// movementTarget, so callers clear it themselves.
    /// </summary>
    public PlayerActionManager playerToFollow {
        get { return mPlayerToFollow; }
        protected set {
            if (mPlayerToFollow == value) return;
            mPlayerToFollow = value;
            if (mPlayerToFollow != null) {
                playerDamageable = mPlayerToFollow.damageable;
                movementTarget = mPlayerToFollow.transform;
            } else {
                playerDamageable = null;
            }
            if (playerChangedListeners != null) playerChangedListeners(this);
        }
    }

    /// <summary>
    /// Moves the OnPlayerDead subscription from the old Damageable to the new one, so only the
    /// current player's death reaches this victim.
    /// </summary>
    public Damageable playerDamageable {
        get { return mPlayerDamageable; }
        protected set {
            if (mPlayerDamageable == value) return;
            if (mPlayerDamageable != null) mPlayerDamageable.listeners -= OnPlayerDead;
            mPlayerDamageable = value;
            if (mPlayerDamageable != null) mPlayerDamageable.listeners += OnPlayerDead;
        }
    }

    public int state { get { return fsm.state; } }

    /// <summary>
    /// Keys passed to the FSM; they are also compared against fsm.state throughout the class.
    /// </summary>
    public const int State_Following = 0;
    public const int State_Idle = 1;
    public const int State_Wandering = 2;
    public const int State_TryingFollow = 3;
    public const int State_Panic = 4;
    public const int State_Fleeing = 5;
    public const int State_Safe = 6;
    public const int State_Dead = 7;
    public const int State_WaitingSafe = 8;

    protected void Awake()
    {
        if (ledgeClimber != null) {
            ledgeClimber.climberDelegate = this;
        }
        originalTeamID = TeamID.Independent;
        if (damageable != null) {
            damageable.Initialize(false);
            damageable.listenersDamage += OnEntityDamaged;
            damageable.listeners += OnEntityDead;
            originalTeamID = damageable.teamID;
        }
        if (enemiesDetector != null) {
            enemiesDetector.teamID = originalTeamID;
            enemiesDetector.listeners += OnEnemyDetected;
        }
        // Captured before any state scales the speed, so later states always scale from the
        // original value.
        if (agent != null) initialMaxSpeed = agent.maxSpeed;

        fsm = new GARNOVO.FSM();
        fsm.AddState(State_Idle, Idle);
        fsm.AddState(State_Wandering, Wandering);
        fsm.AddState(State_Following, Following, true);
        fsm.AddState(State_TryingFollow, TryingFollow, true);
        fsm.AddState(State_Panic, Panic, true);
        fsm.AddState(State_Fleeing, Fleeing, true);
        fsm.AddState(State_Safe, Safe, true);
        // Dead gets no handler, so once there the machine runs no behaviour.
        fsm.AddState(State_Dead, null, false);
        fsm.AddState(State_WaitingSafe, WaitingSafe, true);
    }

    protected void Start()
    {
        // Entering WaitingSafe disables the Damageable until another transition leaves that state.
        fsm.Setup(State_WaitingSafe);
    }

    protected void OnDestroy()
    {
        if (damageable != null) {
            damageable.listenersDamage -= OnEntityDamaged;
            damageable.listeners -= OnEntityDead;
        }
        // Going through the setter removes OnPlayerDead from the player's Damageable and notifies
        // playerChangedListeners.
        playerToFollow = null;
        if (enemiesDetector != null) {
            enemiesDetector.listeners -= OnEnemyDetected;
        }
    }

    protected void Update()
    {
        // The machine, the agent and the animator all follow InGameTime, so scaling game time
        // slows or pauses the whole victim.
        fsm.Update(InGameTime.deltaTime);
        if (agent != null) agent.timeScale = InGameTime.timeScale;
        if (animator != null) animator.speed = InGameTime.timeScale;
    }

    protected void Idle(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState) {
            if (playerInteractionObject != null) playerInteractionObject.SetActive(true);

            // Stands still for the random stop time, then wanders.
            targetTimeInState = UnityEngine.Random.Range(secondsStopped * 0.5f, secondsStopped * 1.5f);
            SetUpMove(true);
        }

        if (timeInState > targetTimeInState) {
            fsm.TransitionTo(State_Wandering);
        }
    }

    protected void Wandering(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState) {
            if (playerInteractionObject != null) playerInteractionObject.SetActive(true);

            targetTimeInState = UnityEngine.Random.Range(secondsWandering * 0.5f, secondsWandering * 1.5f);
            if (agent != null) agent.maxSpeed = initialMaxSpeed * wanderSpeedFactor;
            // Heads 100 units left or right, chosen by a coin flip; passing a null transform makes
            // seek use the position alone.
            SetUpFollow(null, transform.position + transform.right * 100f * (UnityEngine.Random.value < 0.5f ? -1f : 1f));
        }

        if (timeInState > targetTimeInState) {
            fsm.TransitionTo(State_Idle);
        } else {
            //Moving around
        }
    }

    protected void Following(bool changedState, float timeInState, float deltaTime)
    {
        // Negative timeInState is handled as the leaving call. The player is kept only if
        // fsm.state is already TryingFollow or Safe, so a victim that loses sight of its player or
        // reaches safety still knows who it followed.
        if (timeInState < 0f) {
            if (fsm.state != State_TryingFollow && fsm.state != State_Safe) {
                playerToFollow = null;
                movementTarget = null;
            }
            if (animator != null) animator.SetBool(hashed_B_Following, false);
            return;
        }

        // Checked before the entry setup, so entering with no target or a far one moves on to
        // TryingFollow without starting the following animation.
        if (movementTarget == null || Vector3.Distance(transform.position, movementTarget.position) > distanceToLoseTrack) {
            fsm.TransitionTo(State_TryingFollow);
            return;
        }

        if (changedState) {
            if (animator != null) {
                animator.SetBool(hashed_B_Following, true);
                animator.SetTrigger(hashed_TR_Found);
            }
            if (playerInteractionObject != null) playerInteractionObject.SetActive(false);
            if (agent != null) agent.maxSpeed = initialMaxSpeed;
            // Seek gets the player's transform, so the victim keeps tracking the player as the
            // player moves.
            SetUpFollow(movementTarget, transform.position);
        }
    }

    protected void TryingFollow(bool changedState, float timeInState, float deltaTime)
    {
        if (timeInState < 0f) {
            // Leaving to any state other than Following or Safe forgets the player, so a timeout
            // into Idle ends the escort.
            if (fsm.state != State_Following && fsm.state != State_Safe) {
                playerToFollow = null;
                movementTarget = null;
            }
            if (animator != null) animator.SetBool(HashedParameters.B_SHOW, false);
            return;
        }

        if (changedState) {
            targetTimeInState = secondsToLoseTarget;
            if (animator != null) animator.SetBool(HashedParameters.B_SHOW, true);
        }

        if (timeInState > targetTimeInState) {
            fsm.TransitionTo(State_Idle);
        } else {
            // Uses the 85% threshold (6.8 when distanceToLoseTrack is 8) so the player must come
            // clearly back in range before following resumes.
            if (movementTarget != null && Vector3.Distance(transform.position, movementTarget.position) <= distanceToLoseTrack * 0.85f) {
                fsm.TransitionTo(State_Following);
            } else {
                //searching
            }
        }
    }

    protected void Panic(bool changedState, float timeInState, float deltaTime)
    {
        if (timeInState < 0f) {
            // B_Panic stays set when the next state is Fleeing, which keeps the panic animation
            // running.
            if (animator != null && fsm.state != State_Fleeing) animator.SetBool(hashed_B_Panic, false);
            return;
        }

        if (changedState) {
            if (playerInteractionObject != null) playerInteractionObject.SetActive(false);
            targetTimeInState = UnityEngine.Random.Range(secondsPanicked * 0.5f, secondsPanicked * 1.5f);
            if (animator != null) animator.SetBool(hashed_B_Panic, true);
            SetUpMove(true);
        }

        // When the panic time ends, the victim flees from the first non-player target still
        // detected, or calms down into Idle if there is none.
        if (timeInState > targetTimeInState) {
            Transform enemy = null;
            if (ShouldFlee(ref enemy)) {
                Flee(enemy);
            } else {
                fsm.TransitionTo(State_Idle);
            }
        } else {
            //chilling out
        }
    }

    protected void Fleeing(bool changedState, float timeInState, float deltaTime)
    {
        if (timeInState < 0f) {
            if (animator != null) {
                animator.SetBool(hashed_B_Panic, false);
            }
            return;
        }

        if (changedState) {
            // Unlike Panic, a fleeing victim can still be used by a player.
            if (playerInteractionObject != null) playerInteractionObject.SetActive(true);

            targetTimeInState = UnityEngine.Random.Range(secondsFleeing * 0.5f, secondsFleeing * 1.5f);
            if (animator != null) {
                animator.SetBool(hashed_B_Panic, true);
                animator.SetTrigger(hashed_TR_Flee);
            }
        }

        if (timeInState > targetTimeInState) {
            Transform enemy = null;
            if (ShouldFlee(ref enemy)) {
                Flee(enemy);
                // Flee transitions to Fleeing while already fleeing; resetting the time in state
                // starts a new timed leg rather than calming down at once.
                fsm.ResetTimeInState();
            } else {
                fsm.TransitionTo(State_Idle);
            }
        } else {
            //Running away
        }
    }

    /// <summary>
    /// Disables damage on entry, then alternates between wandering and standing still, deciding by
    /// a coin flip each time the period ends. The Damageable is enabled again on leaving.
    /// </summary>
    protected void Safe(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState) {
            if (playerInteractionObject != null) playerInteractionObject.SetActive(false);

            targetTimeInState = UnityEngine.Random.Range(secondsStopped * 0.5f, secondsStopped * 1.5f);
            SetUpMove(true);
            if (animator != null) animator.SetBool(hashed_B_Panic, false);
            MakeSafe();
        }

        if (timeInState > targetTimeInState) {
            fsm.ResetTimeInState();

            bool treatPlayer = UnityEngine.Random.value < 0.5f;
            if (treatPlayer) {
                targetTimeInState = UnityEngine.Random.Range(secondsWandering * 0.5f, secondsWandering * 1.5f);
                if (agent != null) agent.maxSpeed = initialMaxSpeed * wanderSpeedFactor;
                Vector3 randomTarget = Vector3.zero;
                // With no bounds given, the victim wanders 100 units sideways as in Wandering;
                // otherwise it picks a uniform random point inside safeBounds.
                if (Mathf.Approximately(safeBounds.size.x, 0f)) {
                    randomTarget = transform.position + transform.right * 100f * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                } else {
                    Vector3 min = safeBounds.min;
                    Vector3 max = safeBounds.max;
                    randomTarget.x = UnityEngine.Random.Range(min.x, max.x);
                    randomTarget.y = UnityEngine.Random.Range(min.y, max.y);
                    randomTarget.z = UnityEngine.Random.Range(min.z, max.z);
                }
                SetUpFollow(null, randomTarget);
            } else {
                targetTimeInState = UnityEngine.Random.Range(secondsStopped * 0.5f, secondsStopped * 1.5f);
                SetUpMove(true);
            }
        } else if (timeInState < 0f) {
            MakeVulnerable();
        }
    }

    /// <summary>
    /// Keeps the victim invulnerable and idle in place until some call moves it to another state.
    /// </summary>
    protected void WaitingSafe(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState) {
            MakeSafe();
        } else if (timeInState < 0f) {
            MakeVulnerable();
        }
    }

    public void Flee(Transform transformToFleeFrom)
    {
        // Ignored in Safe. In every other state the victim runs straight away from the threat, or
        // toward its own left when no threat transform is given, heading for a point 100 units
        // away at full speed.
        if (fsm.state == State_Safe) return;

        var dir = -transform.right;
        if (transformToFleeFrom != null) {
            dir = (transform.position - transformToFleeFrom.position).normalized;
        }
        if (agent != null) agent.maxSpeed = initialMaxSpeed;
        SetUpFollow(null, transform.position + dir * 100f);

        fsm.TransitionTo(State_Fleeing);
    }

    /// <summary>
    /// Returns the first target among the detected ones whose team is neither Player1 nor Player2.
    /// The loop is bounded by both targetsDetected and the array length. targetToFleeFrom is left
    /// unchanged when the method returns false.
    /// </summary>
    protected bool ShouldFlee(ref Transform targetToFleeFrom)
    {
        if (enemiesDetector != null) {
            var targets = enemiesDetector.GetCurrentTargets();
            for (int i = 0; i < enemiesDetector.targetsDetected && i < targets.Length; i++) {
                var target = targets[i];
                if (target != null && target.teamID != TeamID.Player1 && target.teamID != TeamID.Player2) {
                    targetToFleeFrom = target.transform;
                    return true;
                }
            }
        }
        return false;
    }

    protected void MakeSafe()
    {
        // Safety is implemented as disabling the Damageable component; both methods do nothing
        // when there is none.
        if (damageable == null) return;

        damageable.enabled = false;
    }

    protected void MakeVulnerable()
    {
        if (damageable == null) return;

        damageable.enabled = true;
    }

    protected void SetUpFollow(Transform transformToFollow, Vector3 position)
    {
        // movementTarget is updated only when seek exists. The agent is started either way, and
        // B_MOVING is set to true.
        if (seek != null) {
            seek.target = transformToFollow;
            movementTarget = transformToFollow;
            seek.targetPos = position;
        }
        SetUpMove();
    }

    protected void SetUpMove(bool stopInstead = false)
    {
        if (agent != null) {
            if (stopInstead) {
                agent.Stop();
            } else {
                agent.Play();
            }
        }
        // The animator's moving flag always mirrors whether the agent was started or stopped.
        if (animator != null) animator.SetBool(HashedParameters.B_MOVING, !stopInstead);
    }

    public void SetSafe(Bounds movementBounds)
    {
        // The bounds are stored before the transition, so Safe can already use them when it picks
        // its first wander target.
        safeBounds = movementBounds;
        if (fsm.state != State_Dead) fsm.TransitionTo(State_Safe);
    }

    public bool IsSafe()
    {
        return fsm.state == State_Safe;
    }

    public void PutOutOfSafeZone()
    {
        // Leaving Safe or WaitingSafe through this call enables damage again.
        if (fsm.state != State_Dead) fsm.TransitionTo(State_Idle);
    }

    protected void OnPlayerDead(Damageable damageable_)
    {
        if (damageable_ == playerDamageable) {
            // The transition runs before the references are cleared; either way the player is
            // forgotten, since the victim ends up in Panic.
            fsm.TransitionTo(State_Panic);
            movementTarget = null;
            playerToFollow = null;
        }
    }

    protected void OnEntityDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
    {
        // Any hit makes the victim flee from the last attacker.
        Flee(damaged.lastAttacker);
    }

    protected void OnEntityDead(Damageable damageable_)
    {
        SetUpMove(true);
        fsm.TransitionTo(State_Dead);
        if (animator != null) animator.SetBool(HashedParameters.B_ALIVE, false);
        // Disabling the component stops Update, so the FSM is no longer ticked after death.
        enabled = false;
    }

    protected void OnEnemyDetected(TargetsRangeDetector detector)
    {
        // Detection is ignored while the victim is already panicking, fleeing, protected or
        // following.
        switch (fsm.state) {
            case State_Panic:
            case State_Fleeing:
            case State_Safe:
            case State_WaitingSafe:
            case State_Following:
                return;
        }

        if (detector.targetsDetected == 0) return;
        var targets = enemiesDetector.targets;
        for (int i = 0; i < enemiesDetector.targetsDetected && i < targets.Length; i++) {
            var target = targets[i];
            // The first detected target that is neither Player1 nor Player2 triggers Panic.
            if (target != null && target.teamID != TeamID.Player1 && target.teamID != TeamID.Player2) {
                fsm.TransitionTo(State_Panic);
                break;
            }
        }
    }

    public bool UseByPlayer(PlayerActionManager player)
    {
        // Returns true when the use was handled. Use is refused while panicking or protected. The
        // followed player using the victim again sends it to Idle, which forgets that player. Any
        // other handled use makes the user the followed player.
        switch(fsm.state) {
            case State_Panic:
            case State_Safe:
            case State_WaitingSafe:
                return false;
        }

        if (fsm.state == State_Following) {
            if (player != playerToFollow) return false; //Just in case we have two players, one of them not following us

            //Stop stalking and return to function properly
            fsm.TransitionTo(State_Idle);
        } else {
            playerToFollow = player;
            fsm.TransitionTo(State_Following);
        }
        return true;
    }

    public bool CanJump()
    {
        if (fsm.state == State_Panic) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// validDecision is always true here. While fleeing with a target, the jump is random: a target
    /// more than 0.1 above sets the threshold to 0.3, giving a 70% chance, and otherwise to 0.7,
    /// giving 30%. While following, the victim jumps only if the target is more than 0.2 higher. In
    /// any other case it jumps.
    /// </summary>
    public bool ShouldJump(Vector3 ledgePosition, out bool validDecision)
    {
        validDecision = true;
        if (movementTarget != null) {
            var point = movementTarget.transform.position - transform.position;
            if (fsm.state == State_Fleeing) {
                var preference = point.y > 0.1f ? -0.2f : 0.2f;
                return UnityEngine.Random.value > 0.5f + preference;
            } else if (fsm.state == State_Following) {
                return point.y > 0.2f; //Only jump when the player is too high
            }
        }
        return true;
    }
}
