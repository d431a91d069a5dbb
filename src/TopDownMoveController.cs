using UnityEngine;
using GARNOVO;

public class TopDownMoveController : PlayerMoveController
{
    public static int hashed_F_SpeedChange = Animator.StringToHash("F_SpeedChange");

    public static int hashed_B_Burst = Animator.StringToHash("B_Burst");

    public static int hashed_TR_Burst = Animator.StringToHash("TR_Burst");

    /// <summary>
    /// newBursts is the value being set, initialBursts the maximum, and currentBursts the count
    /// before the change.
    /// </summary>
    public delegate void BurstEvent(TopDownMoveController controller, int newBursts, int initialBursts, int currentBursts);

    [Header("Maneuverability")]

    public float speedChangeWithVelocity = 0.5f;

    public float minimunDirectionChange = 0.25f;

    [Tooltip("How does the acceleration changes with the current speed? Above zero to increase as it matches the max speed, below to decrease")]
    public float accelerationOverSpeedFactor = 1.5f;

    [Header("Bursts (flips in vehicle mode)")]

    [Tooltip("Impulse given with the burst")]
    public float burstImpulse = 125f;

    [Tooltip("Seconds between consecutive bursts")]
    public float secondsBetwenBursts = 2f;

    [Tooltip("Bursts are not limited, so they must be reloaded. -1 to set to infinite amount")]
    public int initialBursts = 3;

    /// <summary>
    /// Stays -1 until Start assigns initialBursts.
    /// </summary>
    protected int mBursts = -1;

    protected bool mBurstReady = true;

    [Tooltip("Seconds to reload a single burst")]
    public float burstsReloadTime = 3.5f;

    [Tooltip("This seconds are added to the regular reload time if the bursts tank is empty")]
    public float emptyBurstsPenaltyReloadTime = 2f;

    [Header("Skidding")]

    [Tooltip("Can skid? Applied to the vehicle when pressing the FLIP button + direction key.")]
    [SerializeField]
    protected bool canSkid = true;

    [Tooltip("X maps velocity in refactored range [0..1] (= [0..max]), Y maps the Lerp factor towards the given direction")]
    [SerializeField]
    protected AnimationCurve skidSteeringInfluence;

    [Tooltip("X maps velocity in refactored range [0..1] (= [0..max]), Y maps the factor of the acceleration")]
    [SerializeField]
    protected AnimationCurve skidAccelerationInfluence;

    [Tooltip("This is the speed lost while skidding")]
    [SerializeField]
    protected float skidSpeedReductionFactor = 0.995f;

    protected bool mSkidding;

    public BurstEvent burstListeners;

    /// <summary>
    /// Direction whose override controller was last applied; OnEnable resets it to None so the next
    /// move reapplies a controller.
    /// </summary>
    protected Directions previousDirectionCheck;

    protected float initialAcceleration = 1f;

    /// <summary>
    /// Set by Move when a push crosses maxSpeed; FixedUpdate consumes it.
    /// </summary>
    protected bool shouldCapSpeed;

    /// <summary>
    /// Seconds since the cooldown last restarted; compared with secondsBetwenBursts.
    /// </summary>
    protected float nextBurstTime;

    /// <summary>
    /// Progress toward the next reloaded burst; it starts negative after the tank empties.
    /// </summary>
    protected float currentBurstReloadingTime;

    /// <summary>
    /// Last nonzero throttle direction; also the direction of bursts and of the skid turbo.
    /// </summary>
    protected Vector3 lastDirection = Vector3.zero;

    #region Debug variables
    [Header("Debug")]
    public float directionFactor;
    public float speedFactor;
    #endregion

    [Header("Specific to vehicles")]
    [Tooltip("Should use the directions to move, or a button to accelerate?")]
    public bool useDirectonsToMove = true;

    /// <summary>
    /// CheckAnimatorUpdate indexes 0 to 3 as right, left, down and up, so at least four entries are
    /// needed when an animator is set.
    /// </summary>
    public AnimatorOverrideController[] facingOverrideControllers = new AnimatorOverrideController[0];

    #region Properties
    public override bool isLanded
    {
        get { return true; }
    }

    public int bursts
    {
        get
        {
            return mBursts;
        }
        protected set
        {
            // Listeners run before the store, so they still see the old count as the last
            // argument; an unchanged value raises no event.
            if (mBursts == value)
            {
                return;
            }

            if (burstListeners != null)
            {
                burstListeners(this, value, initialBursts, mBursts);
            }

            mBursts = value;
        }
    }

    public bool nextBurstLoaded
    {
        get
        {
            return mBurstReady;
        }
        protected set
        {
            if (mBurstReady == value)
            {
                return;
            }

            mBurstReady = value;

            // animator
            if (animator != null)
            {
                // The bool is inverted: true while the next burst is cooling down.
                animator.SetBool(hashed_B_Burst, !mBurstReady);
            }
        }
    }

    public float burstsRatio
    {
        get
        {
            // With 0 or -1 (infinite) maximum bursts the ratio is fixed at 1.
            if (initialBursts <= 0)
            {
                return 1;
            }

            float result = bursts;
            if (!Mathf.Approximately(burstsReloadTime, 0))
            {
                // Adds the reload fraction in burst units; for example, 1 burst and 1.75 s of a
                // 3.5 s reload give 1.5. A negative penalty time counts as 0.
                result += Mathf.Max(0, currentBurstReloadingTime) / burstsReloadTime;
            }

            return result;
        }
    }

    public bool skidding
    {
        get
        {
            return mSkidding;
        }

        protected set
        {
            if (mSkidding == value)
            {
                return;
            }

            mSkidding = value;
            if (!mSkidding)
            {
                // Move overwrites acceleration while skidding, so leaving the skid restores the
                // value captured in Start.
                acceleration = initialAcceleration;
            }
        }
    }

    public Vector3 intendedDirection
    {
        get
        {
            return lastDirection;
        }
    }
    #endregion

    #region Protected methods
    protected override void Start()
    {
        base.Start();

        // Assigning from -1 notifies burst listeners, and acceleration is captured for later skid
        // restores.
        bursts = initialBursts;
        initialAcceleration = this.acceleration;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        previousDirectionCheck = Directions.None;
    }

    protected override void Update()
    {
        // Reloads only below the maximum; with -1 (infinite) the count never drops below the
        // maximum.
        if (bursts < initialBursts && initialBursts >= 0)
        {
            currentBurstReloadingTime += InGameTime.deltaTime;
            if (currentBurstReloadingTime > burstsReloadTime)
            {
                // SetBursts also resets the reload timer, so each extra burst needs another full
                // burstsReloadTime.
                SetBursts(bursts + 1);
            }
        }
        if (!nextBurstLoaded)
        {
            nextBurstTime += InGameTime.deltaTime;
            if (nextBurstTime >= secondsBetwenBursts)
            {
                nextBurstLoaded = true;
            }
        }

        if (!useDirectonsToMove)
        {
            return;
        }

        // With UI controls in use, Update does not throttle.
        if (!userInput.useUIControls)
        {
            // Passing Jump and Pressed matters only in button mode; in directions mode only the
            // direction decides stopping.
            Throttle(userInput.directionalInput, ActionKey.Jump, KeyState.Pressed);
        }
    }

    protected override void OnKeyEvent(ActionKey actionKey, KeyState keyState)
    {
        // Other keys are dropped, and the base handler is not called for any key.
        if (actionKey != ActionKey.Jump && actionKey != ActionKey.Flip)
        {
            return;
        }
        if (actionKey == ActionKey.Jump)
        {
            if (!useDirectonsToMove)
            {
                // Accelerate with the button
                Throttle(userInput.directionalInput, actionKey, keyState);
            }
            else
            {
                // App to burst
                Burst(lastDirection * burstImpulse);
            }
        }
        else if (actionKey == ActionKey.Flip)
        {
            // Skid!
            Skid(keyState);
        }
    }

    public void Throttle(Vector3 direction, ActionKey actionKey, KeyState keyState)
    {
        bool stopping = false;
        bool starting = false;
        if (useDirectonsToMove)
        {
            // In directions mode, releasing the input stops unless skidding, which keeps pushing
            // along lastDirection; a push counts as starting when the previous direction was zero.
            stopping = direction == Vector3.zero && !skidding;
            starting = lastDirection == Vector3.zero && !stopping;
        }
        else
        {
            // In button mode, a release or any key other than Jump stops unless skidding, and only
            // a Down press counts as starting.
            stopping = (keyState == KeyState.Up || actionKey != ActionKey.Jump) && !skidding;
            starting = keyState == KeyState.Down;
        }

        // Stopping only sets the animator; no braking force is applied, and lastDirection is kept.
        if (stopping)
        {
            if (animator != null)
            {
                animator.SetFloat(hashed_F_SpeedChange, -0.5f);
            }

            return;
        }

        if (direction != Vector3.zero)
        {
            lastDirection = direction;
        }

        if (lastDirection == Vector3.zero)
        {
            // With no input ever given, the body's local right is used as the first direction.
            lastDirection = transform.right;
        }

        Move(lastDirection);

        if (starting && animator != null)
        {
            animator.SetFloat(hashed_F_SpeedChange, 0.5f);
        }
    }

    public override void Move(Vector2 direction)
    {
        Vector2 normalizedDirection = direction.normalized;

        Vector2 velocity = rigidbody.velocity;
        float maxSpeedSqr = maxSpeed * maxSpeed;
        float velocitySqr = velocity.sqrMagnitude;

        // Check if skidding, then calculate new control influence dependant on velocity and slope
        if (skidding)
        {
            // While skidding, the push blends from the current velocity direction toward the input
            // by a curve read at speed over maxSpeed, and acceleration is rescaled by a second
            // curve.
            float velocityMagnitude = velocity.magnitude;
            Vector2 velocityDirection = velocity.normalized;
            float normalizedSpeed = velocityMagnitude / maxSpeed;
            float desiredAngleInfluence = skidSteeringInfluence.Evaluate(normalizedSpeed);
            normalizedDirection = Vector2.Lerp(velocityDirection, normalizedDirection, desiredAngleInfluence);

            float desiredAccelerationInfluence = skidAccelerationInfluence.Evaluate(velocityMagnitude / maxSpeed);
            acceleration = initialAcceleration * desiredAccelerationInfluence;
        }

        // How different are we about to go
        directionFactor = Vector2.Dot(velocity.normalized, normalizedDirection.normalized);
        // Goes from 1 at rest to speedChangeWithVelocity at maxSpeed; Mathf.Lerp clamps its t.
        speedFactor = Mathf.Lerp(1f, speedChangeWithVelocity, velocitySqr / maxSpeedSqr);
        speedFactor = Mathf.Clamp01(speedFactor);
        directionFactor = Mathf.Clamp01(directionFactor);
        // Example with defaults: at maxSpeed, speedFactor is 0.5, so going straight scales the
        // push by 0.625 and a 90° turn by 0.25; a body at rest also gets 0.25.
        normalizedDirection *= Mathf.Lerp(minimunDirectionChange, 1f, directionFactor * speedFactor);

        // Acceleration grows with speed: with the default factor 1.5 it is 2.5 times larger at
        // maxSpeed.
        float accelerationFinal = acceleration * (1f + accelerationOverSpeedFactor * Mathf.Lerp(0, 1f, velocitySqr / maxSpeedSqr));

        // Apply acceleration
        rigidbody.AddForce(accelerationFinal * normalizedDirection * InGameTime.deltaTime, ForceMode2D.Impulse);

        CheckAnimatorUpdate();

        // Also, check that the velocity doesn't exceeds max speed (to avoid abrupt limit changes to be noticed)
        if (velocitySqr < maxSpeedSqr && rigidbody.velocity.sqrMagnitude > maxSpeedSqr)
        {
            // The cap is only flagged when this push crossed maxSpeed from below; a body already
            // over it, for example after a burst, is not capped here.
            shouldCapSpeed = true;
        }
    }

    public void Burst(Vector3 impulse)
    {
        // A negative initialBursts skips the count check, making bursts unlimited.
        if (bursts <= 0 && initialBursts >= 0)
        {
            return;
        }
        if (!nextBurstLoaded)
        {
            return;
        }

        // Bursts are blocked while the cooldown runs; SetBursts then clears nextBurstLoaded, which
        // restarts the cooldown.
        nextBurstTime = 0;
        ApplyTurbo(impulse);
        SetBursts(bursts - 1);
    }

    public void ApplyTurbo(Vector3 impulse)
    {
        // We don't want to add the burst impulse, so we only apply this impulse if the velocity is less than 150%
        if (rigidbody.velocity.magnitude < 1.5f * maxSpeed)
        {
            rigidbody.AddForce(impulse, ForceMode2D.Impulse);
        }

        // Do the turbo animation
        if (animator != null)
        {
            animator.SetTrigger(hashed_TR_Burst);
        }
    }

    protected void Skid(KeyState keyState)
    {
        // Any key state other than Up or Click keeps the skid active.
        skidding = (keyState != KeyState.Up && keyState != KeyState.Click);
    }

    protected void CheckAnimatorUpdate()
    {
        // Check orientation to determine the correct animator override controller
        if (animator != null)
        {
            Vector2 velocity = rigidbody.velocity;
            Directions velocityDir = DirectionUtilities.VectorToDirectionStrict(velocity, 0f);
            if (velocityDir != previousDirectionCheck)
            {
                // Index 0 (right) is the default for any direction outside the four handled below.
                AnimatorOverrideController controller = facingOverrideControllers[0];
                switch (velocityDir)
                {
                    case Directions.Right:
                        controller = facingOverrideControllers[0];
                        break;
                    case Directions.Left:
                        controller = facingOverrideControllers[1];
                        break;
                    case Directions.Down:
                        controller = facingOverrideControllers[2];
                        break;
                    case Directions.Up:
                        controller = facingOverrideControllers[3];
                        break;
                }
                // previousDirectionCheck is updated only when the controller actually changes, so
                // an unchanged result is checked again on the next move.
                if (controller != animator.runtimeAnimatorController)
                {
                    animator.OverrideRuntimeController(controller);
                    previousDirectionCheck = velocityDir;
                }
            }
        }
    }

    protected override void FixedUpdate()
    {
        Vector3 velocity = rigidbody.velocity;
        if (shouldCapSpeed)
        {
            // Keeps the direction but sets the speed exactly to maxSpeed.
            rigidbody.velocity = velocity.normalized * maxSpeed;
            shouldCapSpeed = false;
        }
    }

    /// <summary>
    /// Overridden with an empty body, so the base LateUpdate does not run.
    /// </summary>
    protected override void LateUpdate()
    {
    }

    protected void SetBursts(int newBursts)
    {
        currentBurstReloadingTime = 0;
        nextBurstTime = 0;
        // Clamped to the maximum; for example, with a maximum of 3 a request for 4 gives 3.
        bursts = Mathf.Min(initialBursts, newBursts);
        if (bursts != initialBursts && bursts == 0)
        {
            // Emptying the tank delays the first reload: with the defaults it takes 3.5 + 2 = 5.5
            // seconds. The first check leaves a maximum of 0 without the penalty.
            currentBurstReloadingTime -= emptyBurstsPenaltyReloadTime;
        }

        // nextBurstTime was just zeroed, so this is always false: every count change, a reload
        // included, starts a fresh cooldown.
        nextBurstLoaded = nextBurstTime > 0 && nextBurstTime >= secondsBetwenBursts;
    }
    #endregion
}
