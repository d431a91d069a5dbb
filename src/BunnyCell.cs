/*
 * Drives a wall-crawling troop that grabs enemies, carries a charging bomb and repairs damaged
 * allies. UpdateCustom calls one handler per troopState, and each handler does its entry work when
 * changedState is set, its teardown when shouldCleanUp is set, and moves on by assigning
 * troopState. Detector callbacks, grabber events and damage events set the states and targets that
 * those handlers then act on. A bomb countdown in currentBombChargeTime runs alongside whatever
 * state is active. Grabbing a victim or taking damage starts it, and UpdateCustom fires the weapon
 * once it is fully charged.
 */
using GARNOVO.FMODExtensions;
using UnityEngine;

public class BunnyCell : Troop
{
    [SerializeField]
    protected Rigidbody2D rigidbody;

    [Tooltip("Used to detect enemies, to jump towards them")]
    [SerializeField]
    protected TargetsRangeDetector enemiesDetector;

    [Tooltip("Wall crawler behaviour")]
    [SerializeField]
    protected WallCrawler wallCrawler;

    [Tooltip("Particles to show the charging state of the bomb backpack")]
    [SerializeField]
    protected ParticleSystem electricityParticles;

    [Tooltip("After a victim has been released, how much time should pass before a new one can be grabbed")]
    [SerializeField]
    protected float secondsAfterRelease = 1;
    /// <summary>
    /// Subtracted from a grabbed victim's maxSpeed while it is held and added back on release, in
    /// OnVictimGrabbedChanged.
    /// </summary>
    public float speedReduction = 0.4f;

    [Tooltip("Impulse applied when the victim get released")]
    [SerializeField]
    protected float releaseForce = 3;

    [Tooltip("When damage, should start the explosion count down?")]
    [SerializeField]
    protected bool startCountDownOnDamage = true;

    /// <summary>
    /// Bomb countdown in seconds. Any negative value means no countdown, and a positive value means
    /// it is running. Starting it sets float.Epsilon, which passes the &gt; 0 check in UpdateCustom
    /// while the &lt; 0 guards keep it from being restarted.
    /// </summary>
    protected float currentBombChargeTime = -1;

    [Tooltip("Number of particles shown when the bomb is armed, to show the state")]
    [SerializeField]
    protected int maxElectricityParticles = 15;

    #region Repair state
    [Tooltip("Used to detect allies, to repair them")]
    [SerializeField]
    protected TargetsRangeDetector alliesDetector;

    [Tooltip("Health per second restored to allies")]
    [SerializeField]
    protected float healthRepairedPerSecond = 50;

    [Tooltip("Seconds repairing before proceeding to other tasks")]
    [SerializeField]
    protected float secondsRepairing = 4;

    [Tooltip("After an ally has been repaired, how much time should pass before repairing a new one")]
    [SerializeField]
    protected float secondsAfterRepair = 1;

    /// <summary>
    /// InGameTime.time before which OnDamagedAllyDetected takes no new repair target. The value -1
    /// lets the first repair start at once, and cleanup in Repairing pushes it forward by
    /// secondsAfterRepair.
    /// </summary>
    protected float nextRepairTime = -1;
    #endregion

    [SerializeField]
    protected VictimGrabber grabber;
    /// <summary>
    /// Ally being repaired. While it is non-null, OnDamagedAllyDetected will not choose another
    /// ally.
    /// </summary>
    protected Damageable repairTarget;
    /// <summary>
    /// Fractional health still owed to repairTarget, carried between frames so that only whole
    /// points are applied.
    /// </summary>
    protected float cumulativeHealthRepaired;

    [SerializeField]
    protected FMODEventWrapper repairEvent;

    #region Animator Parameters
    /// <summary>
    /// Hashed once for the class. UpdateAnimator sets it on every call to whether the state is
    /// Repairing.
    /// </summary>
    public static int B_REPAIRING = Animator.StringToHash("B_Repairing");

    #endregion

    protected bool releasedByPlayer;

    /// <summary>
    /// Subscribes to this troop's own damage, which can start the bomb, and to grab changes.
    /// OnDestroy removes the same handlers.
    /// </summary>
    protected override void Start()
    {
        if (damageable)
        {
            damageable.listenersDamage += OnTroopDamaged;
        }

        // The repair sound is bound to this transform so Repairing can start and stop it.
        repairEvent.Initialize(transform);
        grabber.victimListeners += OnVictimGrabbedChanged;

        base.Start();
    }

    /// <summary>
    /// Detector subscriptions are tied to OnEnable and OnDisable, so a disabled troop stops
    /// reacting to detections. Dying disables the troop by setting enabled to false.
    /// </summary>
    private void OnEnable()
    {
        if (enemiesDetector != null)
        {
            enemiesDetector.listeners += OnEnemyDetectedClose;
        }

        if (alliesDetector != null)
        {
            alliesDetector.listeners += OnDamagedAllyDetected;
        }

        if (electricityParticles != null)
        {
            // Emission starts at zero, and the bomb countdown raises it as the charge grows.
            electricityParticles.SetEmissionRateOverTime(0);
        }
    }

    /// <summary>
    /// Mirrors OnEnable, and also stops the electricity particles and halts the crawler.
    /// </summary>
    private void OnDisable()
    {
        if (enemiesDetector != null)
        {
            enemiesDetector.listeners -= OnEnemyDetectedClose;
        }

        if (electricityParticles != null)
        {
            electricityParticles.Stop();
        }

        if (alliesDetector != null)
        {
            alliesDetector.listeners -= OnDamagedAllyDetected;
        }

        if (wallCrawler != null)
        {
            wallCrawler.Stop(true);
        }
    }

    protected override void OnDestroy()
    {
        if (damageable)
        {
            damageable.listenersDamage -= OnTroopDamaged;
        }
        if (repairEvent != null)
        {
            repairEvent.Stop();
        }
        grabber.victimListeners -= OnVictimGrabbedChanged;

        base.OnDestroy();
    }

    /// <summary>
    /// Resets both timers to -1, so the troop starts with no countdown running and no repair
    /// cooldown. It then faces the other way with a 50% chance.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        currentBombChargeTime = -1;
        nextRepairTime = -1;

        if (Random.value < 0.5f)
        {
            TurnBack();
        }
    }

    /// <summary>
    /// Flips facing by adding 180 degrees to the y Euler angle, wrapped with % 360. For example, 0
    /// becomes 180, and 270 becomes 450, which wraps to 90.
    /// </summary>
    public void TurnBack()
    {
        Vector3 rotation = transform.eulerAngles;
        rotation.y += 180;
        rotation.y = rotation.y % 360;
        transform.eulerAngles = rotation;
    }

    /// <summary>
    /// Maps troopState to animator parameters and does nothing without an active animator. Idle,
    /// Moving and Jumping all show the moving animation.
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
            case TroopState.Moving:
            case TroopState.Jumping:
                {
                    animator.SetBool(HashedParameters.B_MOVING, true);
                    break;
                }
            case TroopState.ReleasingToExplode:
                {
                    animator.SetTrigger(HashedParameters.TR_GENERIC);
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

        // Set after the state switch so leaving Limbo always restores the alive flag, whatever
        // the new state is.
        if (previousState == TroopState.Limbo)
        {
            animator.SetBool(HashedParameters.B_ALIVE, true);
        }

        // These two flags are recomputed on every call, so they turn off as soon as the state
        // leaves Repairing or Attacking.
        animator.SetBool(B_REPAIRING, troopState == TroopState.Repairing);
        animator.SetBool(HashedParameters.B_ATTACK, troopState == TroopState.Attacking);
    }

    /// <summary>
    /// Runs the base update, then the handler for the current state, then advances the bomb
    /// countdown whatever the state is.
    /// </summary>
    public override void UpdateCustom(float deltaTime, float timeScale)
    {
        base.UpdateCustom(deltaTime, timeScale);

        switch (troopState)
        {
            case TroopState.Idle:
            case TroopState.Moving:
            case TroopState.Jumping:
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
            case TroopState.ReleasingToExplode:
                {
                    ReleasingToExplode();
                    break;
                }
            case TroopState.Repairing:
                {
                    Repairing();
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

        if (currentBombChargeTime > 0)
        {
            currentBombChargeTime += deltaTime;

            if (weapon != null)
            {
                weapon.chargeTime = currentBombChargeTime;

                // Emission follows the weapon's chargeRatio. With maxElectricityParticles at 15, a
                // ratio of 0.4 gives 6 per second, and Mathf.Lerp clamps ratios above 1 to 15.
                float numParticleRatio = Mathf.Lerp(0, maxElectricityParticles, weapon.chargeRatio);
                if (electricityParticles != null)
                {
                    electricityParticles.SetEmissionRateOverTime(numParticleRatio);
                }

                // At full charge the weapon fires with timeToCharge, and the countdown returns to
                // -1 so a new grab or hit can start it again.
                if (weapon.chargeRatio >= 1)
                {
                    weapon.Attack(weapon.timeToCharge);
                    currentBombChargeTime = -1;
                }
            }
        }
    }

    /// <summary>
    /// On entry, measures the distance to targetStartPosition and converts it to a travel time of
    /// distance divided by crawler speed, or 1 second without a crawler. For example, 6 units at
    /// speed 2 gives 3 seconds, after which the state becomes Moving.
    /// </summary>
    protected override void GoingToStartPosition()
    {
        if (shouldCleanUp)
        {
            if (wallCrawler != null)
            {
                wallCrawler.Play();
            }

            // Cleanup resumes the crawler, snaps z to 0 and re-enables everything through
            // EnableAll.
            Vector3 pos = transform.position;
            pos.z = 0;
            transform.position = pos;

            EnableAll();
            return;
        }

        if (changedState)
        {
            lastStateCall = GoingToStartPosition;
            initialPosition = transform.position;

            // The target's z is copied from the start position, so the distance only counts x and
            // y.
            targetStartPosition.z = initialPosition.z;
            float distanceStart = Vector3.Magnitude(initialPosition - targetStartPosition);
            sqrDistanceToStart = distanceStart * distanceStart;

            targetStateTime = 1;
            if (wallCrawler != null)
            {
                targetStateTime = distanceStart / wallCrawler.currentMovementSpeed;
                wallCrawler.Stop(true);
            }
        }
        else if (timeInState > targetStateTime)
        {
            troopState = TroopState.Moving;
        }
    }

    /// <summary>
    /// Holding a victim overrides movement and switches straight to Attacking. On entry, restarts
    /// the crawler and stops any weapon attack.
    /// </summary>
    protected void Moving()
    {
        if (shouldCleanUp)
        {
            if (wallCrawler != null)
            {
                // On cleanup the crawler is stopped, passing whether troopState is Dying.
                wallCrawler.Stop(troopState == TroopState.Dying);
            }
            return;
        }

        if (grabber != null && grabber.grabbedVictim != null)
        {
            troopState = TroopState.Attacking;
            return;
        }

        if (changedState)
        {
            lastStateCall = Moving;
            if (wallCrawler != null)
            {
                wallCrawler.Play();
            }

            if (weapon != null)
            {
                weapon.StopAttack();
            }
        }
    }

    /// <summary>
    /// The crawler is paused with Stop(false) on entry and resumed on cleanup, while the grabber
    /// keeps holding the victim.
    /// </summary>
    protected void Attacking()
    {
        if (shouldCleanUp)
        {
            if (wallCrawler != null)
            {
                wallCrawler.Play();
            }
            return;
        }

        if (changedState)
        {
            if (wallCrawler != null)
            {
                wallCrawler.Stop(false);
            }
            lastStateCall = Attacking;
        }
    }

    /// <summary>
    /// On entry, stops the weapon and restores a gravity scale of 1. After secondsAfterRelease
    /// seconds in this state, returns to Moving.
    /// </summary>
    protected virtual void Releasing()
    {
        if (changedState)
        {
            if (weapon != null)
            {
                weapon.StopAttack();
            }

            if (rigidbody != null)
            {
                rigidbody.gravityScale = 1;
            }
        }

        if (timeInState > secondsAfterRelease)
        {
            troopState = TroopState.Moving;
        }
    }

    /// <summary>
    /// Only halts the crawler on entry. This handler itself never leaves the state.
    /// </summary>
    protected void ReleasingToExplode()
    {
        if (changedState && wallCrawler != null)
        {
            wallCrawler.Stop(true);
        }
    }

    /// <summary>
    /// Repairs for at most secondsRepairing. Returns to Moving when time runs out, when the target
    /// is missing, dead or inactive, or when it is back at initialHealth.
    /// </summary>
    protected void Repairing()
    {
        if (shouldCleanUp)
        {
            // Cleanup starts the cooldown and drops the target, so another ally can be picked
            // after secondsAfterRepair.
            nextRepairTime = InGameTime.time + secondsAfterRepair;
            repairTarget = null;
            repairEvent.Stop();
            return;
        }

        if (changedState)
        {
            repairEvent.Start();
            lastStateCall = Repairing;
            cumulativeHealthRepaired = 0;
        }

        if (timeInState > secondsRepairing
            || repairTarget == null
            || repairTarget.isDead
            || !repairTarget.gameObject.activeInHierarchy)
        {
            troopState = TroopState.Moving;
            return;
        }

        //Do the repair
        cumulativeHealthRepaired += InGameTime.deltaTime * army.timeScale * healthRepairedPerSecond;

        // Healing accrues fractionally, and only whole points are applied. For example, 50 per
        // second at deltaTime 0.016 and timeScale 1 adds 0.8. The next frame reaches 1.6, so 1
        // point is applied and 0.6 carries over.
        if (cumulativeHealthRepaired >= 1)
        {
            int hpIncrement = Mathf.FloorToInt(cumulativeHealthRepaired);
            repairTarget.ModifyHealth(hpIncrement, transform);
            cumulativeHealthRepaired -= hpIncrement;
        }

        // Exact equality with initialHealth ends the repair once the ally is fully healed.
        if (repairTarget.health == repairTarget.initialHealth)
        {
            troopState = TroopState.Moving;
        }
    }

    /// <summary>
    /// On entry, stops the crawler, drops any victim and disables this component. Disabling
    /// triggers OnDisable and its unsubscriptions.
    /// </summary>
    protected void Dying()
    {
        if (changedState)
        {
            if (wallCrawler != null)
            {
                wallCrawler.Stop(true);
            }
            ReleaseVictim();

            this.enabled = false;
        }
    }

    #region Victim Grab Behaviour
    /// <summary>
    /// Ignored while Attacking. An empty detection releases any victim; otherwise SetupAttack
    /// decides whether to grab.
    /// </summary>
    protected void OnEnemyDetectedClose(TargetsRangeDetector detector)
    {
        if (troopState == TroopState.Attacking)
        {
            return;
        }

        if (detector.targetsDetected == 0)
        {
            ReleaseVictim();
        }
        else
        {
            SetupAttack(detector.targets, detector.targetsDetected);
        }
    }

    /// <summary>
    /// Climbs toward the candidate only while Moving or Jumping, and only with a ledgeClimber
    /// present.
    /// </summary>
    protected void JumpTowardsEnemy(Damageable candidateVictim)
    {
        if (ledgeClimber == null || candidateVictim == null)
        {
            return;
        }

        if (troopState != TroopState.Moving && troopState != TroopState.Jumping)
        {
            return;
        }

        ledgeClimber.ClimbTo(candidateVictim.transform.position, true);
    }

    /// <summary>
    /// Grabs only when CanAct allows it. It then stops movement, enters Attacking and starts the
    /// bomb countdown unless one is already running.
    /// </summary>
    protected void GrabToVictim(Damageable candidateVictim)
    {
        if (grabber == null
            || !CanAct())
        {
            return;
        }

        grabber.GrabToVictim(candidateVictim);

        StopMoving(false);
        troopState = TroopState.Attacking;

        if (currentBombChargeTime < 0)
        {
            // float.Epsilon is the smallest positive float. It is enough to mark the countdown as
            // running without adding real time to it.
            currentBombChargeTime = float.Epsilon;
            if (electricityParticles != null)
            {
                electricityParticles.Play();
                ParticleSystem.EmissionModule emissionModule = electricityParticles.emission;
                emissionModule.enabled = true;
            }
        }
    }

    protected void OnVictimDead(Damageable damageable)
    {
        ReleaseVictim();
    }

    protected void ReleaseVictim()
    {
        //This can happen when we arrive to the battle zone
        if (grabber == null)
        {
            return;
        }

        //The releasing state is only triggered when we were grabbing something and this release happens
        if (grabber.grabbedVictim != null)
        {
            troopState = TroopState.ReleasingVictim;
        }

        grabber.ReleaseVictim();
    }

    /// <summary>
    /// Damage also starts the countdown when startCountDownOnDamage is set and none is running.
    /// Emission is set to 0 so the particles build up from nothing.
    /// </summary>
    protected void OnTroopDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
    {
        if (startCountDownOnDamage && currentBombChargeTime < 0)
        {
            currentBombChargeTime = float.Epsilon;
            if (electricityParticles != null)
            {
                electricityParticles.Play();
                ParticleSystem.EmissionModule emissionModule = electricityParticles.emission;
                emissionModule.enabled = true;
                electricityParticles.SetEmissionRateOverTime(0);
            }
        }
    }
    #endregion

    /// <summary>
    /// Ignored while GoingToStartPosition; otherwise, stopping the attack means letting the victim
    /// go.
    /// </summary>
    protected override void StopAttack()
    {
        if (troopState == TroopState.GoingToStartPosition)
        {
            return;
        }

        ReleaseVictim();
    }

    /// <summary>
    /// Without a grabber, this defers to the base class. If the held victim is among the detected
    /// targets, the troop stays Attacking without grabbing again. Otherwise the base class chooses,
    /// and if that leaves the troop Attacking, the first target is grabbed.
    /// </summary>
    protected override void SetupAttack(Damageable[] targets, int targetsDetected)
    {
        if (grabber == null)
        {
            base.SetupAttack(targets, targetsDetected);
            return;
        }

        if (targetsDetected == 0 || !CanAct())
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
    /// Detections are ignored once the troop is finished, or while it is grabbing or releasing.
    /// </summary>
    public override void OnTargetDetected(TargetsRangeDetector detector)
    {
        if (isFinished)
        {
            return;
        }

        if (troopState == TroopState.Attacking || troopState == TroopState.ReleasingToExplode || troopState == TroopState.ReleasingVictim)
        {
            return;
        }

        base.OnTargetDetected(detector);
    }

    /// <summary>
    /// This troop never jumps, and ShouldJump reports a valid decision not to jump.
    /// </summary>
    public override bool CanJump()
    {
        return false;
    }

    public override bool ShouldJump(Vector3 ledgePosition, out bool validDecision)
    {
        validDecision = true;
        return false;
    }

    /// <summary>
    /// Acts only while Moving or Jumping, after the repair cooldown, and with no current target. It
    /// takes the first detected entry that is not itself, passes the health check and matches the
    /// army's team, then enters Repairing. If none qualifies, the target stays cleared.
    /// </summary>
    protected void OnDamagedAllyDetected(TargetsRangeDetector detector)
    {
        if (troopState != TroopState.Moving && troopState != TroopState.Jumping)
        {
            return;
        }

        if (InGameTime.time < nextRepairTime || repairTarget != null)
        {
            return;
        }

        if (detector.targetsDetected == 0)
        {
            if (troopState == TroopState.Repairing)
            {
                troopState = TroopState.Moving;
            }

            return;
        }

        for (int i = 0; i < detector.targetsDetected; i++)
        {
            Damageable victim = detector.targets[i];

            if (victim == damageable)
            {
                continue;
            }

            if ((victim.isDead || victim.health == victim.initialHealth) && victim.gameObject.activeInHierarchy)
            {
                continue;
            }

            // The team filter applies only when the troop belongs to an army.
            if (army != null && army.teamID != victim.teamID)
            {
                continue;
            }

            repairTarget = victim;
            troopState = TroopState.Repairing;
            return;
        }

        repairTarget = null;
    }

    /// <summary>
    /// Slows the victim by speedReduction on whichever movement components it has, and adds it back
    /// on release: maxSpeed 3 becomes 2.6 while held, then 3 again. An escaped victim leads to
    /// ReleasingToExplode; any other release leads to ReleasingVictim.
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

        if (released)
        {
            if (reason == VictimGrabber.ReleaseReason.VictimEscaped)
            {
                troopState = TroopState.ReleasingToExplode;
            }
            else
            {
                troopState = TroopState.ReleasingVictim;
            }
        }
    }

    /// <summary>
    /// False in the states where a grab or attack must not begin: dying, limbo, returning to start,
    /// and both releasing states.
    /// </summary>
    protected bool CanAct()
    {
        switch (troopState)
        {
            case TroopState.Dying:
            case TroopState.Limbo:
            case TroopState.GoingToStartPosition:
            case TroopState.ReleasingVictim:
            case TroopState.ReleasingToExplode:
                return false;
            default:
                return true;
        }
    }
}
