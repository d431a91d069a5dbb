/*
 * Fires a tip along the muzzle's right axis and reels it back, drawing a wavy line to the muzzle,
 * through a five-state FSM in which Idle and WaitingShot share one handler. Each Update ticks the
 * FSM, whose handlers move currentPosition with MoveTowards; UpdateLine then builds the line and
 * derives tipPosition and tipDirection, and LateUpdate puts the tip there, where the next
 * MoveTowards starts. In flight, CheckCollisions circle-casts each step, damages each entity at
 * most once per shot, and sticks to or flies back from hits as flyBackMode decides. Hits are
 * announced through entityHitListeners and obstacleHitListeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using GARNOVO.Math;

/// <summary>
/// A weapon that can grab onto walls to provide beneficial movements and shortcuts.
/// </summary>
public class HookWeapon : RangedWeapon
{
    public Transform    muzzle
    {
        get { return weaponMuzzle;}
    }
    /// <summary>
    /// Bit flags, so both can be combined; CheckFlyBack tests each bit on its own.
    /// </summary>
    [System.Serializable]
    [System.Flags]
    public enum FlyBackMode
    {
        OnEnemyHit      = 1,
        OnObstacleHit   = 1<<1
    };
    /// <summary>
    /// No flag set: obstacle hits leave the tip stuck, and enemy hits let it keep flying.
    /// </summary>
    public const FlyBackMode FlyBackModeNone = 0;

    //callbacks
    public delegate void            HookEntityEvent     (HookWeapon hook, Damageable damageable, Vector3 point, Vector3 normal);
    public delegate void            HookObstacleEvent   (HookWeapon hook, Transform obstacle, Vector3 point, Vector3 normal);

    /// <summary>
    /// Raised from HitTarget after damage has been dealt, at most once per damageable per shot.
    /// </summary>
    public HookEntityEvent          entityHitListeners  ;
    /// <summary>
    /// Raised on obstacle hits and also when the tip sticks at the end of its range, in which case
    /// obstacle is null.
    /// </summary>
    public HookObstacleEvent        obstacleHitListeners;

    [SerializeField] protected Transform            weaponMuzzle                ;
    [SerializeField] protected LayerMask            impassableLayerMask;
    [SerializeField] protected LayerMask            damageableLayerMask;

    /// <summary>
    /// Set to stuckTime for end-of-range sticks and to stuckTimeOnHit for obstacle sticks; Stuck
    /// leaves once timeInState exceeds it.
    /// </summary>
    protected float currentStuckTime = 0.0f;//whenever the tip reaches obstacles, cet a target time to wait in tip before going back. Negative value means no wait, even if on FlyBackMode

    #region Target
    [SerializeField] protected HookWeaponComponent   targetPrefab;
    protected HookWeaponComponent target;

    /// <summary>
    /// True only when the target was built without a prefab; then Idle copies the target position
    /// into tipPosition and Attack snaps the tip to the muzzle.
    /// </summary>
    protected bool shouldUpdateTargetOnIdle;
    #endregion

    #region Appearance
    [Header("Appearance")]
    [SerializeField] protected LineRenderer        lineRenderer                ;
    #endregion

    #region Tip
    [SerializeField] protected HookWeaponComponent      tipPrefab                   ;
    protected HookWeaponComponent tip;
    #endregion

    /// <summary>
    /// Evaluated along the line with 0 at the muzzle end and 1 at the tip end, in both inverseLine
    /// orders, to scale the wave.
    /// </summary>
    [SerializeField] protected AnimationCurve       amplitudeOverDistance       ;

    protected Vector3 shootingDirection;
    protected Vector3 lastPosition;
    protected Vector3 startPosition;                    //the starting point of the projectile
    protected Vector3 currentPosition;                  //the current position of the projectile
    protected Vector3 lastImpactNormal;         //data sent to listeners when hit
    protected Vector3 lastImpactPosition;
    protected Vector3 tipPosition;
    protected Vector3 tipDirection;

    protected Vector3 vectorToInitialTargetPosition;    //the position of the muzzle relative to the target's position

    /// <summary>
    /// Built in Start; ready reads fsm.state without a null check, so the FSM must exist before
    /// anything queries it.
    /// </summary>
    protected GARNOVO.FSM fsm = null;
    protected const int State_Idle              = 0;
    protected const int State_WaitingShot       = 1;
    protected const int State_Flying            = 2;
    protected const int State_Stuck             = 3;
    protected const int State_Back              = 4;

    protected bool disablingViaAttackLoaded;

    #region Behaviour
    [Header("Behaviour")]
    [SerializeField]        protected float    idleSpeed                   = 2.0f      ;
    [SerializeField]        protected float    flyingSpeed                 = 10.0f     ;
    [SerializeField]        protected float    backSpeed                   = 10.0f     ;

    [Header("Hit checks")]
    [SerializeField]        protected float    radius                      = 0.5f      ;
    [SerializeField]        protected bool     checkHitsOnTipOnly          = true      ;
    /// <summary>
    /// Sets the length of targetsHit in Awake, so no cast can report more hits than this.
    /// </summary>
    [SerializeField]        protected int      maxTargetsHit               = 20        ;
    public                  FlyBackMode       flyBackMode                  = FlyBackMode.OnEnemyHit | FlyBackMode.OnObstacleHit;

    [SerializeField]        protected float    minDepth                    = -1.0f     ;
    [SerializeField]        protected float    maxDepth                    = 1.0f      ;
    /// <summary>
    /// Back returns to Idle once the tip is closer than this to the muzzle.
    /// </summary>
    [SerializeField]        protected float    distanceToRecover           = 1.0f      ;
    [SerializeField, Tooltip("Time sticked to the place where it hit before flying back")]
    protected float stuckTime              = 3.0f      ;
    /// <summary>
    /// CheckCollisions uses this as the stuck time when the tip sticks on an impassable obstacle
    /// without flying back.
    /// </summary>
    [SerializeField, Tooltip("Time sticked to the entity before going back. Negative to avoid this effect")]
    protected float stuckTimeOnHit         = -1.0f     ;

    [SerializeField, Tooltip("Get the tip stuck when it reaches the end of the range?")]
    protected bool considerEndOfRangeAsStuck = true;

    [SerializeField]        protected Vector3  targetOffset                = Vector3.right;

    [SerializeField, Range(0,1)]
    protected float oscillationIdleFactor = 1.0f;
    [SerializeField, Tooltip("Distance between points in the line")]
    protected float  resolution                = 1.0f      ;
    [SerializeField]        protected float    amplitude                   = 0.15f     ;
    [SerializeField]        protected float    frequency                   = 60.0f     ;
    [SerializeField]        protected float    waveLength                  = 3.0f      ;
    [SerializeField, Tooltip("Should be fixed at the start (false) or at the end (true). The other place is where new segments are added")]
    protected bool                          inverseLine                 = true      ;
    #endregion
    /// <summary>
    /// Reused by both casts in CheckCollisions so no array is allocated per cast; replaced with its
    /// real size in Awake.
    /// </summary>
    protected RaycastHit2D[]   targetsHit = new RaycastHit2D[0];
    protected Vector3[]        points     = new Vector3[0]     ;

    /// <summary>
    /// Cleared in Shot, so each damageable is damaged at most once per shot.
    /// </summary>
    protected HashSet<Damageable> hitDamageables = new HashSet<Damageable>();
    public float    hitRadius
    {
        get{ return radius; }
        set{ radius = value; }
    }

    public bool isWaitingShot
    {
        get{ return fsm != null && fsm.state == State_WaitingShot; }
    }
    public bool isFlying
    {
        get{ return fsm != null && fsm.state == State_Flying; }
    }
    public bool isFlyingBack
    {
        get{ return fsm != null && fsm.state == State_Back; }
    }
    public bool isStuck
    {
        get{ return fsm != null && fsm.state == State_Stuck; }
    }

    /// <summary>
    /// True from Flying until the tip is back in Idle; HookVictimGrabber reports and releases its
    /// victims once this turns false.
    /// </summary>
    public bool isAttacking
    {
        get
        {
            if (fsm == null) return false;

            switch (fsm.state)
            {
                case State_Flying:
                case State_Stuck:
                case State_Back:
                    return true;
                default:
                    return false;
            }
        }
    }

    public bool shouldHoldStuck { get; set; }

    public override bool ready
    {
        // WaitingShot is not ready, so a second attack cannot begin while one waits for its
        // animation.
        get{ return fsm.state == State_Idle && base.ready; }
    }

    /// <summary>
    /// HookVictimGrabber stores victims relative to this transform and keeps moving them with it.
    /// </summary>
    public Transform hookTransform { get { return tip.transform; } }

    protected override void Awake()
    {
        // Abs keeps the length non-negative when maxTargetsHit is set negative in the inspector.
        targetsHit = new RaycastHit2D[Mathf.Abs(this.maxTargetsHit)];
        base.Awake();
        // Running Start here builds the FSM during Awake, so fsm is set before ready or Update
        // read it.
        this.Start();
    }

    protected void OnEnable()
    {
        // After the first setup this only re-places and re-enables the existing tip and target, or
        // rebuilds whichever is missing.
        InitializeTipAndTarget();
    }

    protected void Start()
    {
        InitializeTipAndTarget();

        fsm = new GARNOVO.FSM();
        fsm.AddState(State_Idle,        Idle,    true);
        // WaitingShot reuses Idle, so the tip keeps easing toward the target while the shot
        // animation plays.
        fsm.AddState(State_WaitingShot, Idle,    true);
        fsm.AddState(State_Flying,      Flying,  true);
        fsm.AddState(State_Stuck,       Stuck,   false);
        fsm.AddState(State_Back,        Back,    false);
        fsm.Setup(State_Idle);

        lastPosition = currentPosition;

        // Builds the line once so it has points and a tipPosition before the first Update.
        UpdateLine();
    }

    protected void InitializeTipAndTarget()
    {
        if (target == null)
        {
            if (targetPrefab == null)
            {
                GameObject targetObject = new GameObject("_Hook_Target");
                target = targetObject.AddComponent<HookWeaponComponent>();

                shouldUpdateTargetOnIdle = true;
            }
            else
            {
                target = GARNOVO.GameObjectUtils.Instantiate<HookWeaponComponent>(targetPrefab.gameObject, true, null);
                shouldUpdateTargetOnIdle = false;
            }
            // Initialize hands the component's animator to muzzleAnimator; the tip is initialised
            // after the target, so when both are new the tip's animator wins.
            target.Initialize(this);
        }
        if (tip == null)
        {
            if(tipPrefab == null)
            {
                GameObject tipObject = new GameObject("_Tip");
                tip = tipObject.AddComponent<HookWeaponComponent>();
            }else
            {
                tip = GARNOVO.GameObjectUtils.Instantiate<HookWeaponComponent>(tipPrefab.gameObject, true, null);
            }
            tip.Initialize(this);
        }

        if (target != null) {
            // The target rides with the muzzle, while the tip is unparented and moved in world
            // space by UpdateTip.
            target.transform.parent = weaponMuzzle;
            target.transform.position = transform.position + targetOffset;
            target.WillEnable(this);
        }

        if (tip != null) {
            tip.transform.position = transform.position + targetOffset;
            tip.transform.parent = null;
            tip.WillEnable(this);
        }

    }

    /// <summary>
    /// WillDisable may destroy a component; its OnDestroy then calls HookComponentDestroyed, which
    /// goes back through InitializeTipAndTarget.
    /// </summary>
    protected override void OnDisable()
    {
        if (target != null) {
            target.WillDisable(this);
        }
        if (tip != null) {
            tip.WillDisable(this);
        }
        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        // OnWeaponDestroyed clears the component's back reference before destroying it, so its
        // OnDestroy does not call into this weapon.
        if (target != null) {
            target.OnWeaponDestroyed(this);
        }

        if (tip != null) {
            tip.OnWeaponDestroyed(this);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Called from a tip or target's OnDestroy; rebuilds whichever of the two
    /// InitializeTipAndTarget finds null.
    /// </summary>
    public void HookComponentDestroyed(HookWeaponComponent hookWeaponComponent)
    {
        InitializeTipAndTarget();
    }

    protected override void Shot(float chargedRatio)
    {
        // A shot while the tip is already out is ignored.
        if (fsm.state != State_Idle && fsm.state != State_WaitingShot) return;

        // Direction and start are captured once, so turning the muzzle later does not bend the
        // flight.
        shootingDirection = weaponMuzzle.right;

        startPosition = weaponMuzzle.position;
        hitDamageables.Clear();
        fsm.TransitionTo(State_Flying);
    }

    void Update()
    {
        fsm.Update(InGameTime.deltaTime);

        // Idle and WaitingShot use the inspector factor, Flying and Back full waves, and Stuck a
        // quarter.
        float    oscillationFactor   = oscillationIdleFactor;
        switch(fsm.state)
        {
            case State_Flying:
            case State_Back:
                oscillationFactor = 1.0f;
                break;

            case State_Stuck:
                oscillationFactor = 0.25f;
                break;
        }
        UpdateLine(oscillationFactor);
    }

    public override void OnAttackLoaded(WeaponClipLoader loader)
    {
        if(waitingState == WaitState.WaitForReload)
            waitingState = WaitState.None;

        if(weaponDelegate != null)
            weaponDelegate.OnWeaponReady(this);

        if (mAttackingContinuously && waitingState == WaitState.None)
        {
            KeepAttackingContinuous(currentTarget, true);
        }
    }

    public override void Attack(float chargeTime_ = 0, Damageable damageable = null)
    {
        // base.Attack decides whether to wait for the animation; only then does the hook enter
        // WaitingShot, and Shot later launches it.
        base.Attack(chargeTime_, damageable);
        if(waitingState == WaitState.WaitForAnimation)
        {
            if(shouldUpdateTargetOnIdle)
            {
                // Without a prefab target, the tip is snapped to the muzzle so the shot starts
                // from there.
                tipPosition = weaponMuzzle.position;

                lastPosition    = tipPosition;
                currentPosition = lastPosition;
                UpdateTip(tipPosition, tipDirection);
            }
            fsm.TransitionTo(State_WaitingShot);
        }
    }

    protected void Idle(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            // Entering WaitingShot skips this; entering Idle runs base.StopAttack and then puts
            // back these three fields as they were before it.
            if(fsm.state != State_WaitingShot)
            {
                bool oldAttackingContinuously   = mAttackingContinuously   ;
                WaitState oldWaitingState       = this.waitingState        ;
                bool oldWaitingEndAnimation     = this.waitingEndAnimation ;
                base.StopAttack();

                this.waitingState               = oldWaitingState       ;
                this.waitingEndAnimation        = oldWaitingEndAnimation;
                mAttackingContinuously          = oldAttackingContinuously;
            }

            if (this.muzzleAnimator != null)
            {
                this.muzzleAnimator.SetBool(HashedParameters.B_FLYING, false);
                this.muzzleAnimator.SetBool(HashedParameters.B_ACTIVE, false);
            }
            if(shouldUpdateTargetOnIdle) tipPosition = target.position;
        }
        if(timeInState < 0.0f && this.muzzleAnimator != null)
        {
            this.muzzleAnimator.SetBool(HashedParameters.B_ACTIVE, true);
        }

        // Idle speed (default 2) is slow, so the tip eases toward the target rather than jumping.
        MoveTowards(idleSpeed*deltaTime, target.position);
    }

    protected void Flying(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            // Forces a looping attack animation for the flight, then restores the setting.
            bool originalLoopAttackAnimation= this.loopAttackAnimation;
            this.loopAttackAnimation        = true;
            this.PlayAnimationWeapon(this.isCharged);
            this.loopAttackAnimation        = originalLoopAttackAnimation;

            if (this.muzzleAnimator != null)
            {
                this.muzzleAnimator.SetBool(HashedParameters.B_FLYING, true);
            }
        }
        // With a negative timeInState the tip does not move this update and the flying flag is
        // cleared.
        if(timeInState < 0.0f)
        {
            if (this.muzzleAnimator != null)
            {
                this.muzzleAnimator.SetBool(HashedParameters.B_FLYING, false);
            }
            return;
        }

        // Distance grows with time, not with the tip's own steps: with flyingSpeed 10, after 0.3 s
        // the target is 3 units out, and it stops at rangeDistance.
        float    distanceSoFar   = this.flyingSpeed*timeInState;
        if(distanceSoFar > rangeDistance) distanceSoFar = rangeDistance;
        target.position = startPosition + distanceSoFar * shootingDirection;
        // The tip chases the target at the same speed and casts its step, which may switch the
        // state to Stuck or Back.
        MoveTowards(flyingSpeed*deltaTime, target.position, true);


        // Skipped when CheckCollisions has just stuck the tip.
        if(distanceSoFar >= rangeDistance && fsm.state != State_Stuck)//reached the end of the weapon's effectiveness distance
        {
            if(considerEndOfRangeAsStuck)
            {
                // Listeners get a null obstacle here; HookWeaponAudio still plays its hit sound at
                // this point.
                if (this.obstacleHitListeners != null)
                {
                    Vector3 normal;
                    if(this.weaponMuzzle != null)
                    {
                        // With no surface hit, the normal points from the muzzle to the tip.
                        normal = (currentPosition - this.weaponMuzzle.position).normalized;
                    }else
                    {
                        normal = shootingDirection;
                    }
                    this.obstacleHitListeners(this, null, currentPosition, normal);
                }

                // End-of-range sticks wait stuckTime (default 3 s).
                currentStuckTime    = stuckTime;
                fsm.TransitionTo(State_Stuck);
            }else
            {
                fsm.TransitionTo(State_Back);
            }
        }
    }

    protected void Stuck(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            // Places the tip at the stored tipPosition and tipDirection, which after an obstacle
            // hit are the contact point and surface normal.
            UpdateTip(tipPosition, tipDirection);

            if (this.muzzleAnimator != null)
            {
                this.muzzleAnimator.SetTrigger(HashedParameters.TR_GENERIC);
            }
        }
        // With a negative currentStuckTime any non-negative timeInState passes, so the tip heads
        // back at once.
        if(timeInState > currentStuckTime)
        {
            fsm.TransitionTo(State_Back);
        }

        // Moving by zero sets currentPosition to the tip's present position, holding the line end
        // there while the target follows it.
        MoveTowards(0, currentPosition);

        target.position = currentPosition;
    }

    protected void Back(bool changedState, float timeInState, float deltaTime)
    {
        if(changedState)
        {
            if(this.muzzleAnimator != null)
            {
                this.muzzleAnimator.SetBool(HashedParameters.B_FLYING, true);
            }
        }

        MoveTowards(backSpeed*deltaTime, weaponMuzzle.position);

        target.position = currentPosition;

        // With distanceToRecover 1 the hook goes Idle as soon as it is within 1 unit of the
        // muzzle, not exactly at it.
        if((weaponMuzzle.position - currentPosition).magnitude < distanceToRecover)
        {
            fsm.TransitionTo(State_Idle);
        }
    }

    public override void StopAttack()
    {
        // The tip is reeled back through Back rather than snapped home, and a disabled weapon is
        // left in its state.
        if(fsm.state != State_Idle && enabled)
        {
            fsm.TransitionTo(State_Back);
        }
        base.StopAttack();
    }

    public override void AimAtTarget(Vector3 position)
    {
        VectorMath.TransformLookAt(weaponMuzzle, position, Constants.V3_FORWARD);
    }

    void MoveTowards(float amount, Vector3 targetPosition, bool updatePhysics = false)
    {
        // Starts from the tip transform, which LateUpdate placed at the wave-offset tipPosition,
        // not from the last currentPosition.
        lastPosition = tip.transform.position;

        currentPosition = Vector3.MoveTowards(lastPosition, targetPosition, amount);

        if(updatePhysics)
            CheckCollisions();
    }
    /// <summary>
    /// Check if the updated position of the projectile is overlapping any objects that can provide cover or can be damaged
    /// </summary>
    public void CheckCollisions()
    {
        // With checkHitsOnTipOnly the cast covers just the tip's step; otherwise it covers the
        // whole line from the muzzle.
        Vector2     castOrigin  = weaponMuzzle.position;
        if(this.checkHitsOnTipOnly) castOrigin = lastPosition;

        Vector2     castDestiny = currentPosition;
        int castHits = 0;

        Vector2 direction   = castDestiny - castOrigin;
        float distance      = direction.magnitude;
        direction.Normalize();

        // Entities and walls are found together in this first cast.
        int layerMask       = this.damageableLayerMask.value | this.impassableLayerMask.value;
        // Returns how many hits it stored in targetsHit, never more than its length.
        castHits            = Physics2D.CircleCastNonAlloc(castOrigin, radius, direction, targetsHit, distance, layerMask, minDepth, maxDepth);

        bool obstacleHit    = false;
        Vector3 pointHit    = currentPosition;
        Vector3 normalHit   = Vector3.up;
        Transform obstacle  = null;

        if (castHits > 0)
        {
            int nHits = 0;
            for(int i = 0; i < castHits && i < targetsHit.Length; i++)
            {
                RaycastHit2D hit1   = targetsHit[i];
                Transform other     = hit1.transform;
                if (other == null) continue;
                // Skips the wielder so the hook does not hit its own attacker.
                if(other == this.attacker) continue;

                // The first impassable result ends the loop, and the wall-only cast below is then
                // skipped.
                obstacleHit         = LayerMaskExtensions.ContainsObject(this.impassableLayerMask, other.gameObject);
                if(obstacleHit)
                {
                    pointHit        = hit1.point;
                    normalHit       = hit1.normal;
                    obstacle        = hit1.transform;
                    break;
                }

                nHits               += OnEntityHit(other, hit1.point, hit1.normal);
                // With OnEnemyHit set, the first damageable counted sends the tip back and ends
                // the loop; without it the tip keeps flying through enemies.
                if(CheckFlyBack(obstacleHit, nHits))
                {
                    fsm.TransitionTo(State_Back);
                    break;
                }
                if(obstacleHit) break;
            }
        }
        // The second cast checks walls only, always from lastPosition, so the tip's own step is
        // checked even when the first cast started at the muzzle.
        if(!obstacleHit)    //also check from the last position to the current to avoid teleportation
        {
            castOrigin      = this.lastPosition;

            direction       = castDestiny - castOrigin;
            distance        = direction.magnitude;
            direction.Normalize();

            castHits        = Physics2D.CircleCastNonAlloc(
                                this.lastPosition, radius, direction, targetsHit,
                                distance, this.impassableLayerMask.value, minDepth, maxDepth                    
                                );
            obstacleHit     = castHits > 0;
            if(obstacleHit)
            {
                // Uses the first stored hit.
                RaycastHit2D hit1   = targetsHit[0];
                pointHit            = hit1.point;
                obstacle            = hit1.transform;
                normalHit           = hit1.normal;
            }
        }

        if (obstacleHit)
        {
            // Target and tip are pinned to the contact and the tip is turned along the surface
            // normal.
            target.position = pointHit;
            tipPosition     = pointHit;
            tipDirection    = normalHit;
            UpdateTip(tipPosition, tipDirection);

            if (this.obstacleHitListeners != null)
                this.obstacleHitListeners(this, obstacle, pointHit, normalHit);

            // With OnObstacleHit set the hook returns at once; otherwise it sticks for
            // stuckTimeOnHit.
            if(CheckFlyBack(obstacleHit, 0))
            {
                fsm.TransitionTo(State_Back);
            }else
            {
                currentStuckTime = stuckTimeOnHit;
                fsm.TransitionTo(State_Stuck);
            }
        }
    }

    /// <summary>
    /// Example: flyBackMode = OnEnemyHit (1) gives false for an obstacle, since 1 &amp; 2 is 0, and
    /// true for an entity pass with nHits 1; the default, both flags, gives true in either case.
    /// </summary>
    bool CheckFlyBack(bool obstacleHit, int nHits)
    {
        if(
            (obstacleHit && (
            this.flyBackMode & FlyBackMode.OnObstacleHit) == FlyBackMode.OnObstacleHit) ||
            (!obstacleHit && ((this.flyBackMode & FlyBackMode.OnEnemyHit) == FlyBackMode.OnEnemyHit)
            && nHits > 0)
        )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns 1 for any living damageable it may hurt, even when HitTarget ignores it as already
    /// hit this shot, so such contacts still count toward fly-back; returns 0 for non-damageables,
    /// teammates without friendly fire and the dead.
    /// </summary>
    protected virtual   int  OnEntityHit(Transform other, Vector3 impactPosition, Vector3 impactNormal)
    {
        Damageable  damageable  = other.GetComponent<Damageable>();
        if (damageable != null)
        {
            if((damageable.teamID == this.teamID && !allowFriendlyFire) || damageable.isDead)
            {
                return 0   ;
            }

            HitTarget(damageable, impactPosition, impactNormal);
            return 1;
        }
        return 0    ;
    }

    protected void HitTarget(Damageable damageable, Vector3 impactPosition, Vector3 impactNormal)
    {
        //avoid hitting the same damageable twice
        if(this.hitDamageables.Contains(damageable)) return;
        hitDamageables.Add(damageable);

        // Stored before DealDamage, which passes them to ReceiveDamage.
        lastImpactNormal    = impactNormal  ;
        lastImpactPosition  = impactPosition;

        this.DealDamage(damageable, false);

        if (entityHitListeners != null)
        {
            // Listeners run after the damage, so a grabber may receive a victim that has just
            // died; HookVictimGrabber drops dead victims on its next LateUpdate.
            entityHitListeners(this, damageable, impactPosition, impactNormal);
        }
    }

    protected override void DealDamage(Damageable damageable, bool charged)
    {
        if (damageable == null) return;

        // TransferDamages fills this local array and WeaponWillDamage may change it before
        // ReceiveDamage applies it.
        Damage[] transferredDamages = null;
        this.TransferDamages(damageable, ref transferredDamages, charged, this.forceCopyDamages);
        this.WeaponWillDamage(damageable, ref transferredDamages);

        int victimLifeChange        = damageable.ReceiveDamage(
            transferredDamages,
            this.additionalDamages,
            this.teamID,
            lastImpactPosition,
            lastImpactNormal,
            this.attacker,
            1.0f
        );
        // NotifyDamage receives the life change that ReceiveDamage returned.
        NotifyDamage(victimLifeChange, damageable);
        RestoreDamages(ref this.damages);
    }

    protected void UpdateLine(float oscillationAmplitudeFactor = 1.0f)
    {
        Vector3 start       = currentPosition;
        // The muzzle end is pushed 0.1 along world Z.
        Vector3 end         = weaponMuzzle.position + Vector3.forward * 0.1f;
        // Swapping only changes which end the points start from; in both orders the tip end lies
        // at currentPosition.
        if(inverseLine)
        {
            Vector3 temp    = start;
            start           = end;
            end             = temp;
        }
        
        Vector3 direction   = start - end;
        float distance      = direction.magnitude;
        direction.Normalize();

        // Perpendicular to the line in the XY plane; each point is offset along it, scaled by the
        // state's factor and amplitude.
        Vector3 normal      = Vector3.Cross(direction, Vector3.forward);
        normal             *= oscillationAmplitudeFactor;

        // Example: a 3.5-unit line with resolution 1 gives floor(3.5)+1 = 4 points and segments of
        // about 1.17; a line under 1 unit still gets 2.
        int numPoints       = Mathf.FloorToInt(distance / this.resolution) + 1;
        if (numPoints < 2)
            numPoints       = 2;

        // Grows only when more points are needed; it is never shrunk.
        if (numPoints > points.Length)
            points      = new Vector3[numPoints];        //resize

        //apply the actual segment count
        if (numPoints != lineRenderer.positionCount)
            lineRenderer.positionCount = numPoints;

        float traveled      = 0;
        float distPerSegment= distance/(numPoints-1);
        Vector3 lastPoint   = end;
        normal *= this.amplitude;

        float maxDistanceInv= 1.0f/distance;
        // Time term of the sine; waveLength scales the distance term, so the wave travels along
        // the line over time.
        float    timeX      = (InGameTime.time) * this.frequency;

        for (int i = 0; i < numPoints; i++)
        {
            // The curve input runs from 0 at the muzzle to 1 at the tip in both orders.
            float    factor = amplitudeOverDistance.Evaluate(inverseLine? 1.0f - (traveled*maxDistanceInv) : traveled*maxDistanceInv);
            Vector3 lastPointOffset = (Mathf.Sin(timeX + this.waveLength * traveled))*factor * normal;  //offset each segment by a sinus wave

            points[i]       = lastPoint + lastPointOffset;       //set next position
            lastPoint       += distPerSegment*direction;            //advance towards the target
            traveled        += distPerSegment;
        }
        lineRenderer.SetPositions(points);

        // Whichever end sits at currentPosition becomes tipPosition, wave offset included;
        // LateUpdate then moves the tip transform there.
        if (!inverseLine)
            tipPosition     = points[numPoints-1];
        else
            tipPosition     = points[0];
        if (numPoints > 1)
            tipDirection    = (tipPosition - points[numPoints-2]).normalized;
        else
            tipDirection    = direction;
    }

    void LateUpdate()
    {
        // Runs after Update's line build, so the tip matches this frame's line.
        UpdateTip(tipPosition, tipDirection);
    }

    protected void UpdateTip(Vector3 position, Vector3 direction)
    {
        if(this.tip == null) return;

        // Turns the tip's right axis along the direction flattened onto the plane whose normal is
        // Constants.V3_FORWARD, then moves it.
        this.tip.transform.right = Vector3.ProjectOnPlane(direction, Constants.V3_FORWARD);
        this.tip.transform.position = position;
    }
}
