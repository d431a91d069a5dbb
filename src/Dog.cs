/*
 * Drives a dog troop that alternates between resting and roaming, chases enemies and holds them
 * with a VictimGrabber. UpdateCustom calls one handler per troopState. OnStateChanged draws a
 * randomized duration for each state, and Idle and Moving compare timeInState against it. The
 * enemies detector prompts jumps toward a random target, and the weapon's range detector feeds
 * SetupAttack. Grabber events slow the victim and remember it, so Moving can chase it again after
 * a release.
 */
using UnityEngine;
using GARNOVO.FMODExtensions;

public class Dog : Troop
{
    [SerializeField]
    protected VictimGrabber grabber;
    public TargetsRangeDetector enemiesDetector;
    [Tooltip("Whenever the dog stops and sniffs, this sound plays")]
    [SerializeField]
    protected FMODEventWrapper sniffEvent;

    #region Grabbing behaviour    
    /// <summary>
    /// Base rest time for Idle in seconds. OnStateChanged draws a value within 10% of it.
    /// </summary>
    public float restTime = 2;
    /// <summary>
    /// Base duration for every non-Idle state, also varied by 10%.
    /// </summary>
    public float activityTime = 6;
    /// <summary>
    /// Seconds spent in ReleasingVictim before going back to Idle.
    /// </summary>
    public float secondsAfterRelease = 1;
    public float speedReduction = 0.4f;

    /// <summary>
    /// Last released victim. Moving heads back to it for as long as it is alive.
    /// </summary>
    protected Damageable lastGrabbedVictim;
    #endregion

    protected override void Start()
    {
        base.Start();
        grabber.victimListeners += OnVictimGrabbedChanged;
        sniffEvent.Initialize(transform);

        if (enemiesDetector != null)
        {
            enemiesDetector.listeners += OnEnemyDetected;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (enemiesDetector != null)
        {
            enemiesDetector.listeners -= OnEnemyDetected;
        }
        grabber.victimListeners -= OnVictimGrabbedChanged;
    }

    /// <summary>
    /// Stops the sniff sound that StopMoving may have started.
    /// </summary>
    private void OnDisable()
    {
        sniffEvent.Stop();
    }

    /// <summary>
    /// Idle clears the moving flag, and Moving and Jumping set it. Attacking leaves the animator
    /// untouched, and leaving Limbo restores the alive flag after the switch.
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
                    break;
                }
            case TroopState.Moving:
            case TroopState.Jumping:
                {
                    animator.SetBool(HashedParameters.B_MOVING, true);
                    break;
                }
            case TroopState.Attacking:
                {
                    break;
                }
            case TroopState.Dying:
                {
                    animator.SetBool(HashedParameters.B_ALIVE, false);
                    break;
                }
            default:
                break;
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
                {
                    Idle();
                    break;
                }
            case TroopState.Moving:
                {
                    Moving();
                    break;
                }
            case TroopState.Attacking:
                {
                    Attacking();
                    break;
                }
            case TroopState.ReleasingVictim:
                {
                    Releasing();
                    break;
                }
            case TroopState.Dying:
                {
                    Dying();
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Every state change draws a new duration. Idle gets restTime plus or minus 10%, so 2 gives
    /// 1.8 to 2.2 seconds. Every other state gets activityTime plus or minus 10%, so 6 gives 5.4 to
    /// 6.6 seconds.
    /// </summary>
    protected override void OnStateChanged()
    {
        base.OnStateChanged();

        if (troopState == TroopState.Idle)
        {
            targetStateTime = Random.Range(restTime * 0.9f, restTime * 1.1f);
        }
        else
        {
            targetStateTime = Random.Range(activityTime * 0.9f, activityTime * 1.1f);
        }
    }

    /// <summary>
    /// A movement target or a held victim ends the rest at once. On entry, stops the weapon and
    /// movement. Once the drawn rest time has passed, the dog roams again.
    /// </summary>
    protected void Idle()
    {
        if(shouldCleanUp)
        {
            sniffEvent.Stop();
            return;
        }

        if (movementTarget != null)
        {
            troopState = TroopState.Moving;
            return;
        }

        if (grabber != null && grabber.grabbedVictim != null)
        {
            troopState = TroopState.Attacking;
            return;
        }

        movementTarget = null;

        if (changedState)
        {
            if (weapon != null)
            {
                weapon.StopAttack();
            }

            lastStateCall = Idle;
            StopMoving(false);
        }

        if (timeInState > targetStateTime)
        {
            troopState = TroopState.Moving;
        }
    }

    /// <summary>
    /// The activity timeout is checked first, so a timed-out dog rests even while holding a victim.
    /// </summary>
    protected void Moving()
    {
        if (timeInState > targetStateTime)
        {
            troopState = TroopState.Idle;
            movementTarget = null;
            return;
        }

        if (grabber != null && grabber.grabbedVictim != null)
        {
            troopState = TroopState.Attacking;
            return;
        }

        if (changedState)
        {
            if (weapon != null)
            {
                weapon.StopAttack();
            }

            agent.Play();
        }

        // Without a movement target, the dog attacks targets already in weapon range, otherwise
        // chases the last released victim if it still lives, otherwise heads for a random enemy.
        if (movementTarget == null)
        {
            if(weapon.HasTargetsInRange())
            {
                SetupAttack(weapon.rangeDetector.targets, weapon.rangeDetector.targetsDetected);
            }
            else if(lastGrabbedVictim != null && !lastGrabbedVictim.isDead)
            {
                movementTarget = lastGrabbedVictim.transform;
                if(seek != null)
                {
                    seek.target = movementTarget;
                }
            }
            else
            {
                GoToRandomTargetEnemy();
            }
        }
    }

    /// <summary>
    /// Once nothing is in weapon range, lets go and rests. On entry, starts a continuous attack.
    /// </summary>
    protected virtual void Attacking()
    {
        //This can happen when the enemy we captured is no longer there
        if (!weapon.HasTargetsInRange())
        {            
            //The victim we were grabbing is no longer there, so let it go
            ReleaseVictim();
            // Assigned after ReleaseVictim, so the dog ends up Idle rather than in the
            // ReleasingVictim state that call sets.
            troopState = TroopState.Idle;            
            return;
        }

        if (changedState)
        {
            weapon.AttackContinuous();
        }
    }

    /// <summary>
    /// On entry, clears the movement target and stops the weapon. After secondsAfterRelease, goes
    /// to Idle.
    /// </summary>
    protected virtual void Releasing()
    {
        if (changedState)
        {
            movementTarget = null;
            if (weapon != null)
            {
                weapon.StopAttack();
            }
        }

        if (timeInState > secondsAfterRelease)
        {
            troopState = TroopState.Idle;
        }
    }

    /// <summary>
    /// Drops any victim on entry. ReleaseVictim keeps the Dying state while doing so.
    /// </summary>
    protected void Dying()
    {
        if (changedState)
        {
            ReleaseVictim();
        }
    }

    #region Victim Grab Behaviour
    /// <summary>
    /// Ignored while disabled, when nothing is detected, or while already holding a victim. Integer
    /// Random.Range excludes its upper bound, so the index runs from 0 to targetsDetected - 1.
    /// </summary>
    protected void OnEnemyDetected(TargetsRangeDetector detector)
    {
        if (!this.enabled || detector.targetsDetected == 0)
        {
            return;
        }

        if (grabber != null && grabber.grabbedVictim != null)
        {
            return;
        }

        int index = Random.Range(0, detector.targetsDetected);
        JumpTowardsEnemy(detector.targets[index]);
    }
    #endregion

    /// <summary>
    /// Skipped while resting or releasing.
    /// </summary>
    protected void JumpTowardsEnemy(Damageable candidateVictim)
    {
        if (ledgeClimber == null || candidateVictim == null)
        {
            return;
        }

        if (troopState == TroopState.Idle || troopState == TroopState.ReleasingVictim)
        {
            return;
        }

        ledgeClimber.ClimbTo(candidateVictim.transform.position, true);
    }

    /// <summary>
    /// Refused in GoingToStartPosition, Idle or ReleasingVictim. Otherwise the dog grabs, stops and
    /// enters Attacking.
    /// </summary>
    protected void GrabToVictim(Damageable candidateVictim)
    {
        if (troopState == TroopState.GoingToStartPosition || troopState == TroopState.Idle || troopState == TroopState.ReleasingVictim)
        {
            return;
        }

        if (grabber == null)
        {
            return;
        }

        grabber.GrabToVictim(candidateVictim);
        StopMoving(false);
        troopState = TroopState.Attacking;
    }

    protected void ReleaseVictim()
    {
        // Without a held victim the state is left as it is, so it never changes to ReleasingVictim for
        // nothing.
        if (grabber == null || grabber.grabbedVictim == null)
        {
            return;
        }

        // A dying dog stays dying while it lets go.
        if (troopState != TroopState.Dying)
        {
            troopState = TroopState.ReleasingVictim;
        }
        grabber.ReleaseVictim();        
    }

    /// <summary>
    /// Stops the agent and picks a random idle blend. At 0.5 or above, the sniff sound also plays.
    /// </summary>
    public override void StopMoving(bool changeState)
    {
        if (agent != null)
        {
            agent.Stop();
        }

        if (animator != null)
        {
            float blend = Random.value;
            if (blend >= 0.5f)
            {
                sniffEvent.Start();
            }
            animator.SetFloat(HashedParameters.BLEND_IDLE, blend);
            animator.SetBool(HashedParameters.B_MOVING, false);

            if (changeState)
            {
                troopState = TroopState.Idle;
            }
        }
    }

    /// <summary>
    /// A dying dog also lets go of its victim when attacks stop.
    /// </summary>
    protected override void StopAttack()
    {
        base.StopAttack();
        if (troopState == TroopState.Dying)
        {
            ReleaseVictim();
        }
    }

    /// <summary>
    /// Same flow as in BunnyCell, but blocked while Idle or ReleasingVictim instead of through a
    /// CanAct check.
    /// </summary>
    protected override void SetupAttack(Damageable[] targets, int targetsDetected)
    {
        if (grabber == null)
        {
            base.SetupAttack(targets, targetsDetected);
            return;
        }

        if (targetsDetected == 0 || troopState == TroopState.Idle || troopState == TroopState.ReleasingVictim)
        {
            return;
        }

        Damageable victim = grabber.grabbedVictim;
        if (victim != null)
        {
            for (int i = 0; i < targetsDetected; i++)
            {
                if (targets[i] == victim)
                {
                    troopState = TroopState.Attacking;
                    return;
                }
            }
        }

        base.SetupAttack(targets, targetsDetected);

        if (troopState == TroopState.Attacking)
        {
            GrabToVictim(targets[0]);
        }
    }

    /// <summary>
    /// Applies the same speed change as a grab: minus speedReduction while the victim is held, plus
    /// on release. On release the victim is stored in lastGrabbedVictim, and unless the dog is
    /// dying it enters ReleasingVictim.
    /// </summary>
    protected void OnVictimGrabbedChanged(VictimGrabber grabber, Damageable victimGrabbed, bool released, VictimGrabber.ReleaseReason reason)
    {        
        SteeringAgent2D steeringAgent = victimGrabbed.GetComponent<SteeringAgent2D>();        
        if (steeringAgent != null)
        {
            steeringAgent.maxSpeed += released ? speedReduction : -speedReduction;
        }

        PlayerMoveController playerController = victimGrabbed.GetComponent<PlayerMoveController>();        
        if (playerController != null)
        {
            playerController.maxSpeed += released ? speedReduction : -speedReduction;
        }

        //When released, the last victin is stored to go after it again
        if(released)
        {
            lastGrabbedVictim = victimGrabbed;
            if (troopState != TroopState.Dying)
            {
                troopState = TroopState.ReleasingVictim;
            }
        }
    }
}
