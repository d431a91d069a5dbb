using UnityEngine;
using GARNOVO;
using GARNOVO.FMODExtensions;
using System;

/// <summary>
/// Custom logic for the ground electric trap that turns on and off after some time
/// </summary>
public class ElectricGroundTrap : Troop 
{
    /// <summary>
    /// Start at a random time?
    /// </summary>
    [Tooltip("Start at a random time?")]
    [SerializeField]
    protected bool startAtRandomTime;

    /// <summary>
    /// Sound when turning on
    /// </summary>
    [SerializeField]
    protected FMODEventWrapper onEvent;

    /// <summary>
    /// Sound when turning off
    /// </summary>
    [SerializeField]
    protected FMODEventWrapper offEvent;

    /// <summary>
    /// Time disabled
    /// </summary>
    [Tooltip("Time disabled")]
    [SerializeField]
    protected float offTime = 3.0f;

    /// <summary>
    /// Time harmful
    /// </summary>
    [Tooltip("Time harmful")]
    [SerializeField]
    protected float onTime = 2.0f;

    protected override void Start()
    {
        base.Start();

        // Both sounds are bound to this transform once base.Start has run.
        onEvent.Initialize(transform);
        offEvent.Initialize(transform);

        if (startAtRandomTime)
        {
            // Starts part-way through the off period, from 0 to offTime seconds already elapsed,
            // so several traps fall out of step.
            timeInState = UnityEngine.Random.Range(0f, offTime);
        }
    }

    protected void OnDisable()
    {
        if (onEvent != null)
        {
            onEvent.Stop();
        }

        if (offEvent != null)
        {
            offEvent.Stop();
        }
    }

    protected override void UpdateAnimator(bool changedState_ = false)
    {
        if (animator == null || !animator.isActiveAndEnabled)
        {
            return;
        }

        // Attacking is the harmful state. Every other state animates as off.
        switch (troopState)
        {
            case TroopState.Attacking:
                {
                    animator.SetBool(HashedParameters.B_ATTACK, true);
                    break;
                }
            default:
                {
                    animator.SetBool(HashedParameters.B_ATTACK, false);
                    break;
                }
        }
    }

    public override void UpdateCustom(float deltaTime, float timeScale)
    {
        base.UpdateCustom(deltaTime, timeScale);

        switch (troopState)
        {
            case TroopState.Attacking:
                {
                    Attacking();
                    break;
                }
            default:
                {
                    Idle();
                    break;
                }
        }
    }

    protected void Idle()
    {
        // After offTime seconds off, it switches to the harmful state Attacking.
        if (timeInState > offTime)
        {
            troopState = TroopState.Attacking;
        }

        // On entering the off state, the on sound stops and the off sound plays.
        if (changedState)
        {
            onEvent.Stop();
            offEvent.Start(keepAfterDestruction: false);
        }
    }

    protected void Attacking()
    {
        // shouldCleanUp and lastStateCall are set together on entry. A call made with
        // shouldCleanUp set only clears it and stops the weapon.
        if (shouldCleanUp)
        {
            shouldCleanUp = false;
            weapon.StopAttack();
            return;
        }

        if(changedState)
        {
            shouldCleanUp = true;
            lastStateCall = Attacking;
            if (weapon != null)
            {
                weapon.AttackContinuous();
            }

            onEvent.Start(keepAfterDestruction: false);
            offEvent.Stop();
        }

        // After onTime seconds harmful, it returns to Idle.
        if (timeInState > onTime)
        {
            troopState = TroopState.Idle;
        }
    }

    public override void OnTargetDetected(TargetsRangeDetector detector)
    {
        //No need to attack anything. The weapon would be doing that by itself in case is activated
    }

    public override void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets)
    {
        //No need to do anything here as the electric hurtbox is always harmful and it is only destroyed by the animator
    }
}
