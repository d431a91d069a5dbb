/*
 * Moves every follower that a creator has spawned at a speed that repeats over a fixed cycle, and
 * shows that speed on the belt material and an FMOD event parameter. A cycle timer advances with
 * in-game time and wraps at cycleSeconds. Its position within the cycle samples speedFactorCurve,
 * and the factor times baseSpeed is applied to each current follower every frame. New followers
 * get the current speed at once through the creator's createdListeners. Subclasses can extend that
 * handler.
 */
using GARNOVO;
using GARNOVO.FMODExtensions;
using System.Collections.Generic;
using UnityEngine;

public class ConveyorBelt : MonoBehaviour
{
    [SerializeField]
    protected RailingsFollowerCreator followersCreator;
    [Tooltip("Manages the speed along the belt. X axis is factore by cycleSeconds")]
    [SerializeField]
    protected AnimationCurve speedFactorCurve;
    [SerializeField]
    protected float beltSpeed = 4;
    [Tooltip("How long does it last the cycle of speed?")]
    [SerializeField]
    protected float cycleSeconds = 10;
    [Tooltip("Base speed for all the RailingsFollower, factored by the factor curve")]
    [SerializeField]
    protected float baseSpeed = 1;

    [Tooltip("It will have its speedFactor parameter modified")]
    [SerializeField]
    protected FMODEventWrapper beltEvent;
    protected FMODParameterWrapper beltEventSpeedParameter;
    [SerializeField]
    protected Renderer beltRenderer;
    protected MaterialPropertyBlock propertyBlock;

    /// <summary>
    /// Reciprocal of cycleSeconds, set in OnEnable, that maps cycle time onto the curve's x range.
    /// Example: cycle 10, time 2.5 gives 0.25.
    /// </summary>
    protected float invCycleSeconds = 1;
    protected float currentCycleTime;
    protected List<RailingsFollower> currentFollowers;

    public RailingsFollowerCreator creator
    {
        get
        {
            return followersCreator;
        }
    }

    /// <summary>
    /// Static, so the property ID is looked up once and shared by every belt.
    /// </summary>
    protected static int speedID = -1;
    
    void Awake()
    {
        if (speedID < 0)
        {
            speedID = Shader.PropertyToID("_Speed");
        }
        beltEvent.Initialize(transform);
        beltEventSpeedParameter = beltEvent.GetParameter("Speed");
    }

    void Start()
    {
        if(followersCreator != null)
        {
            followersCreator.createdListeners += OnFollowerCreated;
        }
        if (beltRenderer != null)
        {
            propertyBlock = new MaterialPropertyBlock();
            // Starting from the renderer's current block keeps its other overrides when _Speed is
            // set later.
            beltRenderer.GetPropertyBlock(propertyBlock);
        }
    }

    void OnEnable()
    {
        // A negative duration is used as its magnitude. With zero, the reciprocal falls back to 1
        // and GetCurrentSpeedFactor returns a constant 1.
        cycleSeconds = Mathf.Abs(cycleSeconds);
        if (cycleSeconds > 0)
        {
            invCycleSeconds = 1 / cycleSeconds;
        }
        else
        {
            invCycleSeconds = 1;
        }
        beltEvent.Initialize(transform);
        beltEvent.Start(false);
    }

    void OnDisable()
    {
        beltEvent.Stop();
    }

    void OnDestroy()
    {
        if (followersCreator != null)
        {
            followersCreator.createdListeners -= OnFollowerCreated;
        }
    }

    protected virtual void OnFollowerCreated(RailingsFollowerCreator creator, RailingsFollower follower)
    {
        follower.speed = beltSpeed;
        follower.speed = baseSpeed * GetCurrentSpeedFactor();
    }

    void Update()
    {
        currentCycleTime += InGameTime.deltaTime;
        if(currentCycleTime > cycleSeconds)
        {
            // Subtracting instead of zeroing keeps the overshoot. Example: cycle 10, time 10.3
            // wraps to 0.3.
            currentCycleTime -= cycleSeconds;
        }
        if(followersCreator == null)
        {
            return;
        }
        float speedFactor = GetCurrentSpeedFactor();
        float realSpeed = speedFactor * baseSpeed;
        currentFollowers = followersCreator.currentFollowers;
        for(int i = 0; i < currentFollowers.Count; ++i)
        {
            RailingsFollower follower = currentFollowers[i];
            // Null entries in the creator's list are skipped.
            if(follower == null)
            {
                continue;
            }
            follower.speed = realSpeed;
        }
        UpdateConveyorBeltSpeed(speedFactor);
    }

    protected float GetCurrentSpeedFactor()
    {
        // With no cycle or no curve, the factor is a constant 1.
        if(cycleSeconds <= 0 || speedFactorCurve == null)
        {
            return 1;
        }
        return speedFactorCurve.Evaluate(currentCycleTime * invCycleSeconds);
    }

    protected void UpdateConveyorBeltSpeed(float speedFactor)
    {
        if(beltRenderer != null)
        {
            // The shader receives the factor times beltSpeed in x, while the FMOD parameter below
            // gets the raw factor. The block exists only when a renderer was set in Start.
            propertyBlock.SetVector(speedID, new Vector4(speedFactor * beltSpeed, 0, 0, 0));
            beltRenderer.SetPropertyBlock(propertyBlock);
        }
        if (beltEventSpeedParameter != null)
        {
            beltEventSpeedParameter.SetValue(speedFactor);
        }
    }
}
